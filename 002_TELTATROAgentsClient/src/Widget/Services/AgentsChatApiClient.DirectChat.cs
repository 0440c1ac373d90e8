/*
 * Sends chat messages to one agent's HTTP endpoints and turns the server-sent event stream into
 * ChatStreamEvent items on a channel, while keeping a local transcript and the current
 * conversation id. SendMessage records the user turn and starts a background task. That task
 * creates a conversation on first use, posts the message and reads the "data: " lines, and
 * DispatchEventLine turns each JSON payload into channel events, status text and, on "done", the
 * assistant message. _conversationID is shared state: the stream task sets it and the "done" event
 * replaces it, while ClearHistory, SetConversation and DeleteConversationAsync clear or replace
 * it. The conversation create, list and load calls throw on a non-success status, while the
 * capability and site-assistant calls catch failures and return default values.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using TELTATRO.Agents.Client.Widget.Models;
using Microsoft.Extensions.Logging;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// IChatApiClient implementation that talks directly to direct-chat.html's agent endpoints:
///   POST /api/agents/{agentCode}/conversations  → creates a conversation
///   POST /api/agents/{agentCode}/chat/stream    → SSE response (text/tool/done)
///
/// Single-user/unauthenticated, suitable for direct-chat.html and other intranet-only
/// embedders. NEVER register this implementation in the regular widget for an auth-gated
/// host — it bypasses the widget's auth pipeline. For those cases, write a new
/// IChatApiClient adapter that talks to whatever protected endpoints the host exposes.
/// </summary>
public class AgentsChatApiClient : IChatApiClient, IDisposable
{
    /// <summary>
    /// HttpClient used for every request. All URLs are relative, so the caller must give it a
    /// BaseAddress; the caller also owns its lifetime, which is why Dispose leaves it alone.
    /// </summary>
    private readonly HttpClient _http;
    private readonly ILogger<AgentsChatApiClient> _logger;
    /// <summary>
    /// Inserted unchanged into the agent-scoped paths. When it is null or empty, IsConfigured is
    /// false and SendMessage returns an error-only channel.
    /// </summary>
    private readonly string _agentCode;
    /// <summary>
    /// Null means no server conversation yet, so the next stream creates one first.
    /// </summary>
    private string? _conversationID;

    /// <summary>
    /// Local transcript. SendMessage appends the user turn on the caller's thread, and the
    /// background stream task appends the assistant turn on done, cancellation (only if text
    /// arrived) or error.
    /// </summary>
    public List<ChatMessage> DisplayMessages { get; } = new();
    public bool IsStreaming { get; private set; }
    public bool IsConfigured => !string.IsNullOrEmpty(_agentCode);
    public string CurrentStatus { get; private set; } = "";
    public string? CurrentConversationId => _conversationID;

    public AgentsChatApiClient(ILogger<AgentsChatApiClient> logger, HttpClient http, string agentCode)
    {
        _logger = logger;
        _agentCode = agentCode;
        _http = http;
    }

    // ---------- IChatApiClient ----------

    public ChannelReader<ChatStreamEvent> SendMessage(string userMessage, string? model = null,
        IEnumerable<string>? skillIDs = null, string? hostApp = null, bool lockModel = false,
        string? persona = null, string? currentRoute = null, string? routeLabel = null,
        string? extraSystemContext = null, string? provider = null, string? voiceCode = null,
        CancellationToken cancellationToken = default)
    {
        // An unbounded channel lets the stream task write events without waiting for a slow
        // reader.
        var channel = Channel.CreateUnbounded<ChatStreamEvent>();
        // When unconfigured, the reader gets a single Error event and then completes; no user
        // message is recorded and IsStreaming is not touched.
        if (!IsConfigured)
        {
            channel.Writer.TryWrite(new ChatStreamEvent { Type = ChatStreamEventType.Error, ErrorMessage = "Agent code not configured." });
            channel.Writer.Complete();
            return channel.Reader;
        }

        // The user turn is recorded before any network call, so it stays in the transcript even
        // when the request later fails.
        DisplayMessages.Add(new ChatMessage { Role = "user", Content = userMessage });
        // The finally block of StreamFromAgentsAsync resets both values on every exit path.
        IsStreaming = true;
        CurrentStatus = "Working on it...";

        // The stream runs on a background task and this method returns the reader at once; the
        // caller drains events while they are written. The task is not awaited, so its failures
        // surface only as an Error event on the channel, never as an exception here.
        // Task.Run gets no token, so the task starts, and completes the channel, even when the token
        // is already cancelled.
        _ = Task.Run(() => StreamFromAgentsAsync(channel.Writer, userMessage, model, provider, hostApp, currentRoute, routeLabel, extraSystemContext, voiceCode, cancellationToken));
        return channel.Reader;
    }

    private async Task StreamFromAgentsAsync(ChannelWriter<ChatStreamEvent> writer, string userMessage, string? model, string? provider, string? hostApp, string? currentRoute, string? routeLabel, string? extraSystemContext, string? voiceCode, CancellationToken ct)
    {
        var fullResponse = new StringBuilder();
        try
        {
            // The conversation is created lazily on the first send and the id is reused
            // afterwards. If creation fails, the general catch reports it as an Error event.
            if (_conversationID is null) _conversationID = await CreateConversationAsync(ct);

            // "" and "auto" both become null, so the server uses the agent's own default. For
            // example, GetDefaultModelAsync returns "auto", which is sent as model: null. Provider
            // "" also becomes null.
            var effectiveModel = model is "" or "auto" ? null : model;
            var effectiveProvider = provider is null or "" ? null : provider;
            // The property names of the anonymous type are sent exactly as written. Null values
            // are still serialized as JSON nulls under the serializer's default options.
            var body = JsonSerializer.Serialize(new
            {
                message = userMessage,
                conversationId = _conversationID,
                model = effectiveModel,
                provider = effectiveProvider,
                hostApp, currentRoute, routeLabel, extraSystemContext,
                voiceCode = voiceCode,
            });

            using var req = new HttpRequestMessage(HttpMethod.Post, $"api/agents/{_agentCode}/chat/stream");
            req.Content = new StringContent(body, Encoding.UTF8, "application/json");
            // ResponseHeadersRead returns as soon as the headers arrive, so events are read while
            // the body is still streaming instead of after it is fully buffered. A non-success
            // status throws here and ends in the general catch.
            using var resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
            resp.EnsureSuccessStatusCode();

            await using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var reader = new StreamReader(stream);

            // The loop ends only when the server closes the body (ReadLineAsync returns null); a
            // "done" event does not end it.
            while (true)
            {
                // Cancellation is checked before each read, so a stop request lands between lines
                // even when the server keeps sending.
                ct.ThrowIfCancellationRequested();
                var line = await reader.ReadLineAsync(ct);
                if (line is null) break;
                // Blank separators and non-data fields such as "event:" or comment lines are
                // skipped, and each data line is parsed on its own.
                if (string.IsNullOrEmpty(line) || !line.StartsWith("data: "))
                    continue;

                // Only JSON parse errors are skipped per line. Any other exception from dispatch
                // ends the whole stream through the general catch.
                try
                {
                    await DispatchEventLine(line, writer, fullResponse, ct);
                }
                catch (JsonException ex)
                {
                    _logger.LogWarning(ex, "Skipping malformed SSE line: {Line}", line);
                }
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Stop button or navigation. Persist whatever streamed so the visible
            // answer doesn't silently vanish — matches the "stays as-is" UX.
            var partial = fullResponse.ToString();
            // Reached only when the caller's own token was cancelled; a cancellation from
            // elsewhere, such as HttpClient's timeout, falls through to the general catch. No
            // Error event is written here, and the channel simply completes in finally.
            if (!string.IsNullOrEmpty(partial))
                DisplayMessages.Add(new ChatMessage { Role = "assistant", Content = partial + "\n\n*(cancelled)*" });
        }
        catch (Exception ex)
        {
            // CancellationToken.None ensures that writing the error cannot itself be cancelled.
            // The assistant message is added even when no text arrived; with an empty partial the
            // content is "\n\nError: " followed by the message.
            _logger.LogError(ex, "AgentsChatApiClient stream error");
            await writer.WriteAsync(new ChatStreamEvent { Type = ChatStreamEventType.Error, ErrorMessage = ex.Message }, CancellationToken.None);
            var partial = fullResponse.ToString();
            DisplayMessages.Add(new ChatMessage { Role = "assistant", Content = partial + "\n\nError: " + ex.Message });
        }
        finally
        {
            // The channel is completed last, after any Error event, so readers see that event
            // before the stream ends.
            IsStreaming = false;
            CurrentStatus = "";
            writer.Complete();
        }
    }

    private async Task DispatchEventLine(string line, ChannelWriter<ChatStreamEvent> writer, StringBuilder fullResponse, CancellationToken ct)
    {
        // Strips the six-character "data: " prefix. For example, data: {"type":"text","text":"Hi"}
        // parses to a "text" event, which appends "Hi" to fullResponse and emits a Text event with
        // Content "Hi".
        var json = line["data: ".Length..];
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        // A missing or unrecognised "type" matches no case, so the line is silently ignored.
        var eventType = root.TryGetProperty("type", out var typeProp) ? typeProp.GetString() : null;

        switch (eventType)
        {
            // fullResponse gathers every text chunk of this turn, and the done, cancel and error
            // paths use it to build the assistant message.
            case "text":
                var text = root.TryGetProperty("text", out var textProp) ? textProp.GetString() ?? "" : "";
                fullResponse.Append(text);
                await writer.WriteAsync(new ChatStreamEvent { Type = ChatStreamEventType.Text, Content = text }, ct);
                break;

            // Each tool start emits two events in order, ToolStart and then ToolExecuting, with
            // the same label. The label falls back to "Thinking..." when toolName is absent or
            // null.
            case "tool_start":
                var toolName = root.TryGetProperty("toolName", out var tn) ? tn.GetString() : null;
                var label = toolName ?? "Thinking...";
                CurrentStatus = label;
                await writer.WriteAsync(new ChatStreamEvent { Type = ChatStreamEventType.ToolStart, ToolName = toolName, Label = label }, ct);
                await writer.WriteAsync(new ChatStreamEvent { Type = ChatStreamEventType.ToolExecuting, Label = label }, ct);
                break;

            // A missing "success" counts as failure. For example,
            // {"type":"tool_result","toolName":"x"} sets CurrentStatus to "Error" and emits
            // Success = false.
            case "tool_result":
                var resultToolName = root.TryGetProperty("toolName", out var rtn) ? rtn.GetString() : null;
                var success = root.TryGetProperty("success", out var succ) && succ.GetBoolean();
                CurrentStatus = success ? "Done" : "Error";
                await writer.WriteAsync(new ChatStreamEvent { Type = ChatStreamEventType.ToolResult, ToolName = resultToolName, Success = success }, ct);
                break;

            // A server error event does not stop the loop; reading continues until the server
            // closes the body. A missing "message" gives "Unknown error".
            case "error":
                var errorMsg = root.TryGetProperty("message", out var em) ? em.GetString() : "Unknown error";
                await writer.WriteAsync(new ChatStreamEvent { Type = ChatStreamEventType.Error, ErrorMessage = errorMsg }, ct);
                break;

            case "done":
                // The stored id is replaced only when the event carries a non-null conversationId;
                // otherwise the lazily created id is kept.
                if (root.TryGetProperty("conversationId", out var cid))
                {
                    var newConvId = cid.GetString();
                    if (newConvId is not null) _conversationID = newConvId;
                }
                var finalText = fullResponse.ToString();
                // Empty output adds no assistant message, but the Done event is still emitted.
                if (!string.IsNullOrEmpty(finalText))
                    DisplayMessages.Add(new ChatMessage { Role = "assistant", Content = finalText });
                await writer.WriteAsync(new ChatStreamEvent { Type = ChatStreamEventType.Done }, ct);
                break;
        }
    }

    // ---------- Conversations ----------

    public async Task<string> CreateConversationAsync(CancellationToken ct = default)
    {
        // Posts with no body and expects a JSON object with "id". A missing id or a non-success
        // status throws. The method does not store the id itself; only the stream task keeps it in
        // _conversationID.
        var resp = await _http.PostAsync($"api/agents/{_agentCode}/conversations", null, ct);
        resp.EnsureSuccessStatusCode();
        using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
        return doc.RootElement.GetProperty("id").GetString()!;
    }

    /// <summary>
    /// The response must be a JSON array. Missing fields default to "", "Chat" or
    /// DateTime.MinValue, and timestamps must be ISO 8601 strings or GetDateTime throws.
    /// </summary>
    public async Task<List<ConversationInfo>> ListConversationsAsync(CancellationToken ct = default)
    {
        var resp = await _http.GetAsync($"api/agents/{_agentCode}/conversations", ct);
        resp.EnsureSuccessStatusCode();
        using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
        return doc.RootElement.EnumerateArray().Select(e => new ConversationInfo
        {
            Id = e.TryGetProperty("id", out var id) ? id.GetString() ?? "" : "",
            Title = e.TryGetProperty("title", out var t) ? t.GetString() ?? "Chat" : "Chat",
            CreatedAt = e.TryGetProperty("createdAt", out var ca) ? ca.GetDateTime() : DateTime.MinValue,
            UpdatedAt = e.TryGetProperty("updatedAt", out var ua) ? ua.GetDateTime() : DateTime.MinValue,
        }).ToList();
    }

    /// <summary>
    /// Uses the unscoped api/conversations path with an escaped id and keeps only user and
    /// assistant rows. Local state is left unchanged; pass the result to SetConversation to show
    /// it.
    /// </summary>
    public async Task<List<ChatMessage>> LoadConversationAsync(string conversationID, CancellationToken ct = default)
    {
        var resp = await _http.GetAsync($"api/conversations/{Uri.EscapeDataString(conversationID)}/messages", ct);
        resp.EnsureSuccessStatusCode();
        using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
        return doc.RootElement.EnumerateArray()
            .Where(e => e.TryGetProperty("role", out var r) && r.GetString() is "user" or "assistant")
            .Select(e => new ChatMessage
            {
                Role = e.GetProperty("role").GetString() ?? "",
                Content = e.TryGetProperty("content", out var c) ? c.GetString() ?? "" : "",
            }).ToList();
    }

    public async Task DeleteConversationAsync(string conversationID, CancellationToken ct = default)
    {
        // The agents endpoint returns 204 when the row exists and is deleted, 404
        // when it's already gone. Both leave the conversation in the correct
        // end state — the row is no longer reachable — so swallow 404 to avoid
        // spurious UI errors when the local list drifted from the server.
        var resp = await _http.DeleteAsync($"api/conversations/{Uri.EscapeDataString(conversationID)}", ct);
        // Statuses other than success and 404 are only logged. A failed status never throws here,
        // so local state is cleared in every case.
        if (!resp.IsSuccessStatusCode && resp.StatusCode != System.Net.HttpStatusCode.NotFound)
            _logger.LogWarning("DeleteConversation got HTTP {Status} for {ConvId}; clearing local state anyway",
                (int)resp.StatusCode, conversationID);

        // Only deleting the active conversation resets the transcript, so the next send then
        // creates a new conversation.
        if (conversationID == _conversationID)
        {
            _conversationID = null;
            DisplayMessages.Clear();
        }
    }

    // ---------- Capabilities ----------

    public async Task<List<ModelInfo>> LoadModelsAsync(CancellationToken ct = default)
    {
        // Try the server's /api/models endpoint first — it queries the actual
        // ai_models table populated by the admin sync, so the widget shows
        // exactly what's configured for this deployment (including custom
        // provider rows that may not exist out of the box). Server returns
        // (id, code, displayName, provider, isActive). We render displayName
        // for each. Falls back to the hardcoded Anthropic list if the call
        // fails or returns nothing — keeps standalone demos working even
        // without a populated DB row (e.g. someone embedding the widget at
        // an agents server they haven't synced models for yet).
        var list = new List<ModelInfo>
        {
            new() { Id = "auto", Name = "Auto (agent default)" }
        };
        // "auto" is always the first entry, whether the server list or the fallback is used.
        try
        {
            using var resp = await _http.GetAsync("api/models", ct);
            if (!resp.IsSuccessStatusCode) return FallbackModels(list);

            using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
            foreach (var m in doc.RootElement.EnumerateArray())
            {
                // Entries without "code" are still added, with an empty Id.
                list.Add(new ModelInfo
                {
                    Id = m.TryGetProperty("code", out var code) ? code.GetString() ?? "" : "",
                    Name = m.TryGetProperty("displayName", out var dn) ? dn.GetString() ?? "" : "",
                    Provider = m.TryGetProperty("provider", out var p) ? p.GetString() : null,
                });
            }
            // A count above one means the server returned at least one model. For example, an
            // empty array leaves only "auto", and the fallback then adds its three fixed entries,
            // giving four.
            return list.Count > 1 ? list : FallbackModels(list);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "LoadModelsAsync: /api/models call failed, using hardcoded fallback");
            return FallbackModels(list);
        }
    }

    /// <summary>
    /// Appends to the list passed in and returns that same list, so "auto" stays first.
    /// </summary>
    private static List<ModelInfo> FallbackModels(List<ModelInfo> withAuto)
    {
        withAuto.Add(new ModelInfo { Id = "claude-opus-4-7", Name = "Claude Opus 4.7", Provider = "anthropic" });
        withAuto.Add(new ModelInfo { Id = "claude-sonnet-4-6", Name = "Claude Sonnet 4.6", Provider = "anthropic" });
        withAuto.Add(new ModelInfo { Id = "claude-haiku-4-5", Name = "Claude Haiku 4.5", Provider = "anthropic" });
        return withAuto;
    }

    public Task<string?> GetDefaultModelAsync(CancellationToken ct = default)
    {
        // The /api/models endpoint doesn't expose which one is the default —
        // that's set per-agent on the agents admin (ai_agents.default_model_code).
        // Always pick "auto" so the agent's configured default kicks in. Lets
        // the agent owner change the default without redeploying anything.
        return Task.FromResult<string?>("auto");
    }

    /// <summary>
    /// Every skill comes back with Default false. Any failure, including cancellation, yields an
    /// empty list instead of an exception.
    /// </summary>
    public async Task<List<SkillInfo>> LoadSkillsAsync(CancellationToken ct = default)
    {
        try
        {
            var resp = await _http.GetAsync("api/skills", ct);
            if (!resp.IsSuccessStatusCode) return new List<SkillInfo>();
            using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
            return doc.RootElement.EnumerateArray().Select(e => new SkillInfo
            {
                Id = e.TryGetProperty("code", out var code) ? code.GetString() ?? "" : "",
                Name = e.TryGetProperty("name", out var n) ? n.GetString() ?? "" : "",
                Description = e.TryGetProperty("description", out var d) ? d.GetString() ?? "" : "",
                Default = false,
            }).ToList();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "AgentsChatApiClient.LoadSkillsAsync failed; returning empty list");
            return new List<SkillInfo>();
        }
    }

    public async Task<List<VoiceInfo>> LoadVoicesAsync(string codesCsv, CancellationToken ct = default)
    {
        // A blank code list returns early without a request.
        if (string.IsNullOrWhiteSpace(codesCsv)) return new List<VoiceInfo>();
        try
        {
            // The whole CSV is escaped as one query value, so the commas go out as %2C.
            var resp = await _http.GetAsync($"api/voices?codes={Uri.EscapeDataString(codesCsv)}", ct);
            if (!resp.IsSuccessStatusCode) return new List<VoiceInfo>();
            using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
            // Entries with an empty code are dropped. A non-integer level becomes 0, and a missing
            // or null accentColor becomes "#0ea5e9".
            return doc.RootElement.EnumerateArray().Select(e => new VoiceInfo
            {
                Code = e.TryGetProperty("code", out var c) ? c.GetString() ?? "" : "",
                Name = e.TryGetProperty("name", out var n) ? n.GetString() ?? "" : "",
                Tagline = e.TryGetProperty("tagline", out var t) ? t.GetString() ?? "" : "",
                Kind = e.TryGetProperty("kind", out var k) ? k.GetString() ?? "" : "",
                Family = e.TryGetProperty("family", out var fam) ? fam.GetString() : null,
                Level = e.TryGetProperty("level", out var lvl) && lvl.TryGetInt32(out var lvlInt) ? lvlInt : 0,
                AccentColor = e.TryGetProperty("accentColor", out var col) ? col.GetString() ?? "#0ea5e9" : "#0ea5e9",
            }).Where(v => !string.IsNullOrEmpty(v.Code)).ToList();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "AgentsChatApiClient.LoadVoicesAsync failed; returning empty list");
            return new List<VoiceInfo>();
        }
    }

    // ---------- Local history ----------

    public void ClearHistory()
    {
        // Dropping the id makes the next send create a fresh server conversation.
        DisplayMessages.Clear();
        _conversationID = null;
    }

    /// <summary>
    /// Copies the given messages into DisplayMessages, so later changes to the passed list are not
    /// reflected. Sends then continue the given conversation.
    /// </summary>
    public void SetConversation(string conversationID, List<ChatMessage> messages)
    {
        _conversationID = conversationID;
        DisplayMessages.Clear();
        DisplayMessages.AddRange(messages);
    }

    // ---------- Static-site assistant ----------

    public Task<PublishResult> PublishSiteAsync(string hostApp, string? conversationID = null, CancellationToken ct = default)
        => PostSiteAssistantAsync("publish", hostApp, conversationID, "Published.", ct);

    public async Task<SiteStatus> GetSiteStatusAsync(string conversationID, string? hostApp = null, CancellationToken ct = default)
    {
        // An empty id returns the empty status without a request, and every failure below returns
        // the same value.
        if (string.IsNullOrEmpty(conversationID))
            return new SiteStatus(false, 0, "");
        try
        {
            var url = $"api/site-assistant/status?convId={Uri.EscapeDataString(conversationID)}";
            // hostApp is added to the query only when it is non-empty.
            if (!string.IsNullOrEmpty(hostApp)) url += $"&hostApp={Uri.EscapeDataString(hostApp)}";
            var resp = await _http.GetAsync(url, ct);
            if (!resp.IsSuccessStatusCode) return new SiteStatus(false, 0, "");
            using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
            var hasPending = doc.RootElement.TryGetProperty("hasPending", out var hp) && hp.GetBoolean();
            var count = doc.RootElement.TryGetProperty("count", out var c) ? c.GetInt32() : 0;
            var action = doc.RootElement.TryGetProperty("action", out var ac) ? ac.GetString() ?? "" : "";
            return new SiteStatus(hasPending, count, action);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "GetSiteStatusAsync failed; returning empty status");
            return new SiteStatus(false, 0, "");
        }
    }

    public Task<PublishResult> DismissChangesAsync(string hostApp, string conversationID, CancellationToken ct = default)
        => PostSiteAssistantAsync("dismiss", hostApp, conversationID, "Dismissed.", ct);

    /// <summary>
    /// Any failure, including a bad status, a parse error or cancellation, reports "idle", and so
    /// does a response without "status".
    /// </summary>
    public async Task<string> GetReloadStatusAsync(string hostApp, long since, CancellationToken ct = default)
    {
        try
        {
            var resp = await _http.GetAsync(
                $"api/site-assistant/reload-status?hostApp={Uri.EscapeDataString(hostApp)}&since={since}", ct);
            if (!resp.IsSuccessStatusCode) return "idle";
            using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
            return doc.RootElement.TryGetProperty("status", out var s) ? s.GetString() ?? "idle" : "idle";
        }
        catch
        {
            return "idle";
        }
    }

    public Task<PublishResult> CancelChangesAsync(string hostApp, string conversationID, CancellationToken ct = default)
        => PostSiteAssistantAsync("cancel-changes", hostApp, conversationID, "Changes cancelled.", ct);

    public Task<PublishResult> CommitChangesAsync(string hostApp, string conversationID, CancellationToken ct = default)
        => PostSiteAssistantAsync("commit-changes", hostApp, conversationID, "Changes committed.", ct);

    /// <summary>
    /// Shared by publish, dismiss, cancel-changes and commit-changes, where action becomes the last
    /// path segment. A non-success status gives (false, "HTTP 500") for a 500. A success without
    /// "message" uses defaultMessage, such as "Published." for publish. A success body that is not
    /// JSON is caught and reported as a failure carrying the exception message.
    /// </summary>
    private async Task<PublishResult> PostSiteAssistantAsync(string action, string hostApp, string? conversationID, string defaultMessage, CancellationToken ct)
    {
        try
        {
            var body = JsonSerializer.Serialize(new { hostApp, conversationId = conversationID });
            var resp = await _http.PostAsync($"api/site-assistant/{action}",
                new StringContent(body, Encoding.UTF8, "application/json"), ct);
            if (!resp.IsSuccessStatusCode) return new PublishResult(false, $"HTTP {(int)resp.StatusCode}");
            using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
            var msg = doc.RootElement.TryGetProperty("message", out var m) ? m.GetString() ?? defaultMessage : defaultMessage;
            return new PublishResult(true, msg);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Site-assistant {Action} failed", action);
            return new PublishResult(false, ex.Message);
        }
    }

    public void Dispose() { /* HttpClient owned by caller — don't dispose here */ }
}
