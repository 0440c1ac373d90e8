/*
 * Plain settable record of a conversation's ID, titles, and creation and update times.
 */
namespace TELTATRO.Agents.Client.Widget.Models;

public class ConversationInfo
{
    public string ID { get; set; } = "";
    public string Title { get; set; } = "New Chat";
    public string? UserTitle { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
