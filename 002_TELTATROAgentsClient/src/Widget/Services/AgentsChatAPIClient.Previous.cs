using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using TELTATRO.Agents.Client.Widget.Models;
using TELTATRO.Agents.Core;
using TELTATRO.Common.Logging;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Implementation of IChatAPIClient that communicates with the TELTATRO.Agents API server.
/// Conversations are managed server-side by the agent system.
/// The widget sends messages, receives SSE streams, and handles conversation
/// management (list, load, delete) via dedicated API endpoints.
/// </summary>
public class AgentsChatAPIClient : IChatAPIClient, IDisposable
{
    private readonly HttpClient _http;
    private readonly IErrorLogger _errorLogger;
    private readonly string _agentCode;
    private string? _conversationID;

	/// <summary>True while waiting for the full response to arrive.</summary>
	public bool IsStreaming { get; private set; } = false;

    /// <summary>True when an agent code is configured (from widget attribute or config).</summary>
    public bool IsConfigured => !string.IsNullOrEmpty(_agentCode);

	/// <summary>Returns the current server-assigned conversation ID, or null if none.</summary>
	public string? CurrentConversationID => _conversationID;

    /// <summary>Message history for the current conversation (display only, server is authoritative).</summary>
    public List<ChatMessage> DisplayMessages { get; } = new();

    /// <summary>Current status message of the in-flight run, shown in the
    /// thinking indicator. Empty when there's no in-flight run.</summary>
    public string CurrentStatus { get; private set; } = "";

    public AgentsChatAPIClient(IErrorLogger errorLogger, HttpClient http, string agentCode)
    {
        _errorLogger = errorLogger;
        _agentCode = agentCode;
        _http = http;
    }

    /// <summary>
    /// Sends a chat message and returns a channel of streaming events.
    /// The conversation is created server-side automatically.
    /// </summary>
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
    {
        var eventChannel = Channel.CreateUnbounded<ChatStreamEvent>();

        if (!IsConfigured)
        {
            eventChannel.Writer.TryWrite(new ChatStreamEvent
            {
                Type = ChatStreamEventType.Error,
                ErrorMessage = "Agent code not configured."
            });
            eventChannel.Writer.Complete();
            return eventChannel.Reader;
        }

        DisplayMessages.Add(new ChatMessage { Role = "user", Content = userMessage });
        IsStreaming = true;
        CurrentStatus = "Working on it...";

        // The background task is not awaited; errors surface only as Error events on the channel,
        // and the finally block in StreamFromAgents always completes the writer so readers never
        // hang. Task.Run gets no token, so the delegate starts even when the token is already
        // cancelled.
        _ = Task.Run(
            () => StreamFromAgents(
                eventChannel.Writer, userMessage, model, provider, hostApp,
                currentRoute, routeLabel, extraSystemContext, voiceCode,
                cancellationToken));
        return eventChannel.Reader;
    }

    private async Task StreamFromAgents(
        ChannelWriter<ChatStreamEvent> writer,
        string userMessage,
        string? model,
        string? provider,
        string? hostApp,
        string? currentRoute,
        string? routeLabel,
        string? extraSystemContext,
        string? voiceCode,
        CancellationToken ct)
    {
        var fullResponse = new StringBuilder();

        // The conversation is created lazily on the first message, so ClearHistory and
        // DeleteConversation only null the ID. A later "done" event may replace it with the
        // server's ID.
        try
        {
            // Create conversation if needed
            _conversationID ??= await CreateConversation(ct);

            // "auto" and "" both mean "no override — let the agent's defaults
            // decide"; every other value is forwarded verbatim to the server.
            var serverModel = model is "" or "auto" ? null : model;
            var serverProvider = string.IsNullOrEmpty(provider) ? null : provider;

            var body = JsonSerializer.Serialize(new
            {
                message = userMessage,
                convID = _conversationID,
                model = serverModel,
                provider = serverProvider,
                hostApp = hostApp,
                route = currentRoute,
                routeLabel,
                extraSystemContext,
                voice = voiceCode
            });

            using var req = new HttpRequestMessage(HttpMethod.Post,
                $"api/agents/{_agentCode}/chat/stream");
            req.Content = new StringContent(body, Encoding.UTF8, "application/json");

            using var resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
            resp.EnsureSuccessStatusCode();

            using var stream = await resp.Content.ReadAsStreamAsync(ct);
            using var reader = new StreamReader(stream);

            // Read SSE events directly from our own API stream
            while (true)
            {
                // ReadLineAsync honours the token as well, but this check ends the loop between
                // buffered lines, which can arrive without any awaiting.
                ct.ThrowIfCancellationRequested();
                var line = await reader.ReadLineAsync(ct);
                if (line is null) break;
                if (line.Length == 0) continue; // SSE event separator

                // Only "data: " lines carry payloads. SSE "event:", "id:" and comment lines are
                // ignored, and so is a "data:" line with no space after the colon.
                if (!line.StartsWith("data: ")) continue;

                // Skip a malformed line rather than tearing down the whole run —
                // losing one token beats discarding the assistant's answer.
                try
                {
                    await DispatchEventLine(line, writer, fullResponse, ct);
                }
                catch (JsonException ex)
                {
                    _errorLogger.AddWarningToErrorLog(
                        $"Skipping malformed SSE line: {line}", ex, LogMetaData.None);
                }
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Preserve partial response
            var partial = fullResponse.ToString();
            if (!string.IsNullOrEmpty(partial))
            {
                DisplayMessages.Add(new ChatMessage { Role = "assistant", Content = partial + "\n\n*(cancelled)*" });
            }
        }
        catch (Exception ex)
        {
            _errorLogger.AddToErrorLog(ex, "AgentsChatAPIClient stream error");
            // CancellationToken.None is used so the error still reaches the reader even when the
            // run's token has been cancelled. The channel is unbounded, so this write does not
            // block.
            await writer.WriteAsync(new ChatStreamEvent
            {
                Type = ChatStreamEventType.Error,
                ErrorMessage = ex.Message
            }, CancellationToken.None);

            // Save partial response before clearing
            var partial = fullResponse.ToString();
            // Unlike the cancel path, this adds an assistant message even when no text arrived, so
            // the error is always visible in the history.
            DisplayMessages.Add(new ChatMessage { Role = "assistant", Content = partial + "\n\nError: " + ex.Message });
        }
        finally
        {
            // These run on every exit path. IsStreaming and CurrentStatus are reset before
            // Complete, so a reader that wakes on completion already sees the idle state.
            IsStreaming = false;
            CurrentStatus = "";
            writer.Complete();
        }
    }

    /// <summary>
    /// Dispatches a single "data: {json}" SSE line from the agent stream and
    /// appends any text to fullResponse. Throws JsonException on malformed JSON
    /// — the caller decides how to recover.
    /// </summary>
    private async Task DispatchEventLine(
        string line,
        ChannelWriter<ChatStreamEvent> writer,
        StringBuilder fullResponse,
        CancellationToken ct)
    {
        // The prefix was checked by the caller. Parse throws JsonException on a bad payload, which
        // the caller logs and skips.
        var json = line["data: ".Length..];
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        var eventType = root.TryGetProperty("type", out var t) ? t.GetString() : null;

        // An unknown or missing "type" falls through with no event, so new server event kinds are
        // ignored rather than treated as errors.
        switch (eventType)
        {
            case "text":
            {
                var text = root.TryGetProperty("text", out var tt) ? tt.GetString() ?? "" : "";
                fullResponse.Append(text);
                await writer.WriteAsync(new ChatStreamEvent
                {
                    Type = ChatStreamEventType.Text,
                    Content = text
                }, ct);
                break;
            }
            case "tool_start":
            {
                var toolName = root.TryGetProperty("toolName", out var tn) ? tn.GetString() : null;
                // With no toolName, the label falls back to "Thinking..." for both the status line
                // and the events.
                var label = toolName ?? "Thinking...";
                CurrentStatus = label;
                await writer.WriteAsync(new ChatStreamEvent
                {
                    Type = ChatStreamEventType.ToolStart,
                    ToolName = toolName,
                    Label = label
                }, ct);
                // Two events are sent for one server event, ToolStart and then ToolExecuting, in
                // that order, with the same label.
                await writer.WriteAsync(new ChatStreamEvent
                {
                    Type = ChatStreamEventType.ToolExecuting,
                    Label = label
                }, ct);
                break;
            }
            case "tool_result":
            {
                var toolName = root.TryGetProperty("toolName", out var tn) ? tn.GetString() : null;
                // A missing "success" counts as failure. A non-boolean value makes GetBoolean
                // throw, which drops the line as malformed.
                var success = root.TryGetProperty("success", out var s) && s.GetBoolean();
                CurrentStatus = success ? "Done" : "Error";
                await writer.WriteAsync(new ChatStreamEvent
                {
                    Type = ChatStreamEventType.ToolResult,
                    ToolName = toolName,
                    Success = success
                }, ct);
                break;
            }
            case "error":
            {
                var errMsg = root.TryGetProperty("message", out var e) ? e.GetString() : "Unknown error";
                await writer.WriteAsync(new ChatStreamEvent
                {
                    Type = ChatStreamEventType.Error,
                    ErrorMessage = errMsg
                }, ct);
                break;
            }
            case "done":
            {
                // A server-supplied ID replaces the one from CreateConversation. A null or missing
                // ID keeps the current one.
                if (root.TryGetProperty("conversationId", out var cid))
                {
                    var serverConvId = cid.GetString();
                    if (serverConvId is not null)
                        _conversationID = serverConvId;
                }

                var response = fullResponse.ToString();
                // The assistant message is added only here or in the failure paths. If the stream
                // ends without a "done" event, the text was still streamed to the reader but is
                // not added to DisplayMessages.
                if (!string.IsNullOrEmpty(response))
                {
                    DisplayMessages.Add(new ChatMessage { Role = "assistant", Content = response });
                }

                await writer.WriteAsync(new ChatStreamEvent
                {
                    Type = ChatStreamEventType.Done
                }, ct);
                break;
            }
        }
    }

    // --- Conversation management ---

    /// <summary>Creates a new conversation on the server and returns its ID.</summary>
    public async Task<string> CreateConversation(CancellationToken ct = default)
    {
        var resp = await _http.PostAsync($"api/agents/{_agentCode}/conversations", null, ct);
        resp.EnsureSuccessStatusCode();
        var json = await resp.Content.ReadAsStringAsync(ct);
        using var doc = JsonDocument.Parse(json);
        // The "id" property is required: a missing one throws KeyNotFoundException, and the
        // null-forgiving operator assumes the value is not JSON null.
        return doc.RootElement.GetProperty("id").GetString()!;
    }

    /// <summary>Lists conversations for the current user and this agent.</summary>
    public async Task<List<ConversationInfo>> ListConversations(CancellationToken ct = default)
    {
        var resp = await _http.GetAsync($"api/agents/{_agentCode}/conversations", ct);
        resp.EnsureSuccessStatusCode();
        var json = await resp.Content.ReadAsStringAsync(ct);
        using var doc = JsonDocument.Parse(json);

        return doc.RootElement.EnumerateArray().Select(e => new ConversationInfo
        {
            ID = e.TryGetProperty("id", out var id) ? id.GetString() ?? "" : "",
            Title = e.TryGetProperty("title", out var tt) ? tt.GetString() ?? "Chat" : "Chat",
            CreatedAt = e.TryGetProperty("createdAt", out var ca) ? ca.GetDateTime() : DateTime.MinValue,
            UpdatedAt = e.TryGetProperty("updatedAt", out var ua) ? ua.GetDateTime() : DateTime.MinValue,
        }).ToList();
    }

    /// <summary>Loads message history for a conversation.</summary>
    public async Task<List<ChatMessage>> LoadConversation(string conversationID, CancellationToken ct = default)
    {
        var resp = await _http.GetAsync($"api/conversations/{Uri.EscapeDataString(conversationID)}/messages", ct);
        resp.EnsureSuccessStatusCode();
        var json = await resp.Content.ReadAsStringAsync(ct);
        using var doc = JsonDocument.Parse(json);

        // Only user, assistant and notice roles are kept, so tool and system entries in the server
        // history never reach the display.
        return doc.RootElement.EnumerateArray()
            .Where(e => e.TryGetProperty("role", out var role) &&
                        role.GetString() is "user" or "assistant" or "notice")
            .Select(e => new ChatMessage
            {
                // "notice" maps through untouched.
                Role = e.GetProperty("role").GetString() ?? "",
                Content = e.TryGetProperty("content", out var content) ? content.GetString() ?? "" : "",
            })
            .ToList();
    }

    /// <summary>Deletes a conversation on the server and clears local display.</summary>
    public async Task DeleteConversation(string conversationID, CancellationToken ct = default)
    {
        var resp = await _http.DeleteAsync($"api/conversations/{Uri.EscapeDataString(conversationID)}", ct);
        // 404 just means the row's already gone, which is what the caller wants
        // anyway. Other failures get logged.
        if (!resp.IsSuccessStatusCode && resp.StatusCode != System.Net.HttpStatusCode.NotFound)
        {
            _errorLogger.AddWarningToErrorLog(
                $"DeleteConversation got HTTP {(int)resp.StatusCode} for {conversationID}; clearing local state anyway");
        }

        // Local state is cleared only when the deleted conversation is the active one, and even
        // when the server delete failed.
        if (conversationID == _conversationID)
        {
            _conversationID = null;
            DisplayMessages.Clear();
        }
    }

    /// <summary>Gets available models from /api/models.</summary>
    public async Task<List<ModelInfo>> LoadModels(CancellationToken ct = default)
    {
        // "auto" is always first, so a server response counts as usable only when the list holds
        // more than one entry.
        var models = new List<ModelInfo>
        {
            new() { ID = "auto", Name = "Auto (agent default)", Provider = null }
        };

        try
        {
            using var resp = await _http.GetAsync("api/models", ct);
            if (!resp.IsSuccessStatusCode)
            {
                return FallbackModels(models);
            }

            var json = await resp.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(json);

            // Returns flat array: [{code, displayName, provider}]
            foreach (var e in doc.RootElement.EnumerateArray())
            {
                models.Add(new ModelInfo
                {
                    ID = e.TryGetProperty("code", out var code) ? code.GetString() ?? "" : "",
                    Name = e.TryGetProperty("displayName", out var dn) ? dn.GetString() ?? "" : "",
                    Provider = e.TryGetProperty("provider", out var p) ? p.GetString() : null,
                });
            }

            // An empty server array falls back to the built-in lineup, so the picker always offers
            // real models. For example, "[]" yields auto plus every PickerLineup entry.
            return models.Count > 1 ? models : FallbackModels(models);
        }
        catch (Exception ex)
        {
            _errorLogger.AddWarningToErrorLog("LoadModels: /api/models call failed, using hardcoded fallback", ex);
            return FallbackModels(models);
        }
    }

    /// <summary>
    /// Last-resort fallback (when /api/models is unreachable) — delegates to the
    /// canonical <see cref="ClaudeModels.PickerLineup"/>.
    /// </summary>
    private static List<ModelInfo> FallbackModels(List<ModelInfo> withAuto)
    {
        // This appends to the list it is given and returns that same list, so "auto" stays first.
        withAuto.AddRange(ClaudeModels.PickerLineup
            .Select(m => new ModelInfo { ID = m.ShortCode, Name = m.DisplayName, Provider = "anthropic" }));
        return withAuto;
    }

    /// <summary>
    /// Returns "auto" so the server resolves the agent's default model at
    /// generation time.
    /// </summary>
    public async Task<string> GetDefaultModel(CancellationToken ct = default)
    {
        return await Task.FromResult("auto");
    }

    /// <inheritdoc />
    /// <remarks>
    /// Loads skills from GET /api/skills.
    /// </remarks>
    public async Task<List<SkillInfo>> LoadSkills(CancellationToken ct = default)
    {
        try
        {
            var resp = await _http.GetAsync("api/skills", ct);
            if (!resp.IsSuccessStatusCode)
                return new List<SkillInfo>();

            var json = await resp.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(json);

            return doc.RootElement.EnumerateArray().Select(e => new SkillInfo
            {
                ID = e.TryGetProperty("code", out var code) ? code.GetString() ?? "" : "",
                Name = e.TryGetProperty("name", out var n) ? n.GetString() ?? "" : "",
                Description = e.TryGetProperty("description", out var d) ? d.GetString() ?? "" : "",
                Default = false
            }).ToList();
        }
        catch (Exception ex)
        {
            // Soft-fail with a warning log.
            _errorLogger.AddWarningToErrorLog("AgentsChatAPIClient.LoadSkills failed; returning empty list", ex);
            return new List<SkillInfo>();
        }
    }

    /// <summary>
    /// Fetches metadata for the given voice codes in one batch via
    /// GET /api/voices?codes=csv. Entries without a code are dropped.
    ///
    /// Soft-fail on any HTTP / parse issue → returns an empty list with a
    /// warning log.
    /// </summary>
    public async Task<List<VoiceInfo>> LoadVoices(string codesCsv, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(codesCsv))
            return new List<VoiceInfo>();

        try
        {
            var resp = await _http.GetAsync($"api/voices?codes={Uri.EscapeDataString(codesCsv)}", ct);
            if (!resp.IsSuccessStatusCode)
                return new List<VoiceInfo>();

            var json = await resp.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(json);

            return doc.RootElement.EnumerateArray().Select(e => new VoiceInfo
            {
                FriendlyID = e.TryGetProperty("code", out var code) ? code.GetString() ?? "" : "",
                Name = e.TryGetProperty("name", out var n) ? n.GetString() ?? "" : "",
                Tagline = e.TryGetProperty("tagline", out var tl) ? tl.GetString() ?? "" : "",
                Kind = e.TryGetProperty("kind", out var k) ? k.GetString() ?? "" : "",
                Family = e.TryGetProperty("family", out var fam) ? fam.GetString() : null,
                Level = e.TryGetProperty("level", out var lvl) && lvl.TryGetInt32(out var lvlInt) ? lvlInt : 0,
                AccentColor = e.TryGetProperty("accentColor", out var ac) ? ac.GetString() ?? "#0ea5e9" : "#0ea5e9"
            }).Where(v => !string.IsNullOrEmpty(v.FriendlyID)).ToList();
        }
        catch (Exception ex)
        {
            _errorLogger.AddWarningToErrorLog("AgentsChatAPIClient.LoadVoices failed; returning empty list", ex);
            return new List<VoiceInfo>();
        }
    }

    /// <summary>Clears local display state and starts a fresh conversation on the next message.</summary>
    public void ClearHistory()
    {
        DisplayMessages.Clear();
        _conversationID = null;
    }

    /// <summary>
    /// Replaces the conversation ID and history together, so the next SendMessage continues this
    /// conversation instead of creating one.
    /// </summary>
    public void SetConversation(string conversationID, List<ChatMessage> messages)
    {
        _conversationID = conversationID;
        DisplayMessages.Clear();
        DisplayMessages.AddRange(messages);
    }

    // --- Site assistant ---

    /// <inheritdoc />
    public Task<PublishResult> PublishSite(string hostApp, string? conversationID = null, CancellationToken ct = default) =>
        PostSiteAssistant("publish", hostApp, conversationID, "Published.", ct);

    /// <inheritdoc />
    public async Task<SiteStatus> GetSiteStatus(string conversationID, string? hostApp = null, CancellationToken ct = default)
    {
        // With no conversation ID there is nothing to query, so a "nothing pending" status is
        // returned without a request.
        if (string.IsNullOrEmpty(conversationID)) return new SiteStatus(false, 0, "");
        try
        {
            // include hostApp so the strip reflects THIS site's pending work.
            var url = $"api/site-assistant/status?convID={Uri.EscapeDataString(conversationID)}";
            if (!string.IsNullOrEmpty(hostApp)) url += "&hostApp=" + Uri.EscapeDataString(hostApp);
            var resp = await _http.GetAsync(url, ct);
            if (!resp.IsSuccessStatusCode) return new SiteStatus(false, 0, "");
            var json = await resp.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(json);
            var hasPending = doc.RootElement.TryGetProperty("hasPending", out var hp) && hp.GetBoolean();
            // A non-integer count throws inside the try and yields the empty status.
            var count = doc.RootElement.TryGetProperty("count", out var c) ? c.GetInt32() : 0;
            var action = doc.RootElement.TryGetProperty("action", out var a) ? a.GetString() ?? "" : "";
            return new SiteStatus(hasPending, count, action);
        }
        catch (Exception ex)
        {
            _errorLogger.AddWarningToErrorLog("GetSiteStatus failed; returning empty status", ex);
            return new SiteStatus(false, 0, "");
        }
    }

    /// <inheritdoc />
    public Task<PublishResult> DismissChanges(string hostApp, string conversationID, CancellationToken ct = default) =>
        PostSiteAssistant("dismiss", hostApp, conversationID, "Dismissed.", ct);

    /// <inheritdoc />
    public async Task<string> GetReloadStatus(string hostApp, long since, CancellationToken ct = default)
    {
        try
        {
            // since is a long and is formatted without escaping. Any failure, including a
            // non-success HTTP status, reads as "idle", so callers polling this never see an
            // exception.
            var resp = await _http.GetAsync(
                $"api/site-assistant/reload-status?hostApp={Uri.EscapeDataString(hostApp)}&since={since}", ct);
            if (!resp.IsSuccessStatusCode) return "idle";
            var json = await resp.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(json);
            return doc.RootElement.TryGetProperty("status", out var s) ? s.GetString() ?? "idle" : "idle";
        }
        catch { return "idle"; }
    }

    /// <inheritdoc />
    public Task<PublishResult> CancelChanges(string hostApp, string conversationID, CancellationToken ct = default) =>
        PostSiteAssistant("cancel-changes", hostApp, conversationID, "Changes cancelled.", ct);

    /// <inheritdoc />
    public Task<PublishResult> CommitChanges(string hostApp, string conversationID, CancellationToken ct = default) =>
        PostSiteAssistant("commit-changes", hostApp, conversationID, "Changes committed.", ct);

    /// <summary>Shared POST helper for the site-assistant endpoints.</summary>
    private async Task<PublishResult> PostSiteAssistant(
        string action, string hostApp, string? conversationID,
        string defaultMessage, CancellationToken ct)
    {
        try
        {
            // conversationID may be null, and it is then serialized as JSON null. The property
            // names come from the variable names, hostApp and conversationID.
            var body = System.Text.Json.JsonSerializer.Serialize(new { hostApp, conversationID });
            var resp = await _http.PostAsync($"api/site-assistant/{action}", new StringContent(body, Encoding.UTF8, "application/json"), ct);
            // A failure reports only the status code. The server's error body is not read.
            if (!resp.IsSuccessStatusCode)
                return new PublishResult(false, $"HTTP {(int)resp.StatusCode}");
            var json = await resp.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(json);
            // A success response with no "message", or a null one, reports the action's default
            // text, such as "Published.".
            var msg = doc.RootElement.TryGetProperty("message", out var m)
                ? m.GetString() ?? defaultMessage
                : defaultMessage;
            return new PublishResult(true, msg);
        }
        catch (Exception ex)
        {
            _errorLogger.AddToErrorLog(ex, $"Site-assistant {action} failed");
            return new PublishResult(false, ex.Message);
        }
    }

    /// <summary>
    /// The injected HttpClient is owned by the host and is not disposed here.
    /// </summary>
    public void Dispose()
    {
        // The injected HttpClient is owned by the host and is not disposed here.
    }
}
