/*
 * Drives ChatPanelView through bUnit against a FakeAgentsApi that answers scripted HTTP routes,
 * covering the conversation jobs a user performs and the rules behind them. Each job test renders
 * the panel, then acts through clicks or the view's own methods (Send, JsSendMessage). It waits
 * until the status region announces the end of the turn, then checks the markup and the
 * chat/stream request body the fake recorded. The rule tests call CopyFenceParser and
 * QuickPromptText directly, or check the approve chip and the local-storage key through a full
 * turn. HeldOpenStream keeps one response open so the stop button has a running reply to end.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Bunit;
using TELTATRO.Agents.Client.Widget;
using TELTATRO.Agents.Client.Widget.Copy;
using TELTATRO.Agents.Core;
using static TELTATRO.Agents.Client.Tests.WidgetHarness;

namespace TELTATRO.Agents.Client.Tests;

/// <summary>The widget's conversation jobs (W1-W10) as a host page runs them, then the rules behind them.</summary>
public class ChatPanelConversationTests
{
	/// <summary>
	/// Routes are keyed as "METHOD path", the same form used for every route registered on the fake
	/// in this file; W4 and W5 serve the sidebar and history list from this one.
	/// </summary>
	private const string ListRoute = $"GET api/agents/{WidgetHarness.Agent}/conversations";

	/// <summary>
	/// The stream route answers with a single text event followed by Done, which is enough for any
	/// test that only needs one finished turn; tests add other routes by chaining Json onto the
	/// result.
	/// </summary>
	private static FakeAgentsApi Replying(string reply) => new FakeAgentsApi().Stream(StreamRoute, Text(reply), Done);

	/// <summary>The last chat/stream request body, once one was sent.</summary>
	private static JsonElement LastBody(FakeAgentsApi api)
	{
		// LastOrDefault takes the newest body, so a test with two turns (the approve chip) reads
		// the second one; asserting NotNull first makes a turn that was never sent fail plainly
		// rather than inside JsonDocument.Parse.
		var body = api.BodiesOf(StreamRoute).LastOrDefault();
		Assert.NotNull(body);
		return JsonDocument.Parse(body).RootElement;
	}

	/// <summary>The end of a turn, as the panel announces it to screen readers.</summary>
	private static void WaitForTurnEnd(IRenderedComponent<ChatPanelView> cut, string announcement = "Reply finished.")
		=> cut.WaitForAssertion(() => Assert.Equal(announcement, cut.Find("[role=status]").TextContent));

	// ---- Jobs ----

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public async Task W1_send_by_enter_or_button_streams_the_reply_and_shows_tool_activity(bool viaButton)
	{
		// "Hello" arrives split around a tool start and result, so finding "Hello" in one
		// assistant message shows the two text chunks are joined, while the tool log must hold
		// both a running and a successful write_file entry.
		var api = new FakeAgentsApi().Stream(StreamRoute, Text("Hel"),
			"""{"type":"tool_start","toolName":"write_file"}""",
			"""{"type":"tool_result","toolName":"write_file","success":true}""", Text("lo"), Done);
		using var ctx = WidgetHarness.Context(api);
		// Stands in for the composer's content on the button path; both paths send padded text,
		// and the body check below expects it trimmed to "hi there".
		ctx.JSInterop.Setup<string>("B3Chat.getTextareaValue", _ => true).SetResult("  hi there ");
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.Mode, ChatPanelMode.FullPage));

		if (viaButton) cut.Find(".b3chat-send-btn").Click();
		else await cut.InvokeAsync(() => cut.Instance.JsSendMessage("  hi there "));

		WaitForTurnEnd(cut);
		Assert.Contains("hi there", cut.Find(".b3chat-msg.user").TextContent);
		Assert.Contains("Hello", cut.Find(".b3chat-msg.assistant").TextContent);
		Assert.Contains("write_file", cut.Find(".b3chat-tool-log .b3chat-tool-entry.running").TextContent);
		Assert.Contains("done", cut.Find(".b3chat-tool-log .b3chat-tool-entry.success").TextContent);
		Assert.Equal("hi there", LastBody(api).GetProperty("userMessage").GetString());
		// A send from the button clears the textarea once through JS, while a send that arrives
		// through JsSendMessage makes no clearTextarea call.
		Assert.Equal(viaButton ? 1 : 0, ctx.JSInterop.Invocations["B3Chat.clearTextarea"].Count);
	}

	[Fact]
	public async Task W2_stop_ends_a_running_reply_and_keeps_what_came()
	{
		var api = new FakeAgentsApi();
		// The reply body yields one SSE data line carrying "Hel" and then blocks, so the turn
		// stays running until the panel cancels its read.
		api.Routes[StreamRoute] = () => new HttpResponseMessage(HttpStatusCode.OK)
		{
			Content = new StreamContent(new HeldOpenStream("data: " + Text("Hel") + "\n\n"))
		};
		using var ctx = WidgetHarness.Context(api);
		var cut = ctx.Render<ChatPanelView>();

		await cut.InvokeAsync(() => cut.Instance.Send("go"));
		cut.WaitForAssertion(() => Assert.Contains("Hel", cut.Find(".b3chat-msg.assistant").TextContent));
		// While the reply is running the panel refuses new sends and shows the cancel button that
		// is clicked next.
		Assert.False(cut.Instance.CanSend);
		cut.Find(".b3chat-cancel-btn").Click();

		// Stopping changes the announcement to "Stopped.", keeps the partial "Hel" marked
		// "(cancelled)" and re-enables sending.
		WaitForTurnEnd(cut, "Stopped.");
		cut.WaitForAssertion(() =>
		{
			Assert.Empty(cut.FindAll(".b3chat-cancel-btn"));
			Assert.Contains("(cancelled)", cut.Find(".b3chat-msg.assistant").TextContent);
		});
		Assert.True(cut.Instance.CanSend);
	}

	[Theory]
	[InlineData(ChatPanelMode.FullPage, ".b3chat-btn-new", 2)]
	[InlineData(ChatPanelMode.Panel, ".b3chat-header-btn-new", 1)]
	public async Task W3_new_conversation_empties_the_chat(ChatPanelMode mode, string newButton, int conversationsCreated)
	{
		var api = Replying("Hello");
		using var ctx = WidgetHarness.Context(api);
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.Mode, mode));
		await cut.InvokeAsync(() => cut.Instance.Send("hi"));
		WaitForTurnEnd(cut);

		cut.Find(newButton).Click();

		cut.WaitForAssertion(() =>
		{
			Assert.Empty(cut.FindAll(".b3chat-msg"));
			Assert.NotNull(cut.Find(".b3chat-empty-state"));
		});
		// This counts every conversation-creating POST over the whole test, including any the
		// panel made before the new button was clicked, which is why the expected count depends on
		// the mode.
		Assert.Equal(conversationsCreated, api.Sent.Count(s => s.Route == $"POST api/agents/{WidgetHarness.Agent}/conversations"));
	}

	[Theory]
	[InlineData(ChatPanelMode.FullPage, null, ".b3chat-conv-item")]
	[InlineData(ChatPanelMode.Panel, ".b3chat-header-btn[title='Chat history']", ".b3chat-history-item")]
	public void W4_open_an_old_conversation_from_the_list(ChatPanelMode mode, string? openList, string row)
	{
		// The list offers one conversation, c1, and the second route serves its two messages once
		// that row is opened.
		var api = new FakeAgentsApi()
			.Json(ListRoute, """[{"id":"c1","title":"Old chat","updatedAt":"2025-01-02T03:04:05"}]""")
			.Json("GET api/conversations/c1/messages", """[{"role":"user","content":"old question"},{"role":"assistant","content":"old answer"}]""");
		using var ctx = WidgetHarness.Context(api);
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.Mode, mode));

		// Full page shows the conversation list without a click; the panel must first open it from
		// the history button.
		if (openList != null) cut.Find(openList).Click();
		var item = cut.WaitForElement(row);
		Assert.Contains("Old chat", item.TextContent);
		item.Click();

		cut.WaitForAssertion(() => Assert.Contains("old answer", cut.Find(".b3chat-msg.assistant").TextContent));
		Assert.Contains("old question", cut.Find(".b3chat-msg.user").TextContent);
		// After opening, the full-page row stays and is marked active, while the panel's history
		// list closes and leaves no rows.
		if (mode == ChatPanelMode.FullPage) Assert.Contains("active", cut.Find(row).ClassName);
		else Assert.Empty(cut.FindAll(row));
	}

	[Fact]
	public void W5_delete_the_shown_conversation_from_the_sidebar()
	{
		var conversations = """[{"id":"c1","title":"Old chat"}]""";
		var api = new FakeAgentsApi().Json("GET api/conversations/c1/messages", """[{"role":"assistant","content":"old answer"}]""");
		// The list handler reads the captured variable on every call and the DELETE handler
		// empties it, so the sidebar ends up empty whether the panel fetches the list again or
		// removes the row itself.
		api.Routes[ListRoute] = () => Ok(conversations);
		api.Routes["DELETE api/conversations/c1"] = () => { conversations = "[]"; return new HttpResponseMessage(HttpStatusCode.NoContent); };
		using var ctx = WidgetHarness.Context(api);
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.Mode, ChatPanelMode.FullPage));
		cut.WaitForElement(".b3chat-conv-item").Click();
		cut.WaitForElement(".b3chat-msg.assistant");

		cut.Find(".b3chat-delete-btn").Click();

		cut.WaitForAssertion(() =>
		{
			Assert.Empty(cut.FindAll(".b3chat-conv-item"));
			Assert.Empty(cut.FindAll(".b3chat-msg"));
		});
		Assert.Contains(api.Sent, s => s.Route == "DELETE api/conversations/c1");
	}

	[Theory]
	[InlineData("""[{"code":"m1","displayName":"Model One","provider":"acme"}]""")]
	[InlineData(null)] // no catalog: the built-in list
	public async Task W6_choose_a_model_and_lock_it(string? catalog)
	{
		var api = Replying("ok");
		if (catalog != null) api.Json("GET api/models", catalog);
		// The expected option and request fields: the catalog's m1 from acme, or, when no models
		// route exists, the first built-in family's latest model with its display name and the
		// anthropic provider.
		var (model, name, provider) = catalog != null ? ("m1", "Model One", "acme")
			: (ClaudeModels.Families[0].KnownLatest, ClaudeModels.DisplayNameFor(ClaudeModels.Families[0].KnownLatest), "anthropic");
		using var ctx = WidgetHarness.Context(api);
		var cut = ctx.Render<ChatPanelView>();

		var picker = cut.WaitForElement(".b3chat-model-select-inline");
		Assert.Equal("Auto (agent default)", picker.QuerySelector("option")!.TextContent);
		Assert.Contains(picker.QuerySelectorAll("option"), o => o.GetAttribute("value") == model && o.TextContent == name);
		picker.Change(model);
		cut.Find(".b3chat-lock-btn").Click();
		// The lock shows as pressed straight after the click, and the class check after the turn
		// shows it is still locked once the reply is done.
		Assert.Equal("true", cut.Find(".b3chat-lock-btn").GetAttribute("aria-pressed"));
		await cut.InvokeAsync(() => cut.Instance.Send("hi"));

		WaitForTurnEnd(cut);
		var body = LastBody(api);
		Assert.Equal(model, body.GetProperty("model").GetString());
		Assert.Equal(provider, body.GetProperty("provider").GetString());
		Assert.Contains("locked", cut.Find(".b3chat-lock-btn").ClassName);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public async Task W7_skills_picked_in_settings_reset_after_the_turn_but_fixed_ones_stay(bool fixedByHost)
	{
		var api = Replying("ok").Json("GET api/skills", """[{"code":"seo","name":"SEO","description":"Search ranking"}]""");
		using var ctx = WidgetHarness.Context(api);
		var cut = ctx.Render<ChatPanelView>(p => p
			.Add(x => x.Mode, ChatPanelMode.FullPage)
			.Add(x => x.FixedSkills, fixedByHost ? ["seo"] : null!));
		var seoChecked = () => cut.Find(".b3chat-skill-item input").HasAttribute("checked");

		cut.WaitForElement(".b3chat-skill-item");
		// Only in the user-chosen case is the box ticked by hand; a host-fixed skill must already
		// show as checked.
		if (!fixedByHost) cut.Find(".b3chat-skill-item input").Change(true);
		Assert.True(seoChecked());
		Assert.Contains("SEO", cut.Find(".b3chat-skill-name").TextContent);
		await cut.InvokeAsync(() => cut.Instance.Send("hi"));

		WaitForTurnEnd(cut);
		// After the turn the box stays checked only when the host fixed the skill; a skill picked
		// in settings is cleared.
		Assert.Equal(fixedByHost, seoChecked());
	}

	[Fact]
	public async Task W8_choosing_a_content_voice_sends_its_code()
	{
		var api = Replying("ok").Json("GET api/voices", """[{"code":"calm","name":"Calm","tagline":"Gentle"},{"code":"bold","name":"Bold"}]""");
		using var ctx = WidgetHarness.Context(api);
		// EnabledVoices is a comma-separated list of codes, which the last assertion expects to be
		// forwarded URL-encoded as the codes query of the voices request.
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.Persona, "Business").Add(x => x.EnabledVoices, "calm,bold"));

		cut.WaitForElement(".b3chat-voice-chip").Click();
		var cards = cut.FindAll(".b3chat-voice-card");
		// A "Default site voice" card comes before the catalog's voices, so cards[1] is Calm
		// rather than the first voice returned.
		Assert.Equal(["Default site voice", "Calm", "Bold"], cards.Select(c => c.QuerySelector(".b3chat-voice-name")!.TextContent));
		cards[1].Click();
		cut.Find(".b3chat-done-btn").Click();
		Assert.Equal("Calm", cut.Find(".b3chat-voice-chip-name").TextContent);
		await cut.InvokeAsync(() => cut.Instance.Send("hi"));

		WaitForTurnEnd(cut);
		Assert.Equal("calm", LastBody(api).GetProperty("voiceCode").GetString());
		Assert.Equal("?codes=calm%2Cbold", api.Sent.Single(s => s.Route == "GET api/voices").Query);
	}

	[Fact]
	public void W9_quick_prompts_fill_the_composer_without_sending()
	{
		const string longPrompt = "Write a friendly welcome paragraph for the home page that mentions our opening hours";
		var api = Replying("ok");
		using var ctx = WidgetHarness.Context(api);
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.QuickPrompts, ["Fix typos", longPrompt, "Add a map", "Fourth"]));

		var chips = cut.FindAll(".b3chat-quick-prompts .b3chat-chip");
		// Four prompts are given but only three chips render; the long prompt's chip keeps its
		// full text in the title attribute.
		Assert.Equal(3, chips.Count);
		Assert.Equal(longPrompt, chips[1].GetAttribute("title"));
		chips[1].Click();

		// Clicking a chip writes the full prompt into the textarea by its id through JS, and no
		// stream body is recorded, so nothing was sent.
		var fill = ctx.JSInterop.Invocations["B3Chat.setTextareaValue"].Last();
		Assert.Equal([cut.Find("textarea").Id, longPrompt], fill.Arguments);
		Assert.Empty(api.BodiesOf(StreamRoute));
	}

	[Fact]
	public void W10_welcome_action_sends_its_starter()
	{
		var api = Replying("Sure, which page?");
		using var ctx = WidgetHarness.Context(api);
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.Persona, "Business"));

		cut.FindAll(".b3chat-welcome-row").Last().Click(); // "Something else…": no starter, only focus
		Assert.Empty(api.BodiesOf(StreamRoute));
		var first = cut.FindAll(".b3chat-welcome-row")[0];
		Assert.Contains("Update text on a page", first.TextContent);
		first.Click();

		WaitForTurnEnd(cut);
		// The first row sends its starter sentence as the user message, and once the reply arrives
		// the welcome rows are gone.
		Assert.Equal("I want to change some text on a page.", LastBody(api).GetProperty("userMessage").GetString());
		Assert.Contains("Sure, which page?", cut.Find(".b3chat-msg.assistant").TextContent);
		Assert.Empty(cut.FindAll(".b3chat-welcome-row"));
	}

	// ---- Rules ----

	[Theory]
	[InlineData("I can update the heading now. SHALL I go ahead?", false, true)]
	[InlineData("Done, the heading is updated.", false, false)]
	[InlineData("Shall I update the heading?", true, false)] // the cue is long before the reply's end
	public async Task Approve_chip_shows_only_when_the_reply_ends_with_a_cue(string reply, bool padded, bool shown)
	{
		// Twelve copies of a 38-character sentence add 456 characters, pushing the opening "Shall
		// I" far from the end of the reply so no chip appears; the first case shows that "SHALL I"
		// in capitals still counts.
		if (padded) reply += string.Concat(Enumerable.Repeat(" Here is more detail about the change.", 12));
		var api = Replying(reply);
		using var ctx = WidgetHarness.Context(api);
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.Persona, "Business"));
		await cut.InvokeAsync(() => cut.Instance.Send("change the heading"));
		WaitForTurnEnd(cut);

		Assert.Equal(shown, cut.FindAll(".b3chat-approve-btn").Count == 1);
		if (!shown) return;
		cut.Find(".b3chat-approve-btn").Click();
		// Clicking the chip sends "Yes, go ahead." as a new turn, so the wait reads the newest
		// request body.
		cut.WaitForAssertion(() => Assert.Equal("Yes, go ahead.", LastBody(api).GetProperty("userMessage").GetString()));
	}

	[Theory]
	[InlineData("shop", "Business", false, "b3chat:site:shop:conv")]
	[InlineData("shop", null, true, "b3chat:site:shop:conv")]
	[InlineData("shop", null, false, null)]
	[InlineData(null, "Business", true, null)]
	public async Task Persist_key_keeps_the_conversation_id_only_for_a_site_host(string? hostApp, string? persona, bool publishActions, string? key)
	{
		using var ctx = WidgetHarness.Context(Replying("ok"));
		var cut = ctx.Render<ChatPanelView>(p => p
			.Add(x => x.HostApp, hostApp).Add(x => x.Persona, persona).Add(x => x.EnablePublishActions, publishActions));
		await cut.InvokeAsync(() => cut.Instance.Send("hi"));
		WaitForTurnEnd(cut);

		var writes = ctx.JSInterop.Invocations["B3Chat.setLocal"];
		if (key is null) { Assert.Empty(writes); return; }
		Assert.NotEmpty(writes);
		// Every write stores the harness conversation id under the site key, and the panel reads
		// that key back exactly once.
		Assert.All(writes, w => Assert.Equal([key, WidgetHarness.ConversationID], w.Arguments));
		Assert.Equal([key], ctx.JSInterop.Invocations["B3Chat.getLocal"].Single().Arguments);
	}

	[Theory]
	[InlineData(null, "")]
	[InlineData("Intro\n:::copy Tagline\nFresh bread daily\n:::\nOutro", "prose:Intro | copy[Tagline]:Fresh bread daily | prose:Outro")]
	[InlineData(":::COPY\r\n\r\nLine one\r\n  indented\r\n\r\n:::", "copy[]:Line one\n  indented")]
	[InlineData("```\n:::copy\nkept as code\n:::\n```", "prose:```\n:::copy\nkept as code\n:::\n```")]
	[InlineData(":::copyright 2025", "prose::::copyright 2025")]
	[InlineData("Draft:\n:::copy\nunfinished", "prose:Draft: | copy[]:unfinished")]
	[InlineData("a\n:::copy\n   \n:::\nb", "prose:a\nb")]
	public void CopyFenceParser_splits_copy_blocks_from_prose(string? text, string expected)
	{
		var segments = CopyFenceParser.Parse(text);

		// Each segment is flattened to "copy[title]:text" or "prose:text" so the whole split can
		// be compared as one string.
		Assert.Equal(expected, string.Join(" | ", segments.Select(s => s.IsCopy ? $"copy[{s.Title}]:{s.Text}" : $"prose:{s.Text}")));
	}

	[Theory]
	[InlineData(70, "")]       // fits: unchanged
	[InlineData(90, "")]       // no space: cut mid-word at 69 + ellipsis
	[InlineData(90, "Short ")] // the only space is too early to cut at
	public void QuickPromptText_cuts_long_labels_to_the_limit(int length, string head)
	{
		// The prompt is exactly length characters long: the optional head, followed by 'a's.
		var prompt = head + new string('a', length - head.Length);

		// A 70-character prompt is expected unchanged, so MaxLength is at least 70; a longer one
		// becomes its first 69 characters plus an ellipsis. In "Short " plus 84 'a's, the only
		// space sits at index 5, which is too early to cut at.
		Assert.Equal(length > QuickPromptText.MaxLength ? prompt[..69] + "…" : prompt, QuickPromptText.Shorten(prompt));
	}

	/// <summary>
	/// The first 69 characters end "...mentions ou", so the cut backs up to the space after
	/// "mentions" at index 66 and adds the ellipsis there.
	/// </summary>
	[Fact]
	public void QuickPromptText_cuts_at_a_late_word_break()
		=> Assert.Equal("Write a friendly welcome paragraph for the home page that mentions…",
			QuickPromptText.Shorten("Write a friendly welcome paragraph for the home page that mentions our opening hours"));

	/// <summary>A response body that sends its first events, then stays open until the reader gives up.</summary>
	private sealed class HeldOpenStream(string first) : Stream
	{
		/// <summary>
		/// _first holds the events to send, and _sent counts how many of those bytes have already
		/// been handed to the reader.
		/// </summary>
		private readonly byte[] _first = Encoding.UTF8.GetBytes(first);
		private int _sent;

		public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
		{
			// Once every first byte is out, the read waits with no end until the token is
			// cancelled; Task.Delay then throws TaskCanceledException, and that is how the panel's
			// stop ends the read.
			if (_sent == _first.Length) await Task.Delay(Timeout.Infinite, ct);
			// Copies no more than the caller's buffer holds, so a small buffer receives the events
			// over several reads.
			var n = Math.Min(buffer.Length, _first.Length - _sent);
			_first.AsMemory(_sent, n).CopyTo(buffer);
			_sent += n;
			return n;
		}

		/// <summary>
		/// The array overloads go through the Memory-based read so the sent count stays in one
		/// place.
		/// </summary>
		public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct)
			=> ReadAsync(buffer.AsMemory(offset, count), ct).AsTask();

		public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count, default).Result;
		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => false;
		/// <summary>
		/// The stream cannot seek, so length, position, seeking and writing all throw
		/// NotSupportedException.
		/// </summary>
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();
		public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
	}
}
