/*
 * Connects one agent, identified by its code, to an agents server over HTTP. It streams chat
 * turns, manages stored conversations, loads the model, skill and voice catalogs, and runs
 * site-assistant actions. StreamTurn resolves or creates a conversation, posts the turn and reads
 * the server-sent-event response line by line. It hands each "data: " line to DispatchEventLine,
 * which writes ChatStreamEvents to the channel and builds up text in fullResponse until a "done"
 * event records the assistant message. ChatClientBase supplies TurnConversationID,
 * FollowTurnConversation, AddTurnMessage, CurrentStatus and ErrorLogger, which this code reads and
 * updates. Conversation create, list and load let HTTP errors throw, while catalog and
 * site-assistant calls turn failures into empty, default or fallback results.
 */
using System.Net;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;


using TELTATRO.Agents.Client.Widget.Models;
using TELTATRO.Agents.Core;
using TELTATRO.Common.Logging;
using ChatMessage = TELTATRO.Agents.Client.Widget.Models.ChatMessage;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Chat API client for the hosted Agents Server backend.
/// Communicates via the Agents Server's single-turn chat endpoint with agent code.
/// Converts SSE events to the shared ChatStreamEvent contract of IChatAPIClient.SendMessage.
/// </summary>
public class AgentsChatAPIClient : ChatClientBase, IChatAPIClient, ISiteAssistantClient
{
	/// <summary>
	/// Every request uses a relative URL, so this client needs a BaseAddress set for any call to
	/// work.
	/// </summary>
	private readonly HttpClient _http;
	/// <summary>
	/// Inserted into agent URL paths exactly as given; an empty value makes IsConfigured false.
	/// </summary>
	private readonly string _agentCode;

	public override bool IsConfigured => !string.IsNullOrEmpty(_agentCode);

	protected override string NotConfiguredMessage => "Agent code not configured.";

	public AgentsChatAPIClient(IErrorLogger errorLogger, HttpClient http, string agentCode) : base(errorLogger)
	{
		_agentCode = agentCode;
		_http = http;
	}

	/// <summary>
	/// Runs one chat turn and ends when the response stream ends. The events it writes depend
	/// entirely on what the server sends.
	/// </summary>
	protected override async Task StreamTurn(ChatTurnInput input,
		System.Threading.Channels.ChannelWriter<ChatStreamEvent> writer,
		System.Text.StringBuilder fullResponse, CancellationToken ct)
	{
		// Creates a conversation on the server when the base class has none for this turn, so the
		// request always carries an ID. FollowTurnConversation then points the base state at that
		// ID.
		string? conversationId = TurnConversationID ?? await CreateConversation(ct);
		FollowTurnConversation(conversationId);
		// Null, "" and "auto" all become null so the server uses the agent's default model; for
		// example, picking "Auto (agent default)" sends model: null.
		string? modelToUse = input.Model is null or "" or "auto" ? null : input.Model;
		string? providerToUse = string.IsNullOrEmpty(input.Provider) ? null : input.Provider;

		// The anonymous object is serialized with default options, so the JSON names match the
		// property names as written, including "conversationID".
		var body = JsonSerializer.Serialize(new
		{
			userMessage = input.UserMessage,
			conversationID = conversationId,
			model = modelToUse,
			provider = providerToUse,
			hostApp = input.HostApp,
			currentRoute = input.CurrentRoute,
			routeLabel = input.RouteLabel,
			extraSystemContext = input.ExtraSystemContext,
			voiceCode = input.VoiceCode
		});

		using var req = new HttpRequestMessage(HttpMethod.Post, $"api/agents/{_agentCode}/chat/stream")
		{
			Content = new StringContent(body, Encoding.UTF8, "application/json")
		};

		// ResponseHeadersRead returns as soon as the headers arrive, so events can be read while
		// the body is still streaming. A non-2xx status throws before any event is written.
		using var resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
		resp.EnsureSuccessStatusCode();

		using var stream = await resp.Content.ReadAsStreamAsync(ct);
		using var reader = new StreamReader(stream);

		// ReadLineAsync returns null at end of stream, which is the only normal exit. Cancellation
		// is checked before each line.
		while (true)
		{
			ct.ThrowIfCancellationRequested();
			var line = await reader.ReadLineAsync(ct);
			if (line is null)
				break;
			// Only lines that start with "data: ", including its single space, are handled. Blank
			// separators and other SSE fields are skipped.
			if (line.Length == 0 || !line.StartsWith("data: "))
				continue;

			// Only JsonException is caught here, so a malformed payload is logged and skipped.
			// Channel write cancellations and other exceptions propagate to the caller.
			try
			{
				await DispatchEventLine(line, writer, fullResponse, ct);
			}
			catch (JsonException ex)
			{
				ErrorLogger.AddWarningToErrorLog($"Skipping malformed SSE line: {line}", ex);
			}
		}
	}

	/// <summary>
	/// Parses one SSE "data: {json}" payload and dispatches it as a ChatStreamEvent.
	/// </summary>
	private async Task DispatchEventLine(string line, System.Threading.Channels.ChannelWriter<ChatStreamEvent> writer,
		System.Text.StringBuilder fullResponse, CancellationToken ct)
	{
		// For "data: {"type":"text","text":"Hi"}", this leaves {"type":"text","text":"Hi"}.
		string json = line["data: ".Length..];
		using var doc = JsonDocument.Parse(json);
		var root = doc.RootElement;
		// A missing or unrecognised type matches no case below, so the line produces no event.
		string? eventType = root.TryGetProperty("type", out var typeProp) ? typeProp.GetString() : null;

		switch (eventType)
		{
			case "text":
				// A missing text field yields "", which is still appended and emitted.
				string text = root.TryGetProperty("text", out var txtProp) ? txtProp.GetString() ?? "" : "";
				fullResponse.Append(text);
				await writer.WriteAsync(new ChatStreamEvent { Type = ChatStreamEventType.Text, Content = text }, ct);
				break;
			case "tool_start":
				string? toolStartName = root.TryGetProperty("toolName", out var tsnProp) ? tsnProp.GetString() : null;
				// Without a toolName, the status falls back to "Thinking...". The ToolStart and
				// ToolExecuting events are written in that order with the same label.
				string statusText = toolStartName ?? "Thinking...";
				CurrentStatus = statusText;
				await writer.WriteAsync(new ChatStreamEvent { Type = ChatStreamEventType.ToolStart, ToolName = toolStartName, Label = statusText }, ct);
				await writer.WriteAsync(new ChatStreamEvent { Type = ChatStreamEventType.ToolExecuting, Label = statusText }, ct);
				break;
			case "tool_result":
				string? toolResultName = root.TryGetProperty("toolName", out var trnProp) ? trnProp.GetString() : null;
				// An absent success field counts as a failure, so CurrentStatus becomes "Error".
				bool success = root.TryGetProperty("success", out var suProp) && suProp.GetBoolean();
				CurrentStatus = success ? "Done" : "Error";
				await writer.WriteAsync(new ChatStreamEvent { Type = ChatStreamEventType.ToolResult, ToolName = toolResultName, Success = success }, ct);
				break;
			case "error":
				// A missing message gives "Unknown error". An error event does not stop the loop,
				// so later lines are still read.
				string? errMsg = root.TryGetProperty("message", out var emProp) ? emProp.GetString() : "Unknown error";
				await writer.WriteAsync(new ChatStreamEvent { Type = ChatStreamEventType.Error, ErrorMessage = errMsg }, ct);
				break;
			case "done":
				// The server may report a conversation ID at the end of the turn; if it does, the
				// base state follows it before the reply is recorded.
				if (root.TryGetProperty("conversationId", out var cidProp)
					&& cidProp.GetString() is { } doneConvId)
				{
					FollowTurnConversation(doneConvId);
				}
				// Record the assistant's reply
				string assistantResponse = fullResponse.ToString();
				// An empty reply, such as a turn with only tool activity, adds no assistant
				// message.
				if (!string.IsNullOrEmpty(assistantResponse))
					AddTurnMessage(new ChatMessage { Role = "assistant", Content = assistantResponse });
				await writer.WriteAsync(new ChatStreamEvent { Type = ChatStreamEventType.Done }, ct);
				break;
		}
	}

	// ================================================================
	// Conversation management (Agent Server endpoints)
	// ================================================================

	public override async Task<string> CreateConversation(CancellationToken ct = default)
	{
		// Sends a POST with no body. The response must contain a string "id"; if it is missing,
		// GetProperty throws.
		var resp = await _http.PostAsync($"api/agents/{_agentCode}/conversations", content: null, cancellationToken: ct);
		resp.EnsureSuccessStatusCode();
		var json = await resp.Content.ReadAsStringAsync(ct);
		using var doc = JsonDocument.Parse(json);
		return doc.RootElement.GetProperty("id").GetString()!;
	}

	public override async Task<List<ConversationInfo>> ListConversations(CancellationToken ct = default)
	{
		var resp = await _http.GetAsync($"api/agents/{_agentCode}/conversations", ct);
		resp.EnsureSuccessStatusCode();
		var json = await resp.Content.ReadAsStringAsync(ct);
		using var doc = JsonDocument.Parse(json);

		// Fields that are absent get defaults: "" for id, "Chat" for title and DateTime.MinValue
		// for dates. A date that is present but not a valid date string throws.
		return [.. doc.RootElement.EnumerateArray().Select(e => new ConversationInfo
		{
			ID = e.TryGetProperty("id", out var id) ? id.GetString() ?? "" : "",
			Title = e.TryGetProperty("title", out var title) ? title.GetString() ?? "Chat" : "Chat",
			CreatedAt = e.TryGetProperty("createdAt", out var ca) ? ca.GetDateTime() : DateTime.MinValue,
			UpdatedAt = e.TryGetProperty("updatedAt", out var ua) ? ua.GetDateTime() : DateTime.MinValue
		})];
	}

	public override async Task<List<ChatMessage>> LoadConversation(string conversationID, CancellationToken ct = default)
	{
		// Message history is fetched by conversation ID alone, outside the agent path, and the ID
		// is URL-escaped.
		var resp = await _http.GetAsync($"api/conversations/{Uri.EscapeDataString(conversationID)}/messages", ct);
		resp.EnsureSuccessStatusCode();
		var json = await resp.Content.ReadAsStringAsync(ct);
		using var doc = JsonDocument.Parse(json);

		// Only entries with the role user, assistant or notice are kept. Entries with other roles,
		// or with no role, are dropped.
		return [.. doc.RootElement.EnumerateArray()
			.Where(e => e.TryGetProperty("role", out var roleProp)
				&& roleProp.GetString() is "user" or "assistant" or "notice")
			.Select(e => new ChatMessage
			{
				Role = e.GetProperty("role").GetString() ?? "",
				Content = e.TryGetProperty("content", out var content) ? content.GetString() ?? "" : ""
			})];
	}

	protected override async Task DeleteStoredConversation(string conversationID, CancellationToken ct)
	{
		var resp = await _http.DeleteAsync($"api/conversations/{Uri.EscapeDataString(conversationID)}", ct);
		// Treat success and 404 as done. 404 means it's already gone server-side,
		// which is still the state we want. Any other status is logged
		// but the caller keeps clearing local state.
		if (!resp.IsSuccessStatusCode && resp.StatusCode != HttpStatusCode.NotFound)
			ErrorLogger.AddWarningToErrorLog($"DeleteConversation got HTTP {(int)resp.StatusCode} for {conversationID}; clearing local state anyway");
	}

	/// <summary>
	/// The list starts with "auto" at index 0, so any server entry makes Count greater than 1.
	/// </summary>
	public override async Task<List<ModelInfo>> LoadModels(CancellationToken ct = default)
	{
		// Always start with the Auto option; it is sent as a null model in the chat payload.
		var result = new List<ModelInfo>
		{
			new() { ID = "auto", Name = "Auto (agent default)", Provider = null }
		};

		try
		{
			using var resp = await _http.GetAsync("api/models", ct);
			if (!resp.IsSuccessStatusCode)
				return FallbackModels(result);

			var json = await resp.Content.ReadAsStringAsync(ct);
			using var doc = JsonDocument.Parse(json);
			// Each catalog entry is added even when its code is empty. A root that is not an array
			// throws and falls to the fallback.
			foreach (var e in doc.RootElement.EnumerateArray())
			{
				result.Add(new ModelInfo
				{
					ID = e.TryGetProperty("code", out var code) ? code.GetString() ?? "" : "",
					Name = e.TryGetProperty("displayName", out var name) ? name.GetString() ?? "" : "",
					Provider = e.TryGetProperty("provider", out var p) ? p.GetString() : null
				});
			}

			// Empty catalog? Fall through to the hardcoded list.
			return result.Count > 1 ? result : FallbackModels(result);
		}
		catch (System.Exception ex)
		{
			// The catch also covers cancellation, so a cancelled load still returns the fallback
			// list rather than throwing.
			ErrorLogger.AddWarningToErrorLog("LoadModels: /api/models call failed, using hardcoded fallback", ex);
			return FallbackModels(result);
		}
	}

	/// <summary>
	/// Last-resort model list for the picker, used when the server's catalog
	/// is unavailable or empty. Always appended after the
	/// "auto" option that the caller already added to <paramref name="withAuto"/>.
	/// </summary>
	private static List<ModelInfo> FallbackModels(List<ModelInfo> withAuto)
	{
		// Appends one entry per ClaudeModels family, using KnownLatest as the ID. The list passed
		// in is modified and returned.
		withAuto.AddRange(ClaudeModels.Families.Select(m => new ModelInfo
		{
			ID = m.KnownLatest,
			Name = ClaudeModels.DisplayNameFor(m.KnownLatest),
			Provider = "anthropic"
		}));
		return withAuto;
	}

	public override Task<string?> GetDefaultModel(CancellationToken ct = default)
	{
		// The sentinel "auto" is sent as a null model, so it is safe as the default.
		return Task.FromResult<string?>("auto");
	}

	public override async Task<List<SkillInfo>> LoadSkills(CancellationToken ct = default)
	{
		try
		{
			var resp = await _http.GetAsync("api/skills", ct);
			if (!resp.IsSuccessStatusCode)
				return [];
			var json = await resp.Content.ReadAsStringAsync(ct);
			using var doc = JsonDocument.Parse(json);
			// Every skill is returned with Default set to false, whatever the server sends.
			return [.. doc.RootElement.EnumerateArray().Select(e => new SkillInfo
			{
				ID = e.TryGetProperty("code", out var code) ? code.GetString() ?? "" : "",
				Name = e.TryGetProperty("name", out var name) ? name.GetString() ?? "" : "",
				Description = e.TryGetProperty("description", out var desc) ? desc.GetString() ?? "" : "",
				Default = false
			})];
		}
		catch (System.Exception ex)
		{
			// Non-fatal — returns an empty list.
			ErrorLogger.AddWarningToErrorLog("AgentsChatAPIClient.LoadSkills failed; returning empty list", ex);
			return [];
		}
	}

	public override async Task<List<VoiceInfo>> LoadVoices(string codesCsv, CancellationToken ct = default)
	{
		// Blank input returns an empty list without making a request.
		if (string.IsNullOrWhiteSpace(codesCsv))
			return [];

		try
		{
			// The whole CSV is escaped as one value, so "a,b" is sent as "a%2Cb".
			var endpoint = $"api/voices?codes={Uri.EscapeDataString(codesCsv)}";
			var resp = await _http.GetAsync(endpoint, ct);
			if (!resp.IsSuccessStatusCode)
				return [];

			var json = await resp.Content.ReadAsStringAsync(ct);
			using var doc = JsonDocument.Parse(json);

			// Voices without a code are filtered out after mapping. A level that is not an Int32
			// becomes 0, and a missing accent defaults to "#0ea5e9".
			return [.. doc.RootElement.EnumerateArray()
				.Select(e => new VoiceInfo
				{
					FriendlyID = e.TryGetProperty("code", out var code) ? code.GetString() ?? "" : "",
					Name = e.TryGetProperty("name", out var name) ? name.GetString() ?? "" : "",
					Tagline = e.TryGetProperty("tagline", out var tag) ? tag.GetString() ?? "" : "",
					Kind = e.TryGetProperty("kind", out var kind) ? kind.GetString() ?? "" : "",
					Family = e.TryGetProperty("family", out var fam) ? fam.GetString() : null,
					Level = e.TryGetProperty("level", out var lvl) && lvl.TryGetInt32(out var n) ? n : 0,
					AccentColor = e.TryGetProperty("accentColor", out var accent) ? accent.GetString() ?? "#0ea5e9" : "#0ea5e9"
				})
				.Where(v => !string.IsNullOrEmpty(v.FriendlyID))];
		}
		catch (System.Exception ex)
		{
			// Non-fatal — returns an empty list.
			ErrorLogger.AddWarningToErrorLog("AgentsChatAPIClient.LoadVoices failed; returning empty list", ex);
			return [];
		}
	}

	// ----------------------------------------------------------------
	// ISiteAssistantClient — calls the server's /api/site-assistant/* endpoints.
	// ----------------------------------------------------------------

	public Task<PublishResult> PublishSite(string hostApp, string? conversationID = null, CancellationToken ct = default)
		=> PostSiteAssistant("publish", hostApp, conversationID, "Published.", ct);

	public async Task<SiteStatus> GetSiteStatus(string conversationID, string? hostApp = null, CancellationToken ct = default)
	{
		// An empty conversation ID returns the empty status without making a request.
		if (string.IsNullOrEmpty(conversationID))
			return new SiteStatus(false, 0, "");
		try
		{
			var url = $"api/site-assistant/status?convID={Uri.EscapeDataString(conversationID)}";
			if (!string.IsNullOrEmpty(hostApp))
				url += $"&hostApp={Uri.EscapeDataString(hostApp)}";
			var resp = await _http.GetAsync(url, ct);
			if (!resp.IsSuccessStatusCode) return new SiteStatus(false, 0, "");
			using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
			bool hasPending    = doc.RootElement.TryGetProperty("hasPending", out var hp) && hp.GetBoolean();
			// A count that is not an integer throws, and the catch below turns this into the empty
			// status.
			int  count         = doc.RootElement.TryGetProperty("count", out var c) ? c.GetInt32() : 0;
			string action      = doc.RootElement.TryGetProperty("action", out var a) ? a.GetString() ?? "" : "";
			return new SiteStatus(hasPending, count, action);
		}
		catch (System.Exception ex)
		{
			ErrorLogger.AddWarningToErrorLog("GetSiteStatus failed; returning empty status", ex);
			return new SiteStatus(false, 0, "");
		}
	}

	public Task<PublishResult> DismissChanges(string hostApp, string conversationID, CancellationToken ct = default)
		=> PostSiteAssistant("dismiss", hostApp, conversationID, "Dismissed.", ct);

	/// <summary>
	/// Every failure, whether an HTTP error, a parse error or cancellation, returns "idle". The
	/// since value is written into the query as a plain number.
	/// </summary>
	public async Task<string> GetReloadStatus(string hostApp, long since, CancellationToken ct = default)
	{
		try
		{
			var resp = await _http.GetAsync(
				$"api/site-assistant/reload-status?hostApp={Uri.EscapeDataString(hostApp)}&since={since}", ct);
			if (!resp.IsSuccessStatusCode) return "idle";
			using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
			return doc.RootElement.TryGetProperty("status", out var s) ? s.GetString() ?? "idle" : "idle";
		}
		catch { return "idle"; }
	}

	public Task<PublishResult> CancelChanges(string hostApp, string conversationID, CancellationToken ct = default)
		=> PostSiteAssistant("cancel-changes", hostApp, conversationID, "Changes cancelled.", ct);

	public Task<PublishResult> CommitChanges(string hostApp, string conversationID, CancellationToken ct = default)
		=> PostSiteAssistant("commit-changes", hostApp, conversationID, "Changes committed.", ct);

	/// <summary>
	/// Shared POST for publish, dismiss, cancel-changes and commit-changes. The body is {hostApp,
	/// conversationID}, and conversationID may be null for publish.
	/// </summary>
	private async Task<PublishResult> PostSiteAssistant(string action, string hostApp, string? conversationID,
		string defaultMessage, CancellationToken ct)
	{
		try
		{
			var body = JsonSerializer.Serialize(new { hostApp, conversationID });
			var resp = await _http.PostAsync(
				$"api/site-assistant/{action}",
				new StringContent(body, Encoding.UTF8, "application/json"),
				ct);
			// The failure message carries only the status code, for example "HTTP 500".
			if (!resp.IsSuccessStatusCode)
				return new PublishResult(false, $"HTTP {(int)resp.StatusCode}");

			using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
			// The server's message is used when present; otherwise the action-specific
			// defaultMessage is used.
			string msg = doc.RootElement.TryGetProperty("message", out var m)
				? m.GetString() ?? defaultMessage
				: defaultMessage;
			return new PublishResult(true, msg);
		}
		catch (System.Exception ex)
		{
			// Logged as an error rather than a warning, and the exception message is passed back
			// to the caller in the result.
			ErrorLogger.AddToErrorLog(ex, $"Site-assistant {action} failed");
			return new PublishResult(false, ex.Message);
		}
	}

}
