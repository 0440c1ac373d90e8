namespace TELTATRO.Agents.Client.Widget.Models;

public class ModelInfo
{
    public string ID { get; set; } = "";
    public string Name { get; set; } = "";

    /// <summary>
    /// The provider this model targets. Empty means the host's default provider.
    /// </summary>
    public string? Provider { get; set; }
}
