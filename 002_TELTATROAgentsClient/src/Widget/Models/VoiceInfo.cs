namespace TELTATRO.Agents.Client.Widget.Models;

public class VoiceInfo
{
    public string FriendlyID { get; set; } = "";
    public string Name { get; set; } = "";
    public string Tagline { get; set; } = "";
    public string Kind { get; set; } = "";
    /// <summary>
    /// Fallback accent when the backend gives no color, so a voice that sets none still gets an
    /// accent.
    /// </summary>
    public string AccentColor { get; set; } = "#0ea5e9";
    public string? Family { get; set; }
    /// <summary>
    /// Defaults to 0 when not supplied.
    /// </summary>
    public int Level { get; set; }
}
