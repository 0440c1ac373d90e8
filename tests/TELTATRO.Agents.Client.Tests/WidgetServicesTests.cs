/*
 * Tests the widget's services without rendering: the chat API client, the block catalog, the draft
 * store and client resolution. Each is built from a ServiceCollection whose HttpClients all go
 * through FakeAgentsApi. Tests check the requests the fake records (routes, query strings, exact
 * JSON bodies) and what the client returns or keeps: display messages, the current conversation
 * id, turn states, and fallbacks when a route fails or answers badly. Turns attaches to
 * TurnStateChanged before any send. Drain reads a reply's channel to its end, after which the
 * turn's state is final.
 */
using System.IO.Pipelines;
using System.Net;
using System.Text;
using System.Threading.Channels;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Agents.Client.Widget;
using TELTATRO.Agents.Client.Widget.Models;
using TELTATRO.Agents.Client.Widget.Services;
using TELTATRO.Agents.Core;
using TELTATRO.Common.SimpleLogging.Console;
using static TELTATRO.Agents.Client.Tests.WidgetHarness;

namespace TELTATRO.Agents.Client.Tests;

public class WidgetServicesTests
{
	private const string Agent = WidgetHarness.Agent;
	private const string CreateRoute = $"POST api/agents/{Agent}/conversations";

	/// <summary>
	/// The same registrations as WidgetHarness.Context, without bunit. ConfigureHttpClientDefaults
	/// routes every HttpClient the registrations create through the fake handler.
	/// </summary>
	private static ServiceProvider Services(FakeAgentsApi api, string agent = Agent)
	{
		var services = new ServiceCollection();
		services.AddB3AgentsChat("http://agents.test", "key", agent);
		services.AddB3ChatDrafts();
		services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => api));
		return services.BuildServiceProvider();
	}

	private static IChatAPIClient Client(FakeAgentsApi api, string agent = Agent)
		=> Services(api, agent).GetRequiredService<IChatAPIClient>();

	/// <summary>The client plus every turn state it reports.</summary>
	private static (IChatAPIClient Client, List<ChatTurnState> States) Turns(FakeAgentsApi api)
	{
		// The client also implements IChatTurnControl. Its TurnStateChanged handler is attached
		// before any send, so the first Replying state is recorded.
		var client = Client(api);
		var states = new List<ChatTurnState>();
		((IChatTurnControl)client).TurnStateChanged += states.Add;
		return (client, states);
	}

	/// <summary>
	/// Returns only once the writer completes the channel, so the client's display messages and
	/// states are settled afterwards.
	/// </summary>
	private static async Task<List<ChatStreamEvent>> Drain(ChannelReader<ChatStreamEvent> reader)
	{
		var events = new List<ChatStreamEvent>();
		await foreach (var e in reader.ReadAllAsync()) events.Add(e);
		return events;
	}

	[Fact]
	public async Task SendMessage_creates_a_conversation_streams_the_reply_and_follows_the_done_conversation()
	{
		// The create route answers c1 for the first message, while the done event names c2.
		var api = new FakeAgentsApi().Json(CreateRoute, """{"id":"c1"}""").Stream(StreamRoute,
			"""{"type":"text","text":"Hel"}""", """{"type":"tool_start","toolName":"write_file"}""",
			"""{"type":"tool_result","toolName":"write_file","success":true}""", """{"type":"text","text":"lo"}""",
			"""{"type":"done","conversationId":"c2","stopReason":"end_turn"}""");
		var (client, states) = Turns(api);

		var events = await Drain(client.SendMessage("hi", model: "auto", hostApp: "site", currentRoute: "/shop",
			routeLabel: "Shop", extraSystemContext: "ctx", provider: "anthropic", voiceCode: "v1"));

		// A conversation is created once, before streaming starts.
		Assert.Equal([CreateRoute, StreamRoute], api.Sent.Select(s => s.Route));
		// An exact string compare, so property order matters. The body carries the created id c1,
		// model auto goes out as null, and every other argument passes through as given.
		Assert.Equal("""{"userMessage":"hi","conversationID":"c1","model":null,"provider":"anthropic","hostApp":"site","currentRoute":"/shop","routeLabel":"Shop","extraSystemContext":"ctx","voiceCode":"v1"}""",
			api.Sent[1].Body);
		// Five stream events yield six: a ToolExecuting event follows the tool_start.
		Assert.Equal([ChatStreamEventType.Text, ChatStreamEventType.ToolStart, ChatStreamEventType.ToolExecuting,
			ChatStreamEventType.ToolResult, ChatStreamEventType.Text, ChatStreamEventType.Done], events.Select(e => e.Type));
		// Both the tool name and the label read write_file here.
		Assert.Equal(("write_file", "write_file"), (events[1].ToolName, events[1].Label));
		Assert.Equal(("write_file", true), (events[3].ToolName, events[3].Success));
		// The text pieces join into one assistant message (Hel + lo = Hello), and the tool events
		// add no display message.
		Assert.Equal([("user", "hi"), ("assistant", "Hello")], client.DisplayMessages.Select(m => (m.Role, m.Content)));
		// The done event moves the current conversation to c2.
		Assert.Equal("c2", client.CurrentConversationID);
		Assert.Equal([ChatTurnState.Replying, ChatTurnState.Finished], states);

		// The next turn goes on in the conversation "done" named, without creating another.
		await Drain(client.SendMessage("more", model: "m1"));
		Assert.Equal([CreateRoute, StreamRoute, StreamRoute], api.Sent.Select(s => s.Route));
		// Arguments that are not passed go out as JSON null, and a model other than auto is sent
		// as given.
		Assert.Equal("""{"userMessage":"more","conversationID":"c2","model":"m1","provider":null,"hostApp":null,"currentRoute":null,"routeLabel":null,"extraSystemContext":null,"voiceCode":null}""",
			api.Sent[2].Body);
	}

	[Theory]
	[InlineData(true, "boom")]
	[InlineData(false, "500")]
	public async Task A_failed_turn_ends_as_Failed_with_an_error_event(bool errorEvent, string expected)
	{
		// The rows fail differently: an error event after partial text, or an HTTP 500 in place of
		// a stream. Both must yield exactly one Error event, whose message contains boom or 500.
		var api = new FakeAgentsApi().Json(CreateRoute, """{"id":"c1"}""");
		if (errorEvent)
			api.Stream(StreamRoute, """{"type":"text","text":"Par"}""", """{"type":"error","message":"boom"}""");
		else
			api.Json(StreamRoute, "{}", HttpStatusCode.InternalServerError);
		var (client, states) = Turns(api);

		var events = await Drain(client.SendMessage("hi"));

		Assert.Contains(expected, Assert.Single(events, e => e.Type == ChatStreamEventType.Error).ErrorMessage);
		Assert.Equal([ChatTurnState.Replying, ChatTurnState.Failed], states);
		// After a failed turn, the client no longer reports streaming.
		Assert.False(client.IsStreaming);
	}

	[Fact]
	public async Task A_cancelled_turn_keeps_its_partial_text_with_the_cancelled_marker()
	{
		// The stream sends one piece and then stays open until the turn is cancelled.
		var pipe = new Pipe();
		var api = new FakeAgentsApi().Json(CreateRoute, """{"id":"c1"}""");
		// StreamContent over the pipe reader keeps the response open, since nothing completes the
		// writer.
		api.Routes[StreamRoute] = () => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(pipe.Reader.AsStream()) };
		// Written before the request, so the pipe already buffers the first piece when the client
		// reads.
		await pipe.Writer.WriteAsync(Encoding.UTF8.GetBytes("data: {\"type\":\"text\",\"text\":\"Hel\"}\n\n"));
		var (client, states) = Turns(api);
		using var cts = new CancellationTokenSource();

		var reader = client.SendMessage("hi", cancellationToken: cts.Token);
		// Reading the first piece proves that streaming began before the cancel.
		Assert.Equal("Hel", (await reader.ReadAsync()).Content);
		cts.Cancel();
		await Drain(reader);

		// The partial text is kept, and a blank line and the italic marker are added: Hel becomes
		// Hel\n\n*(cancelled)*.
		Assert.Equal("Hel\n\n*(cancelled)*", client.DisplayMessages[^1].Content);
		// Cancellation reports Stopped and not Failed.
		Assert.Equal([ChatTurnState.Replying, ChatTurnState.Stopped], states);
	}

	[Fact]
	public async Task An_unconfigured_client_answers_with_one_error_event_and_sends_nothing()
	{
		var api = new FakeAgentsApi();
		// An empty agent code leaves the client unconfigured.
		var client = Client(api, agent: "");

		var e = Assert.Single(await Drain(client.SendMessage("hi")));

		Assert.Equal((ChatStreamEventType.Error, "Agent code not configured."), (e.Type, e.ErrorMessage));
		// Nothing is sent and nothing is displayed; the error comes only as the channel's single
		// event.
		Assert.Empty(api.Sent);
		Assert.Empty(client.DisplayMessages);
	}

	[Fact]
	public async Task Conversations_are_listed_loaded_and_deleted()
	{
		// The second listed conversation has only an id, the messages include tool and notice
		// roles, and the delete route answers 204.
		var api = new FakeAgentsApi()
			.Json($"GET api/agents/{Agent}/conversations",
				"""[{"id":"c1","title":"First","createdAt":"2026-01-02T03:04:05","updatedAt":"2026-01-03T00:00:00"},{"id":"c2"}]""")
			.Json("GET api/conversations/c1/messages",
				"""[{"role":"user","content":"hi"},{"role":"tool","content":"x"},{"role":"assistant","content":"Hello"},{"role":"notice","content":"n"}]""")
			.Json("DELETE api/conversations/c1", "", HttpStatusCode.NoContent);
		var client = Client(api);

		var list = await client.ListConversations();
		// A missing title reads as Chat, and missing dates read as DateTime.MinValue.
		Assert.Equal([("c1", "First", new DateTime(2026, 1, 2, 3, 4, 5), new DateTime(2026, 1, 3)), ("c2", "Chat", DateTime.MinValue, DateTime.MinValue)],
			list.Select(c => (c.ID, c.Title, c.CreatedAt, c.UpdatedAt)));

		var messages = (await client.LoadConversation("c1"))!;
		// Tool messages are dropped on load, while user, assistant and notice messages are kept in
		// order.
		Assert.Equal([("user", "hi"), ("assistant", "Hello"), ("notice", "n")], messages.Select(m => (m.Role, m.Content)));

		// Deleting another conversation (here one the server no longer has) leaves the display alone;
		// deleting the one on display clears it.
		client.SetConversation("c1", messages);
		// With c1 and its three messages put on display through SetConversation, deleting c9 is
		// still sent even though the fake answers 404 for it.
		await client.DeleteConversation("c9");
		Assert.Equal(("c1", 3), (client.CurrentConversationID, client.DisplayMessages.Count));
		await client.DeleteConversation("c1");
		// Skip(2) passes over the list request and the load request.
		Assert.Equal(["DELETE api/conversations/c9", "DELETE api/conversations/c1"], api.Sent.Skip(2).Select(s => s.Route));
		Assert.Null(client.CurrentConversationID);
		Assert.Empty(client.DisplayMessages);
	}

	/// <summary>
	/// Three failure shapes (an empty list, invalid JSON, a server error) all take the fallback.
	/// Only a valid non-empty list replaces it.
	/// </summary>
	[Theory]
	[InlineData(HttpStatusCode.OK, """[{"code":"m1","displayName":"Model One","provider":"openai"}]""", false)]
	[InlineData(HttpStatusCode.OK, "[]", true)]
	[InlineData(HttpStatusCode.OK, "not json", true)]
	[InlineData(HttpStatusCode.InternalServerError, "{}", true)]
	public async Task Models_start_with_auto_and_fall_back_to_the_built_in_list(HttpStatusCode status, string reply, bool fallback)
	{
		var client = Client(new FakeAgentsApi().Json("GET api/models", reply, status));

		var models = await client.LoadModels();

		// In every row the first entry is auto with no provider.
		Assert.Equal(("auto", null), (models[0].ID, models[0].Provider));
		// The fallback has one entry per known family, each at its latest known id, with its
		// display name and the provider string given in the code.
		if (fallback)
			Assert.Equal(ClaudeModels.Families.Select(f => (f.KnownLatest, ClaudeModels.DisplayNameFor(f.KnownLatest), (string?)"anthropic")),
				models.Skip(1).Select(m => (m.ID, m.Name, m.Provider)));
		else
			Assert.Equal(("m1", "Model One", "openai"), (models[1].ID, models[1].Name, models[1].Provider));
	}

	[Fact]
	public async Task Skills_are_read_and_a_failure_gives_none()
	{
		var api = new FakeAgentsApi().Json("GET api/skills", """[{"code":"s1","name":"Writer","description":"Writes"}]""");
		var client = Client(api);

		var skill = Assert.Single(await client.LoadSkills());
		Assert.Equal(("s1", "Writer", "Writes", false), (skill.ID, skill.Name, skill.Description, skill.Default));

		// With no routes, the fake answers 404, and LoadSkills then returns an empty list instead
		// of throwing.
		api.Routes.Clear();
		Assert.Empty(await client.LoadSkills());
	}

	[Fact]
	public async Task Voices_are_asked_for_by_code_and_read_with_their_defaults()
	{
		var api = new FakeAgentsApi().Json("GET api/voices",
			"""[{"code":"a","name":"Ann","tagline":"Warm","kind":"tutor","family":"f","level":2,"accentColor":"#fff"},{"code":"b","name":"Bo","level":2.5},{"name":"no code"}]""");
		var client = Client(api);

		// The codes go out as one query value, so the comma is encoded as %2C.
		var voices = await client.LoadVoices("a,b");

		Assert.Equal("?codes=a%2Cb", Assert.Single(api.Sent).Query);
		// Missing fields take defaults: tagline and kind empty, family null, accent color #0ea5e9.
		// A level of 2.5 reads as 0, and the entry without a code is left out.
		Assert.Equal([("a", "Ann", "Warm", "tutor", "f", 2, "#fff"), ("b", "Bo", "", "", null, 0, "#0ea5e9")],
			voices.Select(v => (v.FriendlyID, v.Name, v.Tagline, v.Kind, v.Family, v.Level, v.AccentColor)));
		// A blank code list returns empty without a request, as the unchanged Sent count shows.
		Assert.Empty(await client.LoadVoices(" "));
		Assert.Single(api.Sent);
	}

	[Fact]
	public async Task Site_status_and_reload_status_are_read_and_fall_back_when_unavailable()
	{
		var api = new FakeAgentsApi()
			.Json("GET api/site-assistant/status", """{"hasPending":true,"count":2,"action":"publish"}""")
			.Json("GET api/site-assistant/reload-status", """{"status":"hot_reload"}""");
		var client = Client(api);

		Assert.Equal(new SiteStatus(true, 2, "publish"), await client.GetSiteStatus("c1", "site"));
		// The status query carries convID and then hostApp. The reload query carries hostApp and
		// then since, with the number passed through unchanged.
		Assert.Equal("?convID=c1&hostApp=site", api.Sent[^1].Query);
		Assert.Equal("hot_reload", await client.GetReloadStatus("site", 1700000000));
		Assert.Equal("?hostApp=site&since=1700000000", api.Sent[^1].Query);

		// No conversation asks nothing; a missing endpoint reads as nothing pending and idle.
		Assert.Equal(new SiteStatus(false, 0, ""), await client.GetSiteStatus(""));
		// An empty conversation id answers nothing pending without sending a request.
		Assert.Equal(2, api.Sent.Count);
		api.Routes.Clear();
		// With the routes cleared (404), status falls back to nothing pending and reload status
		// falls back to idle.
		Assert.Equal(new SiteStatus(false, 0, ""), await client.GetSiteStatus("c1"));
		Assert.Equal("idle", await client.GetReloadStatus("site", 0));
	}

	[Theory]
	[InlineData("publish", "Published.")]
	[InlineData("dismiss", "Dismissed.")]
	[InlineData("cancel-changes", "Changes cancelled.")]
	[InlineData("commit-changes", "Changes committed.")]
	public async Task Site_actions_post_the_host_and_conversation_and_fall_back_to_their_own_message(string action, string fallback)
	{
		// Each action posts the same host and conversation body. An answer without a message gets
		// the action's own fallback text, and a failure status gives false with HTTP and the code.
		var route = "POST api/site-assistant/" + action;
		var api = new FakeAgentsApi().Json(route, """{"message":"Done: 2 files."}""");
		var client = Client(api);
		Func<Task<PublishResult>> call = action switch
		{
			"publish" => () => client.PublishSite("site", "c1"),
			"dismiss" => () => client.DismissChanges("site", "c1"),
			"cancel-changes" => () => client.CancelChanges("site", "c1"),
			_ => () => client.CommitChanges("site", "c1"),
		};

		Assert.Equal(new PublishResult(true, "Done: 2 files."), await call());
		Assert.Equal((route, """{"hostApp":"site","conversationID":"c1"}"""), (api.Sent[0].Route, api.Sent[0].Body));
		// Json replaces the route, so the next call sees the new answer.
		api.Json(route, "{}");
		Assert.Equal(new PublishResult(true, fallback), await call());
		api.Json(route, "{}", HttpStatusCode.BadGateway);
		Assert.Equal(new PublishResult(false, "HTTP 502"), await call());
	}

	[Fact]
	public async Task Block_catalog_maps_the_blocks_and_fetches_a_skill_body()
	{
		var api = new FakeAgentsApi()
			.Json("GET api/prompt-blocks", """[{"code":"b1","friendlyName":"Intro","description":"Opens","skillCode":"writing","price":"$1 / month"}]""")
			.Json("GET api/skills/writing/body", "# Writing");
		var catalog = Services(api).GetRequiredService<IBlockCatalogClient>();

		var block = Assert.Single(await catalog.GetBlocks());
		// The mapping: code goes to Name, friendlyName to FriendlyID, and skillCode to SkillFile.
		Assert.Equal(("b1", "Intro", "Opens", "writing", "$1 / month"), (block.Name, block.FriendlyID, block.Description, block.SkillFile, block.Price));
		Assert.Equal("# Writing", await catalog.GetSkillBody("writing"));

		// A missing body, a blank code (never asked) and a failed catalog give nothing.
		Assert.Null(await catalog.GetSkillBody("missing"));
		Assert.Null(await catalog.GetSkillBody(" "));
		// Three requests: the blocks, writing and missing. The blank code sent none.
		Assert.Equal(3, api.Sent.Count);
		api.Routes.Clear();
		// With the routes cleared, a failed catalog request gives an empty list.
		Assert.Empty(await catalog.GetBlocks());
	}

	[Fact]
	public void Drafts_are_kept_per_key_for_the_process_and_an_empty_draft_removes_one()
	{
		var services = Services(new FakeAgentsApi());
		var drafts = Assert.IsType<InMemoryChatDraftStore>(services.GetRequiredService<IChatDraftStore>());

		drafts.Set("c1", "half a thought");
		drafts.Set("c2", "other");
		// A draft set through the root provider is read from a new scope, so the store is not
		// scoped.
		Assert.Equal("half a thought", services.CreateScope().ServiceProvider.GetRequiredService<IChatDraftStore>().Get("c1"));
		// Setting an empty draft removes that key, so Get returns null while other keys stay.
		drafts.Set("c1", "");
		Assert.Equal((null, "other"), (drafts.Get("c1"), drafts.Get("c2")));
	}

	[Fact]
	public void Resolve_prefers_explicit_then_registered_API_client_then_agent_client_and_throws_without_one()
	{
		var api = new FakeAgentsApi();
		var apiClient = Client(api);
		// Built by hand over the fake handler, with a different agent code from the registered
		// client.
		var agentClient = new AgentsChatAPIClient(new ConsoleErrorLogger(), new HttpClient(api), "other");
		var both = new ServiceCollection().AddB3AgentsChat("http://agents.test", "key", Agent)
			.AddB3AgentChatClient(_ => agentClient).BuildServiceProvider();
		var agentOnly = new ServiceCollection().AddB3AgentChatClient(_ => agentClient).BuildServiceProvider();
		var none = new ServiceCollection().BuildServiceProvider();

		// An explicit API client wins and is wrapped in ChatAPIClientView, which also serves as
		// the site assistant.
		var resolved = ChatPanelClient.Resolve(apiClient, agentClient, none);
		Assert.Same(apiClient, Assert.IsType<ChatAPIClientView>(resolved.Chat).ChatAPIClient);
		Assert.Same(resolved.Chat, resolved.SiteAssistant);
		// An explicit agent client wins over both registered clients.
		Assert.Same(agentClient, ChatPanelClient.Resolve(null, agentClient, both).Chat);
		// With nothing explicit, a registered API client is preferred over a registered agent
		// client.
		Assert.Same(both.GetRequiredService<IChatAPIClient>(),
			Assert.IsType<ChatAPIClientView>(ChatPanelClient.Resolve(null, null, both).Chat).ChatAPIClient);
		// When only an agent client is registered, it serves both roles.
		resolved = ChatPanelClient.Resolve(null, null, agentOnly);
		Assert.Same(agentClient, resolved.Chat);
		Assert.Same(agentClient, resolved.SiteAssistant);
		// With neither explicit nor registered clients, resolution throws.
		Assert.Throws<InvalidOperationException>(() => ChatPanelClient.Resolve(null, null, none));
	}

	[Fact]
	public void Registering_the_chat_client_twice_throws()
	{
		var services = new ServiceCollection().AddB3AgentsChat("http://agents.test", "key", Agent)
			.AddB3AgentChatClient(_ => null!);

		// With both registrations present, adding either one again throws
		// InvalidOperationException.
		Assert.Throws<InvalidOperationException>(() => services.AddB3AgentsChat("http://other.test", "key", "other"));
		Assert.Throws<InvalidOperationException>(() => services.AddB3AgentChatClient(_ => null!));
	}
}
