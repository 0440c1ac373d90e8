/*
 * Declares the contract for a disposable chat client that widget code uses without depending on a
 * concrete implementation. Its members cover five areas: read-only state properties, a streaming
 * SendMessage, conversation management, model, skill and voice catalogs, and a site publish and
 * change workflow keyed by host app and conversation ID. The interface fixes no order of calls.
 */
using System.Threading.Channels;
using TELTATRO.Agents.Client.Widget.Models;

namespace TELTATRO.Agents.Client.Widget.Services;

public interface IChatApiClient : IDisposable
{
    List<ChatMessage> DisplayMessages { get; }

    bool IsStreaming { get; }

    string CurrentStatus { get; }

    bool IsConfigured { get; }

    string CurrentConversationId { get; }

    /// <summary>
    /// Returns a ChannelReader directly instead of a Task, so callers read ChatStreamEvent items
    /// from the channel as they are produced. Every parameter after userMessage is optional and
    /// defaults to null or false, so a caller can pass only the message text.
    /// </summary>
    ChannelReader<ChatStreamEvent> SendMessage(
        string userMessage,
        string model = null,
        IEnumerable<string> skillIDs = null,
        string hostApp = null,
        bool lockModel = false,
        string persona = null,
        string currentRoute = null,
        string routeLabel = null,
        string extraSystemContext = null,
        string provider = null,
        string voiceCode = null,
        CancellationToken cancellationToken = default);

    Task<List<ConversationInfo>> ListConversationsAsync(CancellationToken ct = default);

    Task<string> CreateConversationAsync(CancellationToken ct = default);

    Task<List<ChatMessage>> LoadConversationAsync(string conversationID, CancellationToken ct = default);

    Task DeleteConversationAsync(string conversationID, CancellationToken ct = default);

    Task<List<ModelInfo>> LoadModelsAsync(CancellationToken ct = default);

    Task<string> GetDefaultModelAsync(CancellationToken ct = default);

    Task<List<SkillInfo>> LoadSkillsAsync(CancellationToken ct = default);

    Task<List<VoiceInfo>> LoadVoicesAsync(string codesCsv, CancellationToken ct = default);

    void ClearHistory();

    void SetConversation(string conversationID, List<ChatMessage> messages);

    /// <summary>
    /// The conversation ID is optional here. The dismiss, cancel and commit methods below require
    /// it, so those changes are always scoped to one conversation.
    /// </summary>
    Task<PublishResult> PublishSiteAsync(string hostApp, string conversationID = null, CancellationToken ct = default);

    Task<SiteStatus> GetSiteStatusAsync(string conversationID, string hostApp = null, CancellationToken ct = default);

    Task<PublishResult> DismissChangesAsync(string hostApp, string conversationID, CancellationToken ct = default);

    Task<string> GetReloadStatusAsync(string hostApp, long since, CancellationToken ct = default);

    Task<PublishResult> CancelChangesAsync(string hostApp, string conversationID, CancellationToken ct = default);

    Task<PublishResult> CommitChangesAsync(string hostApp, string conversationID, CancellationToken ct = default);
}
