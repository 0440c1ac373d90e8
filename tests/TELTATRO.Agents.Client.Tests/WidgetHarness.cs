using System.Net;
using System.Text;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Agents.Client.Widget.Services;

namespace TELTATRO.Agents.Client.Tests;

/// <summary>
/// A fake Agents API for the widget's tests: each route ("GET api/models", "POST api/agents/a/chat/stream",
/// matched on the path without its query) answers what the test sets; every request is recorded.
/// </summary>
public sealed class FakeAgentsApi : HttpMessageHandler
{
	public readonly Dictionary<string, Func<HttpResponseMessage>> Routes = new();
	private readonly List<(string Route, string Query, string? Body)> _sent = new();

	/// <summary>A copy of what was sent so far: the widget may still be sending in the background.</summary>
	public List<(string Route, string Query, string? Body)> Sent { get { lock (_sent) return _sent.ToList(); } }

	public FakeAgentsApi Json(string route, string json, HttpStatusCode status = HttpStatusCode.OK)
	{
		Routes[route] = () => new HttpResponseMessage(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
		return this;
	}

	/// <summary>A server-sent stream of the given events, each a JSON object.</summary>
	public FakeAgentsApi Stream(string route, params string[] events)
	{
		var body = string.Concat(events.Select(e => "data: " + e + "\n\n"));
		Routes[route] = () => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body, Encoding.UTF8, "text/event-stream") };
		return this;
	}

	public IEnumerable<string?> BodiesOf(string route) => Sent.Where(s => s.Route == route).Select(s => s.Body);

	protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
	{
		var route = request.Method.Method + " " + request.RequestUri!.AbsolutePath.TrimStart('/');
		var body = request.Content is null ? null : await request.Content.ReadAsStringAsync(ct);
		lock (_sent) _sent.Add((route, request.RequestUri.Query, body));
		return Routes.TryGetValue(route, out var answer) ? answer() : new HttpResponseMessage(HttpStatusCode.NotFound);
	}
}

public static class WidgetHarness
{
	/// <summary>Test classes run in parallel on a small machine, so a render may take longer than bunit's 1 s.</summary>
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void WaitLonger() => BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);

	public const string Agent = "helper";
	public const string ConversationID = "11111111-2222-3333-4444-555555555555";
	public const string StreamRoute = $"POST api/agents/{Agent}/chat/stream";
	public const string Done = $$"""{"type":"done","conversationId":"{{ConversationID}}"}""";

	/// <summary>A <c>text</c> event of the stream.</summary>
	public static string Text(string text) => System.Text.Json.JsonSerializer.Serialize(new { type = "text", text });

	/// <summary>
	/// A bunit context wired as a host wires the widget: AddB3AgentsChat and AddB3ChatDrafts over the fake
	/// API, with JS interop answering defaults. Conversations are created with <see cref="ConversationID"/>.
	/// </summary>
	public static BunitContext Context(FakeAgentsApi api)
	{
		var ctx = new BunitContext();
		ctx.JSInterop.Mode = JSRuntimeMode.Loose;
		api.Routes.TryAdd($"GET api/agents/{Agent}/conversations", () => Ok("[]"));
		api.Routes.TryAdd($"POST api/agents/{Agent}/conversations", () => Ok($$"""{"id":"{{ConversationID}}"}"""));
		ctx.Services.AddB3AgentsChat("http://agents.test", "key", Agent);
		ctx.Services.AddB3ChatDrafts();
		ctx.Services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => api));
		return ctx;
	}

	public static HttpResponseMessage Ok(string json)
		=> new(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
}
