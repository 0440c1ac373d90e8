using System;
using System.Text.Json.Serialization;

namespace TELTATRO.Agents.Core;

/// <summary>
/// One chat thread. Its rows are scoped to a user by UserIdentity, and the chat belongs to the
/// agent named by AgentCode.
/// </summary>
public class Conversation
{
    /// <summary>
    /// Identity that messages and attachments refer back to through their ConversationID.
    /// </summary>
    public Guid ID { get; set; }
    /// <summary>Agent that owns this conversation. New chats start on the
    /// default agent and inherit the conversation's agent from then on; the
    /// switch-agent command rebinds it (the old thread stays intact).</summary>
    public string AgentCode { get; set; } = "";
    /// <summary>Where this chat entered Boardroom: a surface the user
    /// is sitting at (chat page, slideout, document dialog, the
    /// embeddable widget), a scheduled job, or the agent calling out.
    /// The conversation has to know the answer so anything acting on
    /// it can weigh who - and what - set it off. Defaults to user.
    /// Named for the chat's "entry point": independent of the
    /// running application an agent plugin happens to register.</summary>
    public string Source { get; set; } = UserSource;

    /// <summary>The entry surface for a chat started by an actual person.
    /// Default for Source; any other Source value is an agent code.</summary>
    public const string UserSource = "user";
    /// <summary>The agent behind the chat that spun this one off - ask-agent
    /// (Boardroom-native) or another app's plugin (Office's draft lookup).
    /// Null for user- and job-started chats. The link lives on the
    /// conversation, not each application's message content.</summary>
    public string? StartedByAgent { get; set; }
    /// <summary>The chat this one was spun off from: the calling agent's
    /// conversation for ask-agent (Boardroom-native), or the document-
    /// linked chat an Office subagent was opened from. Required for
    /// delegation; null on user- and job-started roots.</summary>
    [JsonPropertyName("parentConversationId")]
    public Guid? ParentConversationID { get; set; }
    /// <summary>The user this chat belongs to. Scopes the chat list
    /// and prompt persistence so nobody sees or resumes somebody
    /// else's chat.</summary>
    public string? UserIdentity { get; set; }
    /// <summary>Opaque link to the thing this chat is about - a
    /// document identifier, a ticket ID, a meeting ID. The calling
    /// application owns the format and the lookup; the chat UI uses
    /// it to deep-link back to the thing a chat is attached to.</summary>
    [JsonPropertyName("referenceId")]
    public string? ReferenceID { get; set; }
    /// <summary>
    /// Every new conversation starts with this placeholder title until something renames it.
    /// </summary>
    public string Title { get; set; } = "New chat";
    /// <summary>What the conversation concerns - the app or business
    /// underneath the agent (bizServer firmly, anything more specific
    /// later). Kept so the history can be scoped back down to it when
    /// there's more than one; the search doesn't bother asking which.</summary>
    public string? ScopeKind { get; set; }
    /// <summary>
    /// Kept separate from UpdatedAt: CreatedAt stays fixed, and UpdatedAt moves with every change,
    /// so history lists can sort by recent activity.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Any ordering by recent activity depends on this value being bumped whenever the thread
    /// changes.
    /// </summary>
    public DateTime UpdatedAt { get; set; }
    /// <summary>Soft archive marker. Archived chats drop off the chat
    /// history list but stay fully searchable and resumable from
    /// search results - nothing is deleted.</summary>
    public DateTime? ArchivedAt { get; set; }
}
