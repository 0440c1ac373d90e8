using TELTATRO.Agents.Client.Widget.Services;
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.Agents.Client.Widget;

/// <summary>
/// The single backend <see cref="ChatPanelView"/> uses — the widget holds one, not
/// two parallel chat services. Wraps the caller-supplied <see cref="IAgentChatClient"/>
/// (the preferred data path, e.g. embedded in the host) or the lifecycle
/// <see cref="IChatAPIClient"/> (over HTTP, via <see cref="ChatAPIClientView"/>),
/// plus an optional <see cref="ISiteAssistantClient"/> overlay satisfied by the
/// API client or a host-supplied assistant. Resolved once per panel.
/// </summary>
public sealed class ChatPanelClient
{
    /// <summary>
    /// These record what the caller passed, not which backend was chosen. IsResolvedFrom compares
    /// against them, so a client resolved from registered services stores nulls here.
    /// </summary>
    private readonly IChatAPIClient? _explicitChatAPIClient;
    private readonly IAgentChatClient? _explicitAgentChatClient;

    private ChatPanelClient(
        IAgentChatClient chat,
        ISiteAssistantClient? siteAssistant,
        IChatAPIClient? explicitChatAPIClient,
        IAgentChatClient? explicitAgentChatClient)
    {
        Chat = chat;
        SiteAssistant = siteAssistant;
        _explicitChatAPIClient = explicitChatAPIClient;
        _explicitAgentChatClient = explicitAgentChatClient;
    }

    /// <summary>The agent chat data path.</summary>
    public IAgentChatClient Chat { get; }

    /// <summary>The site-assistant overlay, or <c>null</c> when unavailable.</summary>
    public ISiteAssistantClient? SiteAssistant { get; }

    /// <summary>
    /// True when this client was resolved from the same explicitly-passed client
    /// instances. <see cref="ChatPanelView"/> re-resolves when either parameter
    /// changes, even from one non-null client to another.
    /// </summary>
    public bool IsResolvedFrom(IChatAPIClient? explicitChatAPIClient, IAgentChatClient? explicitAgentChatClient)
        => ReferenceEquals(_explicitChatAPIClient, explicitChatAPIClient)
           && ReferenceEquals(_explicitAgentChatClient, explicitAgentChatClient);

    /// <summary>
    /// Resolves the client with the precedence contract: an explicit
    /// <see cref="IChatAPIClient"/> wins, then an explicit <see cref="IAgentChatClient"/>,
    /// then a registered <see cref="IChatAPIClient"/> (over HTTP), then a
    /// registered <see cref="IAgentChatClient"/>. Throws when nothing is
    /// available — a panel cannot chat without a backend.
    /// </summary>
    public static ChatPanelClient Resolve(
        IChatAPIClient? explicitChatAPIClient,
        IAgentChatClient? explicitAgentChatClient,
        IServiceProvider services)
    {
        // An explicit API client wins even when an agent client is also passed. The agent client
        // is still recorded so a later change to it triggers re-resolution.
        if (explicitChatAPIClient is not null)
            return FromChatAPIClient(explicitChatAPIClient, explicitChatAPIClient, explicitAgentChatClient);

        if (explicitAgentChatClient is not null)
            return FromAgentChatClient(explicitAgentChatClient, explicitChatAPIClient, explicitAgentChatClient);

        // GetService returns null for an unregistered service, so resolution falls through instead
        // of throwing.
        var registeredChatAPIClient = services.GetService<IChatAPIClient>();
        if (registeredChatAPIClient is not null)
            return FromChatAPIClient(registeredChatAPIClient, explicitChatAPIClient, explicitAgentChatClient);

        var registeredAgentChatClient = services.GetService<IAgentChatClient>();
        if (registeredAgentChatClient is not null)
            return FromAgentChatClient(registeredAgentChatClient, explicitChatAPIClient, explicitAgentChatClient);

        throw new InvalidOperationException(
            $"{nameof(ChatPanelView)} has no chat client. Pass the {nameof(ChatPanelView.ChatClient)} or " +
            $"{nameof(ChatPanelView.AgentChatClient)} parameter, or register one: AddB3AgentsChat (TELTATRO.Agents.API over " +
            "HTTP) or AddB3AgentChatClient (a host-supplied IAgentChatClient).");
    }

    private static ChatPanelClient FromChatAPIClient(
        IChatAPIClient chatAPIClient,
        IChatAPIClient? explicitChatAPIClient,
        IAgentChatClient? explicitAgentChatClient)
    {
        // One view fills both roles, so on this path SiteAssistant is never null.
        var view = new ChatAPIClientView(chatAPIClient);
        return new ChatPanelClient(view, view, explicitChatAPIClient, explicitAgentChatClient);
    }

    /// <summary>
    /// The overlay exists only when the agent client also implements ISiteAssistantClient;
    /// otherwise SiteAssistant is null.
    /// </summary>
    private static ChatPanelClient FromAgentChatClient(
        IAgentChatClient agentChatClient,
        IChatAPIClient? explicitChatAPIClient,
        IAgentChatClient? explicitAgentChatClient)
        => new(agentChatClient, agentChatClient as ISiteAssistantClient, explicitChatAPIClient, explicitAgentChatClient);
}
