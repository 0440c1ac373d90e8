using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.Agents.Core;

namespace TELTATRO.Agents.Client
{
	/// <summary>
	/// Client for the TELTATRO.Agents API. Pages and components depend on this interface; the
	/// <see cref="AgentsAPIClient"/> implementation makes the HTTP calls.
	/// </summary>
	public interface IAgentsAPIClient
	{
		/// <summary>
		/// Lists agents. Inactive agents are excluded unless <paramref name="includeInactive"/>.
		/// </summary>
		Task<List<Agent>> GetAgents(bool includeInactive = false, CancellationToken ct = default);

		/// <summary>
		/// Fetch a single agent by code.
		/// </summary>
		Task<Agent?> GetAgent(string code, CancellationToken ct = default);

		/// <summary>
		/// Sends one user turn. Null <paramref name="conversationID"/> starts a new conversation.
		/// <paramref name="overrideModel"/>/<paramref name="overrideProvider"/> force this turn's model/provider;
		/// <paramref name="extraSystemContext"/> is appended per-turn without growing the stored system prompt.
		/// <paramref name="referenceID"/>/<paramref name="scopeKind"/> thread this into a business (or record) context.
		/// </summary>
		Task<ChatTurnResponse> Chat(string agentCode, string message, Guid? conversationID = null,
			string? referenceID = null, string? scopeKind = null, string? source = null, string? userIdentity = null,
			string? overrideModel = null, string? overrideProvider = null, string? extraSystemContext = null,
			Guid? selectedBusinessID = null, IReadOnlyList<ChatAttachment>? attachments = null, CancellationToken ct = default);

		/// <summary>
		/// Lists the agent's conversations, newest first.
		/// </summary>
		Task<List<Conversation>> ListConversations(string agentCode, int limit = 50, CancellationToken ct = default);

		/// <summary>
		/// Business-scoped history: conversations tied to a specific business (<paramref name="scopeKind"/> + <paramref name="referenceID"/>).
		/// </summary>
		Task<List<Conversation>> ListConversations(string agentCode, string? scopeKind, string? referenceID,
			int limit = 50, CancellationToken ct = default);

		/// <summary>
		/// Business-scoped resume: the most recent conversation for this agent + business that is still active,
		/// or null. <paramref name="idleMinutesOverride"/> overrides the agent's idle timeout.
		/// </summary>
		Task<Guid?> GetResumableConversation(string agentCode, string? scopeKind, string? referenceID,
			int? idleMinutesOverride = null, CancellationToken ct = default);

		/// <summary>
		/// Fetch one conversation with all of its messages in order.
		/// </summary>
		Task<ConversationDetail?> GetConversation(Guid id, CancellationToken ct = default);

		/// <summary>
		/// Streams one user turn as text chunks followed by a terminal "done" chunk. By default the
		/// turn is sent through <see cref="Chat"/> and the whole reply is yielded as a single delta.
		/// </summary>
		async IAsyncEnumerable<ChatStreamChunk> StreamChat(string agentCode, string message, Guid? conversationID = null,
			string? referenceID = null, string? scopeKind = null, string? source = null, string? userIdentity = null,
			string? overrideModel = null, string? overrideProvider = null, string? extraSystemContext = null,
			Guid? selectedBusinessID = null, IReadOnlyList<ChatAttachment>? attachments = null, [EnumeratorCancellation] CancellationToken ct = default)
		{
			// The default implementation never streams incrementally. It waits for the full turn,
			// so cancellation and errors surface before any chunk is yielded.
			var turn = await Chat(agentCode, message, conversationID, referenceID, scopeKind, source, userIdentity,
				overrideModel, overrideProvider, extraSystemContext, selectedBusinessID, attachments, ct);

			// An empty reply yields no text delta, only the done frame.
			if (!string.IsNullOrEmpty(turn.Reply))
				yield return ChatStreamChunk.TextDelta(turn.Reply);

			// The done frame always comes last and carries the resolved conversation id, which is
			// how callers starting with a null conversation learn the new one. No error frame is
			// produced here; Chat failures propagate as exceptions instead.
			yield return ChatStreamChunk.Final(turn.ConversationID, turn.StopReason);
		}
	}
}
