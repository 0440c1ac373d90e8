/*
 * Wraps one IChatAPIClient so the same object can be handed out as both IAgentChatClient and
 * ISiteAssistantClient. Each member forwards to that client unchanged, with arguments in the same
 * order and the same cancellation token. The view keeps no state of its own, so DisplayMessages,
 * IsStreaming, CurrentStatus and CurrentConversationID are read from the wrapped client every time
 * and always match it. Calls such as PublishSite, CommitChanges and GetReloadStatus go to the same
 * instance that carries chat traffic.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using TELTATRO.Agents.Client.Widget.Models;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Presents an <see cref="IChatAPIClient"/> as the <see cref="IAgentChatClient"/>
/// an Agent Hive widget renders. Every member is a pass-through —
/// the concrete client already carries the widget's full surface.
/// </summary>
public sealed class ChatAPIClientView : IAgentChatClient, ISiteAssistantClient
{
    /// <summary>
    /// Takes the client that every member forwards to. The argument is stored as given, without any
    /// check. If it is null, construction still succeeds, and the first member used throws a
    /// NullReferenceException.
    /// </summary>
    public ChatAPIClientView(IChatAPIClient chatAPIClient)
    {
        // Set only here, so the view forwards to one instance for its whole life. Dispose also
        // forwards to it, so disposing the view disposes this client. Any other holder of the same
        // instance is affected too.
        ChatAPIClient = chatAPIClient;
    }

    /// <summary>
    /// Public and get-only, so callers can reach members of the wrapped client that are not part of
    /// the two interfaces. It cannot be changed to point at a different client.
    /// </summary>
    public IChatAPIClient ChatAPIClient { get; }

    /// <inheritdoc />
    public List<ChatMessage> DisplayMessages => ChatAPIClient.DisplayMessages;

    /// <inheritdoc />
    public bool IsStreaming => ChatAPIClient.IsStreaming;

    /// <inheritdoc />
    public string CurrentStatus => ChatAPIClient.CurrentStatus;

    /// <inheritdoc />
    public bool IsConfigured => ChatAPIClient.IsConfigured;

    /// <inheritdoc />
    public string? CurrentConversationID => ChatAPIClient.CurrentConversationID;

    /// <inheritdoc />
    public ChannelReader<ChatStreamEvent> SendMessage(
        string userMessage,
        string? model = null,
        IEnumerable<string>? skillIDs = null,
        string? hostApp = null,
        bool lockModel = false,
        string? persona = null,
        string? currentRoute = null,
        string? routeLabel = null,
        string? extraSystemContext = null,
        string? provider = null,
        string? voiceCode = null,
        CancellationToken cancellationToken = default)
        => ChatAPIClient.SendMessage(userMessage, model, skillIDs, hostApp, lockModel, persona, currentRoute,
            routeLabel, extraSystemContext, provider, voiceCode, cancellationToken);

    /// <inheritdoc />
    public Task<List<ConversationInfo>> ListConversations(CancellationToken ct = default)
        => ChatAPIClient.ListConversations(ct);

    /// <inheritdoc />
    public Task<string> CreateConversation(CancellationToken ct = default)
        => ChatAPIClient.CreateConversation(ct);

    /// <inheritdoc />
    public Task<List<ChatMessage>> LoadConversation(string conversationID, CancellationToken ct = default)
        => ChatAPIClient.LoadConversation(conversationID, ct);

    /// <inheritdoc />
    public Task DeleteConversation(string conversationID, CancellationToken ct = default)
        => ChatAPIClient.DeleteConversation(conversationID, ct);

    /// <inheritdoc />
    public Task<List<ModelInfo>> LoadModels(CancellationToken ct = default)
        => ChatAPIClient.LoadModels(ct);

    /// <inheritdoc />
    public Task<string?> GetDefaultModel(CancellationToken ct = default)
        => ChatAPIClient.GetDefaultModel(ct);

    /// <inheritdoc />
    public Task<List<SkillInfo>> LoadSkills(CancellationToken ct = default)
        => ChatAPIClient.LoadSkills(ct);

    /// <inheritdoc />
    public Task<List<VoiceInfo>> LoadVoices(string? codesCsv, CancellationToken ct = default)
        => ChatAPIClient.LoadVoices(codesCsv, ct);

    /// <inheritdoc />
    public void ClearHistory() => ChatAPIClient.ClearHistory();

    /// <inheritdoc />
    public void SetConversation(string? conversationID, List<ChatMessage> messages)
        => ChatAPIClient.SetConversation(conversationID, messages);

    /// <inheritdoc />
    public Task<PublishResult> PublishSite(string hostApp, string? conversationID = null, CancellationToken ct = default)
        => ChatAPIClient.PublishSite(hostApp, conversationID, ct);

    /// <inheritdoc />
    public Task<SiteStatus> GetSiteStatus(string? conversationID, string? hostApp = null, CancellationToken ct = default)
        => ChatAPIClient.GetSiteStatus(conversationID, hostApp, ct);

    /// <inheritdoc />
    public Task<PublishResult> DismissChanges(string hostApp, string? conversationID, CancellationToken ct = default)
        => ChatAPIClient.DismissChanges(hostApp, conversationID, ct);

    /// <inheritdoc />
    public Task<string> GetReloadStatus(string hostApp, long since, CancellationToken ct = default)
        => ChatAPIClient.GetReloadStatus(hostApp, since, ct);

    /// <inheritdoc />
    public Task<PublishResult> CancelChanges(string hostApp, string conversationID, CancellationToken ct = default)
        => ChatAPIClient.CancelChanges(hostApp, conversationID, ct);

    /// <inheritdoc />
    public Task<PublishResult> CommitChanges(string hostApp, string conversationID, CancellationToken ct = default)
        => ChatAPIClient.CommitChanges(hostApp, conversationID, ct);

    /// <inheritdoc />
    public void Dispose() => ChatAPIClient.Dispose();
}
