/*
 * Declares the chat-call contract that is resolved through constructor injection. It joins the
 * conversation members that IAgentChatClient declares with the site-publish members that
 * ISiteAssistantClient declares, using the same signatures. Its only base type is IDisposable, so
 * neither of those interfaces is inherited: a class can be used as either one only if it also
 * lists that interface. Block browsing stays in IBlockCatalogClient, outside this contract.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Collections.Generic;
using TELTATRO.Agents.Client.Widget.Models;

namespace TELTATRO.Agents.Client.Widget.Services
{
    /// <summary>
    /// Constructor-DI surface for the chat-call layer: the conversation members together with the site-publish members.
    /// </summary>
    public interface IChatAPIClient : IDisposable
    {
        /// <summary>
        /// These properties, and the members down to SetConversation, repeat IAgentChatClient's
        /// declarations one for one, so changing one list needs the same change in the other for
        /// one class to serve both.
        /// </summary>
        List<ChatMessage> DisplayMessages { get; }
        bool IsStreaming { get; }
        string CurrentStatus { get; }
        bool IsConfigured { get; }
        string CurrentConversationID { get; }

        /// <summary>
        /// Returns a ChannelReader of ChatStreamEvent rather than a Task, so the caller reads text,
        /// tool, error and done events as they arrive; every argument after userMessage is
        /// optional.
        /// </summary>
        ChannelReader<ChatStreamEvent> SendMessage(string userMessage,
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
                                                   CancellationToken cancellationToken = default);

        Task<List<ConversationInfo>> ListConversations(CancellationToken ct = default);
        Task<string?> CreateConversation(CancellationToken ct = default);
        Task<List<ChatMessage>?> LoadConversation(string conversationID, CancellationToken ct = default);
        Task DeleteConversation(string conversationID, CancellationToken ct = default);

        Task<List<ModelInfo>> LoadModels(CancellationToken ct = default);
        Task<string?> GetDefaultModel(CancellationToken ct = default);
        Task<List<SkillInfo>> LoadSkills(CancellationToken ct = default);
        Task<List<VoiceInfo>> LoadVoices(string codesCsv, CancellationToken ct = default);

        void ClearHistory();
        void SetConversation(string conversationID, List<ChatMessage> messages);

        /// <summary>
        /// The six members from here match ISiteAssistantClient's signatures; the four actions
        /// return a PublishResult, while the status and reload queries return null when there is
        /// nothing to report.
        /// </summary>
        Task<PublishResult> PublishSite(string hostApp, string? conversationID = null, CancellationToken ct = default);
        Task<SiteStatus?> GetSiteStatus(string conversationID, string? hostApp = null, CancellationToken ct = default);
        Task<PublishResult> DismissChanges(string hostApp, string conversationID, CancellationToken ct = default);
        Task<string?> GetReloadStatus(string hostApp, long since, CancellationToken ct = default);
        Task<PublishResult> CancelChanges(string hostApp, string conversationID, CancellationToken ct = default);
        Task<PublishResult> CommitChanges(string hostApp, string conversationID, CancellationToken ct = default);
    }
}
