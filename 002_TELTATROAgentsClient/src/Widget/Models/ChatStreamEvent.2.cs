namespace TELTATRO.Agents.Client.Widget.Models;

/// <summary>
/// One event from a streamed reply; which nullable fields are set depends on Type.
/// </summary>
public class ChatStreamEvent
{
    public ChatStreamEventType Type { get; set; }
    public string Content { get; set; } = "";
    public string? Label { get; set; }
    public string? ToolName { get; set; }
    public bool? Success { get; set; }
    public string? ErrorMessage { get; set; }
    public string? Container { get; set; }
    public string? Action { get; set; }
    public int? Iterations { get; set; }
    public string? From { get; set; }
    public string? To { get; set; }
    public string? Reason { get; set; }
}
