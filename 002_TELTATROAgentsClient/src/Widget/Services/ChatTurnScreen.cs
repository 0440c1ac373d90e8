namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// What one turn was running against — the screen and conversation active when it began. Carried
/// through the turn's async flow so a background run can tell when its conversation is no longer on
/// display.
/// </summary>
internal sealed class ChatTurnScreen
{
    public ChatTurnScreen(int screenVersion, string? conversationID)
    {
        ScreenVersion = screenVersion;
        // ConversationID is settable so that FollowTurnConversation can attach the id the server
        // gave a new conversation.
        ConversationID = conversationID;
    }

    /// <summary>Which screen the turn began on — a counter that only a screen change advances.</summary>
    public int ScreenVersion { get; }

    /// <summary>The conversation it began on, or the one the turn created.</summary>
    public string? ConversationID { get; set; }
}
