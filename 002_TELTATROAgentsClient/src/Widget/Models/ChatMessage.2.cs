namespace TELTATRO.Agents.Client.Widget.Models;

/// <summary>
/// One message in the displayed history; Role tells whose turn it is.
/// </summary>
public class ChatMessage
{
    public string Role { get; set; } = "";
    public string Content { get; set; } = "";
}
