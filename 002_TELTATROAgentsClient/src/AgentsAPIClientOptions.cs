using TELTATRO.Agents.Core;

namespace TELTATRO.Agents.Client;

/// <summary>
/// Tunables for the API client. Defaults target a service running in the same Coolify destination
/// (so the dev URL points at the API container's intra-container port).
/// </summary>
public class AgentsAPIClientOptions
{
    /// <summary>Base URL of the TELTATRO.Agents.API service (without trailing slash). Default targets the intra-container HTTP port; HTTPS is provided by Coolify / reverse proxy in production.</summary>
    public string BaseUrl { get; set; } = "http://b3-agents-api:80";
    /// <summary>Shared secret for the API. In production this should be injected by Coolify as a Secret env var.</summary>
    public string? ApiKey { get; set; }
    /// <summary>Caller identity of the consuming app. Set per consuming app.</summary>
    public string Caller { get; set; } = "unknown";
}

/// <summary>
/// Default interface methods such as StreamChatAsync are built on ChatAsync, so implementers need
/// only supply the abstract members to get streaming as well.
/// </summary>
public interface IAgentsApiClient
{
    /// <summary>
    /// Inactive agents are left out unless includeInactive is true.
    /// </summary>
    Task<List<Agent>> GetAgentsAsync(bool includeInactive = false, CancellationToken ct = default);
    Task<Agent> GetAgentAsync(string code, CancellationToken ct = default);
    /// <summary>
    /// Every optional argument defaults to null; StreamChatAsync forwards them in this exact order,
    /// so adding or reordering parameters here must be mirrored there.
    /// </summary>
    Task<ChatTurnResponse> ChatAsync(string agentCode,
                                     string message,
                                     Guid? conversationID = null,
                                     string? referenceID = null,
                                     string? scopeKind = null,
                                     string? source = null,
                                     string? userIdentity = null,
                                     string? overrideModel = null,
                                     string? overrideProvider = null,
                                     string? extraSystemContext = null,
                                     Guid? selectedBusinessID = null,
                                     CancellationToken ct = default);
    /// <summary>
    /// This overload takes no scope, unlike the one below that filters by scope kind and reference
    /// ID.
    /// </summary>
    Task<List<Conversation>> ListConversationsAsync(string agentCode, int limit = 50, CancellationToken ct = default);
    /// <summary>
    /// List conversations for the (agentCode, scopeKind, referenceID) triple. Drives the per-row
    /// chat page: assistant pages scope by AssistantInvoice + invoiceID, generic chat scopes by
    /// None + welcomeID, etc.
    /// </summary>
    Task<List<Conversation>> ListConversationsAsync(string agentCode, string scopeKind, string? referenceID, int limit = 50, CancellationToken ct = default);
    /// <summary>
    /// Return the most recent resumable conversation for the (agent, scope, ref) triple, or null if
    /// none qualifies. <paramref name="idleMinutesOverride"/> null = caller-supplied / agent default
    /// idle window applies.
    /// </summary>
    Task<Guid?> GetResumableConversationAsync(string agentCode, string scopeKind, string? referenceID, int? idleMinutesOverride = null, CancellationToken ct = default);
    /// <summary>
    /// The conversation is looked up by its ID, the same Guid that ChatAsync and the final stream
    /// chunk hand back.
    /// </summary>
    Task<ConversationDetail> GetConversationAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// Stream chat events. Runs a regular chat turn, then yields the whole reply as a single
    /// TextDelta chunk (when non-empty); the final chunk carries the conversationID + stopReason.
    /// </summary>
    public async IAsyncEnumerable<ChatStreamChunk> StreamChatAsync(string agentCode,
                                                                   string message,
                                                                   Guid? conversationID = null,
                                                                   string? referenceID = null,
                                                                   string? scopeKind = null,
                                                                   string? source = null,
                                                                   string? userIdentity = null,
                                                                   string? overrideModel = null,
                                                                   string? overrideProvider = null,
                                                                   string? extraSystemContext = null,
                                                                   Guid? selectedBusinessID = null,
                                                                   [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        // The chat path blocks until the turn settles, so the stream shape is simulated here:
        // one text chunk for the reply, then the final chunk.
        var resp = await ChatAsync(agentCode, message, conversationID, referenceID, scopeKind, source, userIdentity, overrideModel, overrideProvider, extraSystemContext, selectedBusinessID, ct);
        // An empty or null reply produces no text chunk, so a stream can consist of the final
        // chunk alone.
        if (!string.IsNullOrEmpty(resp.Reply))
        {
            // The whole reply arrives as one delta because ChatAsync has already finished the
            // turn; consumers that append deltas still end up with the full text.
            yield return ChatStreamChunk.TextDelta(resp.Reply);
        }
        // The final chunk is always yielded, even when the reply is empty, so consumers can rely
        // on it to learn the conversation ID and stop reason and to detect the end of the turn.
        yield return ChatStreamChunk.Final(resp.ConversationID, resp.StopReason);
    }
}
