using System.Threading.Channels;
using TELTATRO.Agents.Client.Widget.Models;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Outcome of the publish, dismiss, cancel and commit calls on the site's pending changes.
/// </summary>
public record PublishResult(bool Success, string Message);

public interface IChatAPIClient : IDisposable
{
    List<ChatMessage> DisplayMessages { get; }
    bool IsStreaming { get; }
    string CurrentStatus { get; }
    bool IsConfigured { get; }
    string? CurrentConversationID { get; }
    /// <summary>
    /// Results arrive as stream events on the returned channel rather than as an awaited task; all
    /// options besides the message are optional.
    /// </summary>
    ChannelReader<ChatStreamEvent> SendMessage(string userMessage, string? model = null, IEnumerable<string>? skillIDs = null, string? hostApp = null, bool lockModel = false, string? persona = null, string? currentRoute = null, string? routeLabel = null, string? extraSystemContext = null, string? provider = null, string? voiceCode = null, CancellationToken cancellationToken = default);
    Task<List<ConversationInfo>> ListConversations(CancellationToken ct = default);
    Task<string> CreateConversation(CancellationToken ct = default);
    Task<List<ChatMessage>> LoadConversation(string conversationID, CancellationToken ct = default);
    Task DeleteConversation(string conversationID, CancellationToken ct = default);
    Task<List<ModelInfo>> LoadModels(CancellationToken ct = default);
    Task<string> GetDefaultModel(CancellationToken ct = default);
    Task<List<SkillInfo>> LoadSkills(CancellationToken ct = default);
    Task<List<VoiceInfo>> LoadVoices(string codesCsv, CancellationToken ct = default);
    void ClearHistory();
    /// <summary>
    /// Replaces the displayed history with the given messages and makes the given ID the current
    /// conversation.
    /// </summary>
    void SetConversation(string conversationID, List<ChatMessage> messages);
    Task<PublishResult> PublishSite(string hostApp, string? conversationID = null, CancellationToken ct = default);
    Task<SiteStatus> GetSiteStatus(string conversationID, string? hostApp = null, CancellationToken ct = default);
    Task<PublishResult> DismissChanges(string hostApp, string conversationID, CancellationToken ct = default);
    Task<string> GetReloadStatus(string hostApp, long since, CancellationToken ct = default);
    Task<PublishResult> CancelChanges(string hostApp, string conversationID, CancellationToken ct = default);
    Task<PublishResult> CommitChanges(string hostApp, string conversationID, CancellationToken ct = default);
}
