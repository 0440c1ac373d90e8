using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using TELTATRO.Agents.Client.Widget.Models;

namespace TELTATRO.Agents.Client.Widget.Services
{
    /// <summary>
    /// What the conversation CONTROLS on the chat engine need: reading the bound messages, the turn-in-flight state,
    /// sending with a cancellation token, managing conversations and clearing the bound transcript.
    /// <see cref="Widget.ChatPanelView"/> resolves the engine in THIS form, so the conversation layer runs on ANY
    /// <c>IAgentChatClient</c> engine the host provides.
    /// </summary>
    public interface IAgentChatClient : IDisposable
    {
        /// <summary>
        /// The type is a mutable List, so a caller can add to or remove from whatever list is
        /// returned.
        /// </summary>
        List<ChatMessage> DisplayMessages { get; }
        bool IsStreaming { get; }
        string CurrentStatus { get; }
        bool IsConfigured { get; }
        string CurrentConversationID { get; }

        /// <summary>
        /// Returns a reader rather than a Task, so events are consumed as they arrive; new optional
        /// parameters belong before cancellationToken, because inserting one mid-list shifts every
        /// positional argument after it.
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
        /// <summary>
        /// A null result is distinct from an empty list and has to be checked before the messages
        /// are bound.
        /// </summary>
        Task<List<ChatMessage>?> LoadConversation(string conversationID, CancellationToken ct = default);
        Task DeleteConversation(string conversationID, CancellationToken ct = default);

        Task<List<ModelInfo>> LoadModels(CancellationToken ct = default);
        Task<string?> GetDefaultModel(CancellationToken ct = default);
        Task<List<SkillInfo>> LoadSkills(CancellationToken ct = default);
        Task<List<VoiceInfo>> LoadVoices(string codesCsv, CancellationToken ct = default);

        void ClearHistory();
        void SetConversation(string conversationID, List<ChatMessage> messages);
    }
}
