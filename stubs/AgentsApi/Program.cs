// Stand-in for the Agents API server, which can't be had here. It serves every call the typed
// client, the chat widget and the block catalog make (see ../shared/agents-api.md), holds
// everything in memory and seeds its catalogue from seed.json.
using System.Text.Json;
using System.Text.RegularExpressions;
using AgentsApi;
using TELTATRO.Agents.Core;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
	builder.WebHost.UseUrls("http://127.0.0.1:5080");
var app = builder.Build();

var apiKey = app.Configuration["ApiKey"] ?? "dev-key";
var store = new Store(Path.Combine(AppContext.BaseDirectory, "seed.json"));
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

app.Use(async (ctx, next) =>
{
	if (ctx.Request.Headers["X-API-Key"] != apiKey)
	{
		ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
		await ctx.Response.WriteAsJsonAsync(new { message = "Missing or wrong X-API-Key." });
		return;
	}
	await next();
});

// ---- Agents and chat ----

app.MapGet("api/agents", (bool? includeInactive) =>
	store.Seed.Agents.Where(a => includeInactive == true || a.Status == "active"));

app.MapGet("api/agents/{code}", (string code) =>
	store.FindAgent(code) is { } a ? Results.Ok(a) : Results.NotFound());

app.MapPost("api/agents/{code}/chat", (string code, TurnBody body) =>
{
	if (store.FindAgent(code) is not { } agent) return Results.NotFound();
	if (body.Text.Length == 0) return Results.BadRequest(new { message = "The message is empty." });
	var r = store.Turn(agent, body);
	return Results.Ok(new
	{
		conversationID = r.Conversation.ID, agentCode = agent.FriendlyID, agentName = agent.Name,
		reply = r.Reply, model = r.Model, provider = r.Provider, stopReason = "end_turn",
		tokensIn = r.TokensIn, tokensOut = r.TokensOut, latencyMs = r.LatencyMs, toolCallCount = r.Files.Count
	});
});

app.MapPost("api/agents/{code}/chat/stream", async (string code, TurnBody body, HttpContext ctx) =>
{
	if (store.FindAgent(code) is not { } agent) return Results.NotFound();
	ctx.Response.ContentType = "text/event-stream";
	ctx.Response.Headers.CacheControl = "no-cache";
	var ct = ctx.RequestAborted;
	async Task Send(object e)
	{
		await ctx.Response.WriteAsync("data: " + JsonSerializer.Serialize(e, json) + "\n\n", ct);
		await ctx.Response.Body.FlushAsync(ct);
	}
	try
	{
		if (body.Text.Length == 0)
		{
			await Send(new { type = "error", message = "The message is empty." });
			return Results.Empty;
		}
		var r = store.Turn(agent, body);
		foreach (var file in r.Files)
		{
			await Send(new { type = "tool_start", toolName = "write_file" });
			await Task.Delay(150, ct);
			await Send(new { type = "tool_result", toolName = "write_file", success = true });
		}
		// Pieces of up to four words, spaces kept, so the pieces join back into the reply.
		foreach (Match piece in Regex.Matches(r.Reply, @"(\S+\s*){1,4}"))
		{
			await Send(new { type = "text", text = piece.Value });
			await Task.Delay(40, ct);
		}
		await Send(new { type = "done", conversationId = r.Conversation.ID, stopReason = "end_turn" });
	}
	catch (OperationCanceledException) { }
	return Results.Empty;
});

// ---- Conversations ----

app.MapPost("api/agents/{code}/conversations", (string code) =>
{
	if (store.FindAgent(code) is not { } agent) return Results.NotFound();
	lock (store.Lock)
		return Results.Ok(new { id = store.Create(agent.FriendlyID).ID });
});

app.MapGet("api/agents/{code}/conversations", (string code, int? limit, string? scopeKind, string? referenceId) =>
{
	lock (store.Lock)
		return store.Conversations.Values
			.Where(c => string.Equals(c.AgentCode, code, StringComparison.OrdinalIgnoreCase)
				&& (scopeKind is null || c.ScopeKind == scopeKind)
				&& (referenceId is null || c.ReferenceID == referenceId))
			.OrderByDescending(c => c.UpdatedAt)
			.Take(limit ?? 50)
			.ToList();
});

app.MapGet("api/agents/{code}/conversations/resumable", (string code, string? scopeKind, string? referenceId, int? idleMinutesOverride) =>
{
	var since = DateTime.UtcNow.AddMinutes(-(idleMinutesOverride ?? 30));
	lock (store.Lock)
	{
		var c = store.Conversations.Values
			.Where(c => string.Equals(c.AgentCode, code, StringComparison.OrdinalIgnoreCase)
				&& c.ScopeKind == scopeKind && c.ReferenceID == referenceId && c.UpdatedAt >= since)
			.MaxBy(c => c.UpdatedAt);
		return c is null ? Results.NoContent() : Results.Ok(new { conversationId = c.ID });
	}
});

app.MapGet("api/conversations/{id:guid}", (Guid id) =>
{
	lock (store.Lock)
		return store.Conversations.TryGetValue(id, out var c)
			? Results.Ok(new { conversation = c, messages = store.Messages[id].ToList() })
			: Results.NotFound();
});

app.MapGet("api/conversations/{id:guid}/messages", (Guid id) =>
{
	lock (store.Lock)
		return store.Messages.TryGetValue(id, out var list)
			? Results.Ok(list.Select(m => new { role = m.Role, content = m.Content }).ToList())
			: Results.NotFound();
});

app.MapDelete("api/conversations/{id:guid}", (Guid id) =>
{
	lock (store.Lock)
	{
		if (!store.Conversations.Remove(id)) return Results.NotFound();
		store.Messages.Remove(id);
		return Results.NoContent();
	}
});

// ---- Catalogue ----

app.MapGet("api/models", () => store.Seed.Models);

app.MapGet("api/skills", () => store.Seed.Skills.Select(s => new { code = s.Code, name = s.Name, description = s.Description }));

app.MapGet("api/skills/{code}/body", (string code) =>
	store.Seed.Skills.FirstOrDefault(s => s.Code == code) is { } s
		? Results.Text(s.Body, "text/markdown; charset=utf-8")
		: Results.NotFound());

app.MapGet("api/voices", (string? codes) =>
{
	var asked = (codes ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
	var voices = asked.Length == 0
		? store.Seed.Voices
		: asked.Select(c => store.Seed.Voices.FirstOrDefault(v => v.FriendlyID == c)).OfType<ContentVoice>().ToList();
	return voices.Select(v => new { code = v.FriendlyID, name = v.Name, tagline = v.Tagline, kind = v.Kind, family = v.Family, level = v.Level, accentColor = v.AccentColor });
});

app.MapGet("api/prompt-blocks", () => store.Seed.PromptBlocks);

// ---- User personas ----

app.MapGet("api/user-personas", (string? userIdentity) =>
{
	lock (store.Lock)
		return store.Personas.Where(p => p.UserIdentity == userIdentity).ToList();
});

app.MapPut("api/user-personas", (AgentUserPersona persona) =>
{
	if (string.IsNullOrEmpty(persona.UserIdentity) || string.IsNullOrEmpty(persona.AgentCode))
		return Results.BadRequest(new { message = "userIdentity and agentCode are required." });
	persona.UpdatedAt = DateTime.UtcNow;
	lock (store.Lock)
	{
		store.Personas.RemoveAll(p => p.UserIdentity == persona.UserIdentity && p.AgentCode == persona.AgentCode);
		store.Personas.Add(persona);
	}
	return Results.Ok(persona);
});

// ---- Site assistant ----

app.MapGet("api/site-assistant/status", (string? convID, string? hostApp) =>
{
	List<SiteChange> pending;
	lock (store.Lock)
		pending = Guid.TryParse(convID, out var id)
			? store.Pending.Where(p => p.ConversationID == id && (string.IsNullOrEmpty(hostApp) || p.HostApp == hostApp)).ToList()
			: new();
	// A page, style, script, image or text file is live once the page reloads; source files must be built first.
	string[] built = [".razor", ".cs", ".cshtml"];
	bool mustBuild = pending.Any(p => built.Contains(Path.GetExtension(p.File), StringComparer.OrdinalIgnoreCase));
	string action = pending.Count == 0 ? "none" : mustBuild ? "publish" : "refresh";
	return new { hasPending = pending.Count > 0, count = pending.Count, action };
});

app.MapGet("api/site-assistant/reload-status", (string hostApp, long since) =>
{
	lock (store.Lock)
	{
		string status = store.LastPublish.TryGetValue(hostApp, out var p) && p.ToUnixTimeSeconds() >= since ? "restarted"
			: store.LastWrite.TryGetValue(hostApp, out var w) && w.ToUnixTimeSeconds() >= since ? "hot_reload"
			: "idle";
		return new { status };
	}
});

app.MapPost("api/site-assistant/{action}", (string action, SiteBody body) =>
{
	if (string.IsNullOrEmpty(body.HostApp))
		return Results.BadRequest(new { message = "hostApp is required." });
	lock (store.Lock)
	{
		var files = store.SiteFiles.TryGetValue(body.HostApp, out var f) ? f : store.SiteFiles[body.HostApp] = new();
		List<SiteChange> Take(bool wholeHost)
		{
			var taken = store.Pending.Where(p => p.HostApp == body.HostApp && (wholeHost || p.ConversationID == body.ConversationID)).ToList();
			store.Pending.RemoveAll(taken.Contains);
			return taken;
		}
		string Names(List<SiteChange> c) =>
			c.Count == 0 ? "no changes" : $"{c.Count} change{(c.Count == 1 ? "" : "s")} ({string.Join(", ", c.Select(x => x.File).Distinct())})";
		switch (action)
		{
			case "commit-changes":
			{
				var taken = Take(false);
				foreach (var c in taken) files[c.File] = c.Content;
				return Results.Ok(new { message = $"Committed {Names(taken)} for {body.HostApp}." });
			}
			case "cancel-changes":
				return Results.Ok(new { message = $"Cancelled {Names(Take(false))} for {body.HostApp}." });
			case "dismiss":
				return Results.Ok(new { message = $"Dismissed {Names(Take(false))} for {body.HostApp}." });
			case "publish":
			{
				var taken = Take(true);
				foreach (var c in taken) files[c.File] = c.Content;
				store.LastPublish[body.HostApp] = DateTimeOffset.UtcNow;
				return Results.Ok(new { message = $"Published {Names(taken)} to {body.HostApp}; it now serves {files.Count} changed file{(files.Count == 1 ? "" : "s")}." });
			}
			default:
				return Results.NotFound(new { message = $"Unknown action {action}." });
		}
	}
});

app.Run();

/// <summary>
/// The body of the site-assistant actions.
/// </summary>
record SiteBody(string? HostApp, Guid? ConversationID);
