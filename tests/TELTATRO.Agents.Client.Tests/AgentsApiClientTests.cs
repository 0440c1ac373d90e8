/*
 * Checks the typed Agents API client as it is built through AddAgentsAPIClient. Every HttpClient
 * in the container is given one FakeHandler, which answers each request with a status and body the
 * test sets and records what was sent. Each test calls client methods, then checks the recorded
 * URL, query, headers and JSON body, and how the canned reply was parsed. The streaming tests feed
 * server-sent-event text to the client. ChatOnlyClient checks that the interface's default
 * StreamChat is built on Chat alone.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Agents.Client;
using TELTATRO.Agents.Core;

namespace TELTATRO.Agents.Client.Tests;

public class AgentsApiClientTests
{
	/// <summary>
	/// The same fixed Guid goes into the canned replies and into the expected values, so the parsed
	/// ID can be compared directly.
	/// </summary>
	private static readonly Guid Conv = Guid.Parse("11111111-2222-3333-4444-555555555555");

	/// <summary>Answers every request with the status and body the test sets, and records what was sent.</summary>
	private sealed class FakeHandler : HttpMessageHandler
	{
		public HttpStatusCode Status = HttpStatusCode.OK;
		/// <summary>
		/// The default body is the JSON literal null, so a test that only sets Status still gets a
		/// parseable body.
		/// </summary>
		public string Reply = "null";
		/// <summary>
		/// Each request is stored with its body, read to a string at send time; the body is null
		/// when the request had no content.
		/// </summary>
		public readonly List<(HttpRequestMessage Request, string? Body)> Sent = new();

		/// <summary>
		/// Sent[^1] throws on an empty list, so Last is only valid after a request. LastBody also
		/// needs that request to have had content.
		/// </summary>
		public HttpRequestMessage Last => Sent[^1].Request;
		public JsonElement LastBody => JsonDocument.Parse(Sent[^1].Body!).RootElement;

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
		{
			Sent.Add((request, request.Content is null ? null : await request.Content.ReadAsStringAsync(ct)));
			return new HttpResponseMessage(Status) { Content = new StringContent(Reply, Encoding.UTF8, "application/json") };
		}
	}

	private static ServiceProvider Services(FakeHandler handler, string? apiKey = "secret")
	{
		var services = new ServiceCollection();
		// The base URL carries a "/base" path, so the tests can check that routes are added after
		// it rather than replacing it.
		services.AddAgentsAPIClient(o => { o.BaseUrl = "http://agents.test/base"; o.ApiKey = apiKey; o.Caller = "tests"; });
		// ConfigureHttpClientDefaults applies to every client made by the HTTP client factory, so
		// all of them send through the given handler.
		services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => handler));
		return services.BuildServiceProvider();
	}

	private static IAgentsAPIClient Client(FakeHandler handler) => Services(handler).GetRequiredService<IAgentsAPIClient>();

	/// <summary>
	/// Several values are joined with commas, and a missing header reads as "(none)", so its
	/// absence can be asserted as a string.
	/// </summary>
	private static string Header(HttpRequestMessage r, string name) =>
		r.Headers.TryGetValues(name, out var v) ? string.Join(",", v) : "(none)";

	[Fact]
	public async Task T1_lists_active_or_all_agents_and_gets_one()
	{
		var h = new FakeHandler { Reply = """[{"code":"sales","name":"Sales","status":"active"}]""" };
		var client = Client(h);

		var agents = await client.GetAgents();
		// includeInactive=false is sent even though it is the default, and the key and caller
		// headers come from the registered options.
		Assert.Equal("http://agents.test/base/api/agents?includeInactive=false", h.Last.RequestUri!.ToString());
		Assert.Equal("secret", Header(h.Last, "X-API-Key"));
		Assert.Equal("tests", Header(h.Last, "X-API-Caller"));
		Assert.Equal("Sales", Assert.Single(agents).Name);

		await client.GetAgents(includeInactive: true);
		Assert.EndsWith("api/agents?includeInactive=true", h.Last.RequestUri!.ToString());

		h.Reply = """{"code":"sales","name":"Sales"}""";
		var agent = await client.GetAgent("sales");
		Assert.Equal("/base/api/agents/sales", h.Last.RequestUri!.AbsolutePath);
		// The reply's "code" lands in FriendlyID through the JsonPropertyName on Agent.
		Assert.Equal("sales", agent!.FriendlyID);
	}

	[Fact]
	public async Task T2_chat_sends_message_and_attachments_then_continues_the_conversation()
	{
		// In a $$ raw string, {{Conv}} interpolates while single braces stay literal JSON.
		var h = new FakeHandler { Reply = $$"""{"conversationID":"{{Conv}}","reply":"Hello","model":"m1","tokensOut":7}""" };
		var client = Client(h);
		var file = new ChatAttachment { FileName = "a.txt", MediaType = "text/plain", Base64 = "aGk=" };

		var turn = await client.Chat("sales", "Hi", attachments: new[] { file });
		Assert.Equal(HttpMethod.Post, h.Last.Method);
		Assert.Equal("/base/api/agents/sales/chat", h.Last.RequestUri!.AbsolutePath);
		Assert.Equal("Hi", h.LastBody.GetProperty("message").GetString());
		// A first turn sends conversationID as an explicit JSON null; the key is not left out.
		Assert.Equal(JsonValueKind.Null, h.LastBody.GetProperty("conversationID").ValueKind);
		Assert.Equal("a.txt", h.LastBody.GetProperty("attachments")[0].GetProperty("fileName").GetString());
		Assert.Equal((Conv, "Hello", 7), (turn.ConversationID, turn.Reply, turn.TokensOut));

		// Passing back the ConversationID from the first turn continues that conversation, and
		// overrideModel travels in the body.
		await client.Chat("sales", "More", conversationID: turn.ConversationID, overrideModel: "m2");
		Assert.Equal(Conv, h.LastBody.GetProperty("conversationID").GetGuid());
		Assert.Equal("m2", h.LastBody.GetProperty("overrideModel").GetString());
	}

	[Fact]
	public async Task T3_stream_chat_parses_the_events()
	{
		var h = new FakeHandler
		{
			Reply = "data: {\"type\":\"text\",\"text\":\"Hel\"}\n\n" +
				"data: {\"type\":\"tool_start\",\"toolName\":\"write_file\"}\n\n" +
				"data:{\"type\":\"text\",\"text\":\"lo\"}\n\n" +
				$"data: {{\"type\":\"done\",\"conversationId\":\"{Conv}\",\"stopReason\":\"end_turn\"}}\n\n"
		};
		var chunks = await ToList(Client(h).StreamChat("sales", "Hi", attachments: new[] { new ChatAttachment { FileName = "b.png" } }));

		Assert.Equal("/base/api/agents/sales/chat/stream", h.Last.RequestUri!.AbsolutePath);
		Assert.Equal("b.png", h.LastBody.GetProperty("attachments")[0].GetProperty("fileName").GetString());
		Assert.Equal(new[] { "text", "tool_start", "text", "done" }, chunks.Select(c => c.Type));
		// String.Concat treats the null Text of the tool and done chunks as empty, so this joins
		// "Hel" and "lo".
		Assert.Equal("Hello", string.Concat(chunks.Select(c => c.Text)));
		Assert.Equal("write_file", chunks[1].ToolName);
		Assert.Equal((Conv, "end_turn"), (chunks[^1].ConversationID, chunks[^1].StopReason));
	}

	[Fact]
	public async Task Stream_skips_lines_that_are_not_data_or_not_json()
	{
		var h = new FakeHandler
		{
			Reply = ": comment\nevent: text\nid: 4\ndata:\ndata: {\"type\":\"text\",\"te\n\n" +
				"data: {\"type\":\"text\",\"text\":\"ok\"}\n\n"
		};
		var chunks = await ToList(Client(h).StreamChat("sales", "Hi"));
		Assert.Equal("ok", Assert.Single(chunks).Text);
	}

	/// <summary>Implements only the abstract members; StreamChat comes from the interface.</summary>
	private sealed class ChatOnlyClient(string reply) : IAgentsAPIClient
	{
		/// <summary>
		/// Records the message Chat received, so the test can check that StreamChat passes it on.
		/// </summary>
		public string? SeenMessage;
		public Task<ChatTurnResponse> Chat(string agentCode, string message, Guid? conversationID = null, string? referenceID = null,
			string? scopeKind = null, string? source = null, string? userIdentity = null, string? overrideModel = null,
			string? overrideProvider = null, string? extraSystemContext = null, Guid? selectedBusinessID = null,
			IReadOnlyList<ChatAttachment>? attachments = null, CancellationToken ct = default)
		{
			SeenMessage = message;
			return Task.FromResult(new ChatTurnResponse { ConversationID = Conv, Reply = reply, StopReason = "max_tokens" });
		}
		/// <summary>
		/// These members throw, so the test fails if the default StreamChat reaches anything but
		/// Chat.
		/// </summary>
		public Task<List<Agent>> GetAgents(bool includeInactive = false, CancellationToken ct = default) => throw new NotImplementedException();
		public Task<Agent?> GetAgent(string code, CancellationToken ct = default) => throw new NotImplementedException();
		public Task<List<Conversation>> ListConversations(string agentCode, int limit = 50, CancellationToken ct = default) => throw new NotImplementedException();
		public Task<List<Conversation>> ListConversations(string agentCode, string? scopeKind, string? referenceID, int limit = 50, CancellationToken ct = default) => throw new NotImplementedException();
		public Task<Guid?> GetResumableConversation(string agentCode, string? scopeKind, string? referenceID, int? idleMinutesOverride = null, CancellationToken ct = default) => throw new NotImplementedException();
		public Task<ConversationDetail?> GetConversation(Guid id, CancellationToken ct = default) => throw new NotImplementedException();
	}

	[Theory]
	[InlineData("Whole reply", "text,done")]
	[InlineData("", "done")]
	public async Task T3_default_streaming_is_built_on_chat(string reply, string types)
	{
		var client = new ChatOnlyClient(reply);
		// StreamChat is a default interface member and not a member of the class, so it can only
		// be called through the interface.
		var chunks = await ToList(((IAgentsAPIClient)client).StreamChat("sales", "Hi"));

		Assert.Equal("Hi", client.SeenMessage);
		Assert.Equal(types, string.Join(",", chunks.Select(c => c.Type)));
		Assert.Equal(reply, string.Concat(chunks.Select(c => c.Text)));
		// The last chunk carries the conversation ID and stop reason from Chat's response; an
		// empty reply gives no text chunk, so "done" is the only chunk.
		Assert.Equal((Conv, "max_tokens"), (chunks[^1].ConversationID, chunks[^1].StopReason));
	}

	[Fact]
	public async Task T4_lists_conversations_finds_the_resumable_one_and_gets_one_with_messages()
	{
		var h = new FakeHandler { Reply = $$"""[{"id":"{{Conv}}","title":"First"}]""" };
		var client = Client(h);

		Assert.Equal("First", Assert.Single(await client.ListConversations("sales")).Title);
		// ListConversations without a limit sends limit=50.
		Assert.Equal("/base/api/agents/sales/conversations?limit=50", h.Last.RequestUri!.PathAndQuery);

		await client.ListConversations("sales", "Invoice", "INV 7", limit: 5);
		// The space in "INV 7" is escaped as %20.
		Assert.Equal("/base/api/agents/sales/conversations?limit=5&scopeKind=Invoice&referenceId=INV%207", h.Last.RequestUri!.PathAndQuery);

		h.Reply = $$"""{"conversationId":"{{Conv}}"}""";
		Assert.Equal(Conv, await client.GetResumableConversation("sales", "Invoice", null, idleMinutesOverride: 30));
		// The null referenceID is left out of the query entirely.
		Assert.Equal("/base/api/agents/sales/conversations/resumable?scopeKind=Invoice&idleMinutesOverride=30", h.Last.RequestUri!.PathAndQuery);

		h.Reply = $$"""{"conversation":{"id":"{{Conv}}","title":"First"},"messages":[{"role":"user","content":"Hi"},{"role":"assistant","content":"Hello"}]}""";
		var detail = await client.GetConversation(Conv);
		Assert.Equal($"/base/api/conversations/{Conv}", h.Last.RequestUri!.AbsolutePath);
		Assert.Equal(Conv, detail!.Conversation.ID);
		Assert.Equal(new[] { "user", "assistant" }, detail.Messages.Select(m => m.Role));
	}

	[Fact]
	public async Task T5_lists_and_upserts_user_personas_without_a_blank_api_key()
	{
		var h = new FakeHandler { Reply = """[{"userIdentity":"u@x.test","agentCode":"sales","directness":5}]""" };
		var client = Services(h, apiKey: " ").GetRequiredService<IUserPersonasClient>();

		var list = await client.ListUserPersonas("u@x.test");
		// The @ in the user identity is escaped as %40.
		Assert.Equal("/base/api/user-personas?userIdentity=u%40x.test", h.Last.RequestUri!.PathAndQuery);
		Assert.Equal("(none)", Header(h.Last, "X-API-Key"));
		Assert.Equal(5, Assert.Single(list).Directness);

		h.Reply = """{"userIdentity":"u@x.test","agentCode":"sales","verbosity":1}""";
		var saved = await client.UpsertUserPersona(new AgentUserPersona { UserIdentity = "u@x.test", AgentCode = "sales", Verbosity = 1 });
		Assert.Equal(HttpMethod.Put, h.Last.Method);
		Assert.Equal("/base/api/user-personas", h.Last.RequestUri!.AbsolutePath);
		Assert.Equal(1, h.LastBody.GetProperty("verbosity").GetInt32());
		Assert.Equal(1, saved!.Verbosity);
	}

	[Theory]
	[InlineData(HttpStatusCode.NoContent)]
	[InlineData(HttpStatusCode.NotFound)]
	public async Task No_content_and_not_found_read_as_none_except_for_a_chat_turn(HttpStatusCode status)
	{
		var client = Client(new FakeHandler { Status = status });

		Assert.Null(await client.GetAgent("gone"));
		Assert.Empty(await client.GetAgents());
		Assert.Null(await client.GetResumableConversation("sales", "Invoice", "7"));
		// For the same 204 or 404 status, the getters give null or an empty list, but a chat turn
		// throws InvalidOperationException.
		await Assert.ThrowsAsync<InvalidOperationException>(() => client.Chat("sales", "Hi"));
	}

	[Fact]
	public async Task Other_failure_statuses_throw()
	{
		var client = Client(new FakeHandler { Status = HttpStatusCode.InternalServerError });

		await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAgents());
		// The stream is drained through ToList, so the failure is caught whether it is raised on
		// the call or on the first read.
		await Assert.ThrowsAsync<HttpRequestException>(() => ToList(client.StreamChat("sales", "Hi")));
	}

	[Theory]
	[InlineData("")]
	[InlineData("?limit=50&q=a%20b", "50", "a b")]
	public void BuildQueryString_leaves_out_null_pairs(string expected, string? limit = null, string? q = null)
	{
		// The scopeKind pair is null in every case and never appears. With both other values null
		// the result is the empty string, with no "?".
		Assert.Equal(expected, AgentsAPIClient.BuildQueryString(("limit", limit), ("scopeKind", null), ("q", q)));
	}

	/// <summary>
	/// Drains an async sequence into a list, so the assertions can index and count the items.
	/// </summary>
	private static async Task<List<T>> ToList<T>(IAsyncEnumerable<T> items)
	{
		var list = new List<T>();
		await foreach (var item in items) list.Add(item);
		return list;
	}
}
