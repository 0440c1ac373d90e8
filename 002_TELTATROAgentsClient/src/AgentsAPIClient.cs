/*
 * Typed HTTP client for an agents service. Each call builds a request carrying the API key and
 * caller headers, sends it through the injected HttpClient, and reads JSON using web defaults
 * (camelCase names, case-insensitive matching). Most calls go through SendAsync, which turns 204
 * and 404 into null and throws on other failures; list methods then replace null with an empty
 * list. Streaming chat skips SendAsync and reads server-sent "data:" lines one at a time, yielding
 * each parsed chunk. Optional query parameters pass through BuildQueryString, which drops null
 * values.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Options;
using TELTATRO.Agents.Core;

namespace TELTATRO.Agents.Client;

public class AgentsAPIClient : IAgentsAPIClient, IUserPersonasClient
{
    private readonly HttpClient _http;
    private readonly AgentsAPIClientOptions _options;

    public AgentsAPIClient(HttpClient http, IOptions<AgentsAPIClientOptions> options)
    {
        _options = options.Value;
        _http = http;
        // A base address already set on the HttpClient is kept. The trailing slash matters for
        // relative paths: with a base ending in "/svc", "api/agents" would replace "svc", while
        // with "/svc/" it is appended after it.
        if (_http.BaseAddress is null)
            _http.BaseAddress = new Uri(_options.BaseUrl.TrimEnd('/') + "/");
    }

    private HttpRequestMessage Build(HttpMethod m, string path)
    {
        var req = new HttpRequestMessage(m, path);
        // The key header is sent only when a key is configured, but the caller header is added to
        // every request.
        if (!string.IsNullOrWhiteSpace(_options.ApiKey))
            req.Headers.Add("X-API-Key", _options.ApiKey);
        req.Headers.Add("X-API-Caller", _options.Caller);
        return req;
    }

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private async Task<T?> SendAsync<T>(HttpMethod m, string path, CancellationToken ct, object? body = null)
    {
        using var req = Build(m, path);
        if (body is not null)
            req.Content = JsonContent.Create(body, options: Json);
        using var resp = await _http.SendAsync(req, ct);
        // Treating 404 like an empty reply is why GetAgent returns null for an unknown code and
        // the list methods return empty lists. Any other non-success status throws
        // HttpRequestException on the next line.
        if (resp.StatusCode == System.Net.HttpStatusCode.NoContent ||
            resp.StatusCode == System.Net.HttpStatusCode.NotFound)
            return default;
        resp.EnsureSuccessStatusCode();
        return await resp.Content.ReadFromJsonAsync<T>(Json, ct);
    }

    /// <summary>
    /// The flag is written as the literal "true" or "false", because bool.ToString would give
    /// "True" or "False".
    /// </summary>
    public async Task<List<Agent>> GetAgents(bool includeInactive = false, CancellationToken ct = default)
        => await SendAsync<List<Agent>>(HttpMethod.Get, $"api/agents?includeInactive={(includeInactive ? "true" : "false")}", ct)
            ?? new List<Agent>();

    public Task<Agent?> GetAgent(string code, CancellationToken ct = default)
        => SendAsync<Agent>(HttpMethod.Get, $"api/agents/{Uri.EscapeDataString(code)}", ct);

    public async Task<ChatTurnResponse> Chat(
        string agentCode, string message,
        Guid? conversationID = null, string? referenceID = null, string? scopeKind = null,
        string? source = null, string? userIdentity = null,
        string? overrideModel = null, string? overrideProvider = null,
        string? extraSystemContext = null, Guid? selectedBusinessID = null,
        IReadOnlyList<ChatAttachment>? attachments = null, CancellationToken ct = default)
    {
        var body = new
        {
            message,
            conversationID,
            referenceID,
            scopeKind,
            source,
            userIdentity,
            overrideModel,
            overrideProvider,
            extraSystemContext,
            selectedBusinessID,
            attachments
        };
        var resp = await SendAsync<ChatTurnResponse>(HttpMethod.Post, $"api/agents/{Uri.EscapeDataString(agentCode)}/chat", ct, body);
        // Chat needs a body, so a 204 or 404 here, for example an unknown agent code, becomes an
        // exception instead of a null result.
        return resp ?? throw new InvalidOperationException("Agents API returned no body");
    }

    public async IAsyncEnumerable<ChatStreamChunk> StreamChat(
        string agentCode, string message,
        Guid? conversationID = null, string? referenceID = null, string? scopeKind = null,
        string? source = null, string? userIdentity = null,
        string? overrideModel = null, string? overrideProvider = null,
        string? extraSystemContext = null, Guid? selectedBusinessID = null,
        IReadOnlyList<ChatAttachment>? attachments = null, [EnumeratorCancellation] CancellationToken ct = default)
    {
        var body = new
        {
            message,
            conversationID,
            referenceID,
            scopeKind,
            source,
            userIdentity,
            overrideModel,
            overrideProvider,
            extraSystemContext,
            selectedBusinessID,
            attachments
        };
        using var req = Build(HttpMethod.Post, $"api/agents/{Uri.EscapeDataString(agentCode)}/chat/stream");
        req.Content = new StringContent(JsonSerializer.Serialize(body, Json), System.Text.Encoding.UTF8, "application/json");
        // ResponseHeadersRead returns as soon as the headers arrive, so chunks can be read while
        // the server is still writing. Without it, the whole reply would be buffered before the
        // first chunk was yielded.
        using var resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
        resp.EnsureSuccessStatusCode();
        using var stream = await resp.Content.ReadAsStreamAsync(ct);
        using var reader = new StreamReader(stream);

        while (true)
        {
            // The loop ends only when the server closes the stream and ReadLineAsync returns null.
            // Because of EnumeratorCancellation, a token passed through WithCancellation arrives
            // here as ct.
            var line = await reader.ReadLineAsync(ct);
            if (line is null) break;
            // Blank separator lines and any non-data lines, such as event or comment lines, are
            // skipped.
            if (line.Length == 0 || !line.StartsWith("data:", StringComparison.Ordinal)) continue;
            // For example, "data: {...}" becomes "{...}".
            var json = line["data:".Length..].TrimStart();
            if (json.Length == 0) continue;
            ChatStreamChunk? chunk = null;
            // A malformed chunk is dropped and reading goes on, so one bad line does not end the
            // stream. A payload of "null" deserializes to null and is skipped below.
            try { chunk = JsonSerializer.Deserialize<ChatStreamChunk>(json, Json); }
            catch (JsonException) { continue; }
            if (chunk is null) continue;
            yield return chunk;
        }
    }

    public async Task<List<AgentUserPersona>> ListUserPersonas(string userIdentity, CancellationToken ct = default)
        => await SendAsync<List<AgentUserPersona>>(HttpMethod.Get, $"api/user-personas?userIdentity={Uri.EscapeDataString(userIdentity)}", ct)
            ?? new List<AgentUserPersona>();

    /// <summary>
    /// This returns null when the server answers with 204 or 404.
    /// </summary>
    public Task<AgentUserPersona?> UpsertUserPersona(AgentUserPersona persona, CancellationToken ct = default)
        => SendAsync<AgentUserPersona>(HttpMethod.Put, "api/user-personas", ct, persona);

    public async Task<List<Conversation>> ListConversations(string agentCode, int limit = 50, CancellationToken ct = default)
        => await SendAsync<List<Conversation>>(
                HttpMethod.Get,
                $"api/agents/{Uri.EscapeDataString(agentCode)}/conversations?limit={limit}",
                ct)
            ?? new List<Conversation>();

    public async Task<List<Conversation>> ListConversations(
        string agentCode, string? scopeKind, string? referenceID,
        int limit = 50, CancellationToken ct = default)
    {
        // Limit is always sent, while a null scopeKind or referenceID is left out of the query.
        // The server-side name is "referenceId".
        var query = BuildQueryString(
            ("limit", limit.ToString()),
            ("scopeKind", scopeKind),
            ("referenceId", referenceID));
        return await SendAsync<List<Conversation>>(
                HttpMethod.Get,
                $"api/agents/{Uri.EscapeDataString(agentCode)}/conversations{query}",
                ct)
            ?? new List<Conversation>();
    }

    public async Task<Guid?> GetResumableConversation(
        string agentCode, string? scopeKind, string? referenceID,
        int? idleMinutesOverride = null, CancellationToken ct = default)
    {
        var query = BuildQueryString(
            ("scopeKind", scopeKind),
            ("referenceId", referenceID),
            ("idleMinutesOverride", idleMinutesOverride?.ToString()));
        var resp = await SendAsync<ResumableResponse>(
            HttpMethod.Get,
            $"api/agents/{Uri.EscapeDataString(agentCode)}/conversations/resumable{query}",
            ct);
        // Null means no resumable conversation, either because the reply was 204 or 404 or because
        // no body came back.
        return resp?.ConversationId;
    }

    /// <summary>
    /// For example, ("limit","50"), ("scopeKind",null), ("referenceId","a b") gives
    /// "?limit=50&amp;referenceId=a%20b". If every value is null, the result is "" with no "?".
    /// </summary>
    public static string BuildQueryString(params (string name, string? value)[] pairs)
    {
        var parts = pairs
            .Where(p => p.value is not null)
            .Select(p => $"{p.name}={Uri.EscapeDataString(p.value!)}");
        var joined = string.Join("&", parts);
        return joined.Length == 0 ? "" : "?" + joined;
    }

    /// <summary>
    /// Only the conversation ID is read from the reply. Web defaults match the JSON name
    /// "conversationId" to it.
    /// </summary>
    private sealed class ResumableResponse
    {
        public Guid ConversationId { get; set; }
    }

    /// <summary>
    /// The Guid is formatted in its default hyphenated form.
    /// </summary>
    public Task<ConversationDetail?> GetConversation(Guid id, CancellationToken ct = default)
        => SendAsync<ConversationDetail>(HttpMethod.Get, $"api/conversations/{id}", ct);
}
