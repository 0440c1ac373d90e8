/*
 * Drives the chat panel through bunit against FakeAgentsApi and checks both what it renders and
 * what it sends: adding a catalog block, approving a reply, copying to the clipboard, keeping
 * drafts, the site publish and review flows, and restoring a stored site conversation. Each test
 * registers the routes it needs on the fake API and builds a context with WidgetHarness.Context,
 * or with Reopened, which makes local storage already hold the shop's conversation. It then
 * renders the panel, clicks through Press and checks the markup, the recorded request bodies and
 * the JS interop calls. Held responses keep an answer back so a progress state can be seen.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Agents.Client.Widget;
using TELTATRO.Agents.Client.Widget.Services;
using static TELTATRO.Agents.Client.Tests.WidgetHarness;

namespace TELTATRO.Agents.Client.Tests;

/// <summary>
/// The widget's block catalog, approval, copying, drafts and site-assistant jobs (W11-W16), and the
/// publish and review state changes.
/// </summary>
public class ChatPanelSiteTests
{
	/// <summary>
	/// The create-conversation route and the Done event of the harness both use this id, so checks
	/// on conversationID and on local storage compare against it.
	/// </summary>
	private const string Conv = WidgetHarness.ConversationID;
	/// <summary>
	/// The history that the messages route serves when a test reopens the stored conversation: a
	/// user message, then an assistant message, which W16 expects to see rendered in that order.
	/// </summary>
	private const string History = """[{"role":"user","content":"Make the header blue"},{"role":"assistant","content":"The header is blue now."}]""";

	/// <summary>
	/// Reads one string property of a recorded JSON request body. A null or non-JSON body, or a
	/// missing property, throws and so fails the test; it returns null only for a JSON null.
	/// </summary>
	private static string? Field(string? body, string name)
		=> JsonDocument.Parse(body!).RootElement.GetProperty(name).GetString();

	/// <summary>
	/// The $$ raw string keeps single braces literal and interpolates only {{...}}. For example,
	/// Pending("publish") gives {"hasPending":true,"count":1,"action":"publish"}, a status answer
	/// with one pending change.
	/// </summary>
	private static string Pending(string action) => $$"""{"hasPending":true,"count":1,"action":"{{action}}"}""";

	/// <summary>A site panel as a host page shows it; Business persona where asked.</summary>
	private static IRenderedComponent<ChatPanelView> RenderSite(BunitContext ctx, bool business)
		=> ctx.Render<ChatPanelView>(p => p
			.Add(x => x.HostApp, "shop")
			.Add(x => x.EnablePublishActions, true)
			.Add(x => x.Persona, business ? "Business" : null));

	/// <summary>The host's context, with the shop's conversation kept in local storage.</summary>
	private static BunitContext Reopened(FakeAgentsApi api)
	{
		// The history for the stored conversation, which the panel fetches once it finds the
		// conversation id in local storage.
		api.Json($"GET api/conversations/{Conv}/messages", History);
		var ctx = WidgetHarness.Context(api);
		// The panel reads its site conversation id under this key. Answering Conv makes it load
		// History and ask the site status for that conversation instead of starting empty.
		ctx.JSInterop.Setup<string>("B3Chat.getLocal", "b3chat:site:shop:conv").SetResult(Conv);
		return ctx;
	}

	/// <summary>
	/// Clicks the button once it shows; the task ends when its handler has (the panel renders from
	/// other threads too, so a bare Click may return before the handler ran).
	/// </summary>
	private static Task Press(IRenderedComponent<ChatPanelView> cut, string selector)
		=> cut.WaitForElement(selector).ClickAsync(new MouseEventArgs());

	/// <summary>An answer held back until the test opens the gate, so the in-between state shows.</summary>
	private static Func<HttpResponseMessage> Held(TaskCompletionSource gate, HttpStatusCode status, string json)
		=> () => new HttpResponseMessage(status) { Content = new HeldContent(gate.Task, json) };

	/// <summary>
	/// Response content whose bytes are written only after the gate completes, so whoever reads the
	/// response waits until the test releases it.
	/// </summary>
	private sealed class HeldContent(Task gate, string json) : HttpContent
	{
		protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context)
		{
			// Holds the reader here until the test calls gate.SetResult().
			await gate;
			await stream.WriteAsync(Encoding.UTF8.GetBytes(json));
		}

		/// <summary>
		/// The length is reported as unknown, so no Content-Length is set and the body exists only
		/// once SerializeToStreamAsync runs.
		/// </summary>
		protected override bool TryComputeLength(out long length) { length = 0; return false; }
	}

	// ---- W11 ----

	[Fact]
	public async Task Adding_a_catalog_block_sends_it_with_its_skill_body_as_system_context()
	{
		// The catalog lists one block tied to the forms skill, and the stream route answers the
		// message that adding it sends.
		var api = new FakeAgentsApi()
			.Json("GET api/prompt-blocks", """[{"code":"contact-form","friendlyName":"Contact form","description":"A form visitors fill in.","skillCode":"forms","price":"$5 / month"}]""")
			.Stream(StreamRoute, Text("Added."), Done);
		// Set directly rather than through Json, because the skill body is plain text and not
		// JSON.
		api.Routes["GET api/skills/forms/body"] = () => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Build the form with three fields.") };
		using var ctx = WidgetHarness.Context(api);
		var cut = ctx.Render<ChatPanelView>();

		// Opening the catalog lists the block with its friendly name. The add button then fetches
		// the skill body before the message goes out.
		await Press(cut, ".b3chat-blocks-btn");
		Assert.Equal("Contact form", cut.Find(".b3chat-block-item .b3chat-block-name").TextContent);
		await Press(cut, ".b3chat-block-add-btn");

		// Retries until exactly one stream request is recorded. A second request would mean the
		// block was sent twice.
		cut.WaitForAssertion(() => Assert.Single(api.BodiesOf(StreamRoute)));
		var body = api.BodiesOf(StreamRoute).Single();
		// The user message is built from the block's friendly name and its description. The skill
		// body and the quoted skill code travel only in extraSystemContext.
		Assert.Equal("Add the \"Contact form\" block: A form visitors fill in.", Field(body, "userMessage"));
		Assert.Contains("Build the form with three fields.", Field(body, "extraSystemContext"));
		Assert.Contains("\"forms\"", Field(body, "extraSystemContext"));
		cut.WaitForAssertion(() => Assert.Contains("Added.", cut.Find(".b3chat-msg.assistant").TextContent));
	}

	// ---- W12 ----

	[Fact]
	public async Task A_reply_asking_for_approval_offers_Approve_This_which_sends_the_approval()
	{
		// The reply asks whether to go ahead. Before any reply, the Business panel shows no
		// approve button.
		var api = new FakeAgentsApi().Stream(StreamRoute, Text("I can make the header blue. Shall I go ahead?"), Done);
		using var ctx = WidgetHarness.Context(api);
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.Persona, "Business"));
		Assert.Empty(cut.FindAll(".b3chat-approve-btn"));

		// Component methods are called on the renderer's dispatcher, hence InvokeAsync.
		await cut.InvokeAsync(() => cut.Instance.Send("Make the header blue"));
		await Press(cut, ".b3chat-approve-btn");

		// Approving starts a second turn on the same stream route, and its user message is the
		// fixed approval text.
		cut.WaitForAssertion(() => Assert.Equal(2, api.BodiesOf(StreamRoute).Count()));
		Assert.Equal("Yes, go ahead.", Field(api.BodiesOf(StreamRoute).Last(), "userMessage"));
	}

	// ---- W13 ----

	[Fact]
	public async Task Copy_buttons_put_the_transcript_and_a_copy_block_on_the_clipboard()
	{
		// The reply holds a :::copy block titled Tagline, so its inner line is a copy target apart
		// from the whole transcript.
		var api = new FakeAgentsApi().Stream(StreamRoute, Text("Here it is:\n:::copy Tagline\nFresh bread daily\n:::"), Done);
		using var ctx = WidgetHarness.Context(api);
		// The matcher accepts any arguments, so every clipboard call answers true and is recorded
		// in copy.Invocations.
		var copy = ctx.JSInterop.Setup<bool>("B3Chat.copyToClipboard", _ => true);
		copy.SetResult(true);
		var cut = ctx.Render<ChatPanelView>();
		await cut.InvokeAsync(() => cut.Instance.Send("Write a tagline"));

		// The block's own copy action copies only the block's body and then shows Copied.
		await Press(cut, ".b3chat-copyable .b3chat-copy-action");
		Assert.Equal("Copied", cut.Find(".b3chat-copy-ok").TextContent);
		await Press(cut, ".b3chat-copy-btn");

		Assert.Contains("copied", cut.Find(".b3chat-copy-btn").ClassName);
		// Both clipboard calls, in order. The block body comes first. The transcript comes second:
		// each message is a role label line followed by its content, messages are separated by a
		// blank line, and the assistant text keeps its :::copy markup.
		Assert.Equal(new object?[] { "Fresh bread daily", "You:\nWrite a tagline\n\nAssistant:\nHere it is:\n:::copy Tagline\nFresh bread daily\n:::" },
			copy.Invocations.Select(i => i.Arguments[0]));
	}

	// ---- W14 ----

	[Fact]
	public void A_typed_draft_is_kept_and_put_back_when_a_panel_with_the_same_key_opens()
	{
		// The context runs JS interop in loose mode, so the draft and textarea calls get default
		// answers and the text is carried only by the draft store.
		using var ctx = WidgetHarness.Context(new FakeAgentsApi());
		var first = ctx.Render<ChatPanelView>(p => p.Add(x => x.DraftKey, "page-7"));

		// Stands in for the browser reporting typed text; the panel keeps it under its DraftKey.
		first.Instance.JsDraftChanged("Change the opening hours to");
		// The first panel is disposed before the second renders, which shows that the draft
		// outlives the component and lives in the IChatDraftStore service.
		first.Dispose();
		ctx.Render<ChatPanelView>(p => p.Add(x => x.DraftKey, "page-7"));

		Assert.Equal("Change the opening hours to", ctx.Services.GetRequiredService<IChatDraftStore>().Get("page-7"));
		// The second panel writes the kept draft back into its textarea through JS. Argument 1 is
		// the text.
		var restore = ctx.JSInterop.VerifyInvoke("B3Chat.setTextareaValue");
		Assert.Equal("Change the opening hours to", restore.Arguments[1]);
	}

	// ---- W15 ----

	[Fact]
	public async Task Reopening_with_pending_changes_shows_the_review_card_and_Work_on_it_returns_to_the_chat()
	{
		// The status reports a pending publish for the stored conversation, and the Business panel
		// opens on the review card with its three choices.
		var api = new FakeAgentsApi().Json("GET api/site-assistant/status", Pending("publish"));
		using var ctx = Reopened(api);
		var cut = RenderSite(ctx, business: true);

		cut.WaitForAssertion(() => Assert.Contains("How does it look?", cut.Find(".b3chat-review-card").TextContent));
		Assert.Equal(new[] { "Commit", "Work on it", "Revert" }, cut.FindAll(".b3chat-review-btn-title").Select(e => e.TextContent));
		// The status request names the conversation that Reopened placed in local storage.
		Assert.Contains("convID=" + Conv, api.Sent.Single(s => s.Route == "GET api/site-assistant/status").Query);

		// Work on it only hides the card. The input and the discard button come back, and no
		// site-assistant POST is made.
		await Press(cut, ".b3chat-review-work");

		Assert.Empty(cut.FindAll(".b3chat-review-card"));
		cut.Find(".b3chat-input");
		cut.Find(".b3chat-discard-btn");
		Assert.DoesNotContain(api.Sent, s => s.Route.StartsWith("POST api/site-assistant"));
	}

	[Fact]
	public async Task Discard_changes_after_a_turn_reverts_the_site_and_offers_Refresh_page()
	{
		// After the turn, the status reports a pending refresh, and the discard button is offered
		// then.
		var api = new FakeAgentsApi()
			.Stream(StreamRoute, Text("I changed the footer."), Done)
			.Json("GET api/site-assistant/status", Pending("refresh"))
			.Json("POST api/site-assistant/cancel-changes", """{"message":"Changes thrown away."}""");
		using var ctx = WidgetHarness.Context(api);
		var cut = RenderSite(ctx, business: true);
		// Before any turn there is nothing to discard.
		Assert.Empty(cut.FindAll(".b3chat-discard-btn"));

		await cut.InvokeAsync(() => cut.Instance.Send("Change the footer"));
		await Press(cut, ".b3chat-discard-btn");
		Assert.Contains("Discard the changes the assistant made?", cut.Find(".b3chat-publish-confirm").TextContent);
		// Confirming posts cancel-changes with the conversation id. The post-revert bar's button
		// then calls B3Chat.hardReload.
		await Press(cut, ".b3chat-cancel-go");
		await Press(cut, ".b3chat-postrevert-bar .b3chat-publish-btn");

		Assert.Equal(Conv, Field(api.BodiesOf("POST api/site-assistant/cancel-changes").Single(), "conversationID"));
		// The revert also clears the messages on display.
		Assert.Empty(cut.FindAll(".b3chat-msg"));
		ctx.JSInterop.VerifyInvoke("B3Chat.hardReload");
	}

	[Fact]
	public async Task A_file_write_polls_for_the_reload_then_Publish_and_Looks_good_finish_it()
	{
		// The stream reports a successful write_file tool result. The status then reports a
		// publish, and reload-status answers restarted.
		var api = new FakeAgentsApi()
			.Stream(StreamRoute, """{"type":"tool_start","toolName":"write_file"}""",
				"""{"type":"tool_result","toolName":"write_file","success":true}""", Text("Updated index.html."), Done)
			.Json("GET api/site-assistant/status", Pending("publish"))
			.Json("GET api/site-assistant/reload-status", """{"status":"restarted"}""")
			.Json("POST api/site-assistant/publish", """{"message":"Published."}""")
			.Json("POST api/site-assistant/dismiss", """{"message":"Done."}""");
		using var ctx = WidgetHarness.Context(api);
		var cut = RenderSite(ctx, business: false);

		await cut.InvokeAsync(() => cut.Instance.Send("Edit index.html"));
		// The bar first shows the checking text, then the restarted text once a reload-status poll
		// has answered; the 5 s limit gives the poll time to run.
		cut.WaitForAssertion(() => Assert.Contains("Checking if hot-reloaded", cut.Find(".b3chat-publish-bar").TextContent));
		cut.WaitForAssertion(() => Assert.Contains("Auto-restarted by watch", cut.Find(".b3chat-publish-bar").TextContent), TimeSpan.FromSeconds(5));
		// The query names the host app and then since; the value of since is not checked.
		Assert.StartsWith("?hostApp=shop&since=", api.Sent.First(s => s.Route == "GET api/site-assistant/reload-status").Query);

		await Press(cut, ".b3chat-publish-cancel"); // Force restart
		await Press(cut, ".b3chat-publish-go");     // Yes, publish
		// With reload status restarted, confirming shows Restart triggered. instead of the
		// server's Published. message.
		Assert.Contains("Restart triggered.", cut.Find(".b3chat-publish-result.success").TextContent);
		await Press(cut, ".b3chat-publish-go");     // Looks good

		// Looks good posts dismiss with the host app and closes the publish bar.
		Assert.Empty(cut.FindAll(".b3chat-publish-bar"));
		Assert.Equal(Conv, Field(api.BodiesOf("POST api/site-assistant/publish").Single(), "conversationID"));
		Assert.Equal("shop", Field(api.BodiesOf("POST api/site-assistant/dismiss").Single(), "hostApp"));
	}

	// ---- W16 ----

	[Fact]
	public async Task The_site_conversation_is_kept_and_restored_when_the_panel_reopens()
	{
		// The first context stores the conversation id after the turn. A fresh context through
		// Reopened then shows what was stored.
		var api = new FakeAgentsApi().Stream(StreamRoute, Text("The header is blue now."), Done);
		using (var ctx = WidgetHarness.Context(api))
		{
			var first = RenderSite(ctx, business: false);
			await first.InvokeAsync(() => first.Instance.Send("Make the header blue"));
			// setLocal gets the same key that Reopened's getLocal answers, and the id from the
			// Done event.
			first.WaitForAssertion(() => Assert.Equal(new object?[] { "b3chat:site:shop:conv", Conv }, ctx.JSInterop.VerifyInvoke("B3Chat.setLocal").Arguments));
		}

		// Only the fake API is shared with the first context, so the reopened messages can come
		// only from the history route.
		using var reopened = Reopened(api);
		var cut = RenderSite(reopened, business: false);

		cut.WaitForAssertion(() => Assert.Equal(new[] { "Make the header blue", "The header is blue now." },
			cut.FindAll(".b3chat-msg").Select(e => e.TextContent.Trim())));
	}

	// ---- Rules: publish and review state changes ----

	[Theory]
	[InlineData(HttpStatusCode.OK, "Restart triggered.", ".b3chat-publish-result.success")]
	[InlineData(HttpStatusCode.InternalServerError, "HTTP 500", ".b3chat-publish-result.error")]
	public async Task Publish_goes_from_confirming_through_publishing_to_deployed_or_error(HttpStatusCode status, string shown, string result)
	{
		// Holds the publish response so that the progress text can be checked before the outcome.
		var gate = new TaskCompletionSource();
		var api = new FakeAgentsApi().Json("GET api/site-assistant/status", Pending("publish"));
		// Both rows return the same body. On 500 the panel shows HTTP 500 instead of the message.
		api.Routes["POST api/site-assistant/publish"] = Held(gate, status, """{"message":"Published."}""");
		using var ctx = Reopened(api);
		var cut = RenderSite(ctx, business: false);

		// The publish action first asks for confirmation. Not yet goes back to the action, which
		// is then pressed again.
		await Press(cut, ".b3chat-publish-action");
		Assert.Contains("Publish your changes?", cut.Find(".b3chat-publish-confirm").TextContent);
		await Press(cut, ".b3chat-publish-cancel"); // Not yet
		await Press(cut, ".b3chat-publish-action");
		// Not awaited yet: the click's handler waits on the held response, so this task completes
		// only after the gate opens.
		var publishing = Press(cut, ".b3chat-publish-go");
		cut.WaitForAssertion(() => Assert.Contains("Publishing your changes…", cut.Find(".b3chat-publish-progress").TextContent));
		gate.SetResult();
		await publishing;

		Assert.Contains(shown, cut.Find(result).TextContent);
		// After an error, OK dismisses the result and the publish action shows again.
		if (status != HttpStatusCode.OK)
		{
			await Press(cut, ".b3chat-publish-dismiss"); // OK
			cut.Find(".b3chat-publish-action");
		}
	}

	/// <summary>
	/// The rows cover a commit that succeeds, a commit that fails with 502, and a revert that
	/// succeeds. Each holds its POST until the progress text inside the review card has been seen.
	/// </summary>
	[Theory]
	[InlineData(".b3chat-review-commit", ".b3chat-commit-go", "Saving your change…", "commit-changes", HttpStatusCode.OK)]
	[InlineData(".b3chat-review-commit", ".b3chat-commit-go", "Saving your change…", "commit-changes", HttpStatusCode.BadGateway)]
	[InlineData(".b3chat-review-revert", ".b3chat-cancel-go", "Reverting your site…", "cancel-changes", HttpStatusCode.OK)]
	public async Task Review_actions_go_from_confirming_through_working_to_done_or_error(string choice, string go, string progress, string action, HttpStatusCode status)
	{
		var gate = new TaskCompletionSource();
		var api = new FakeAgentsApi().Json("GET api/site-assistant/status", Pending("publish"));
		api.Routes["POST api/site-assistant/" + action] = Held(gate, status, """{"message":"All set."}""");
		using var ctx = Reopened(api);
		var cut = RenderSite(ctx, business: true);

		await Press(cut, choice);
		await Press(cut, ".b3chat-publish-cancel"); // Not yet / Keep it
		await Press(cut, choice);
		// Left pending because its handler waits on the held response until the gate opens.
		var working = Press(cut, go);
		cut.WaitForAssertion(() => Assert.Contains(progress, cut.Find(".b3chat-review-card .b3chat-publish-progress").TextContent));
		gate.SetResult();
		await working;

		// A failure shows HTTP 502 inside the card. OK then returns to the card with the same
		// choice available.
		if (status != HttpStatusCode.OK)
		{
			Assert.Contains("HTTP 502", cut.Find(".b3chat-review-card .b3chat-publish-result.error").TextContent);
			await Press(cut, ".b3chat-publish-dismiss"); // OK
			cut.Find(choice);
			return;
		}
		// Done ends the review: the conversation is cleared, and a revert offers to publish the restored site.
		Assert.Empty(cut.FindAll(".b3chat-review-card"));
		Assert.Empty(cut.FindAll(".b3chat-msg"));
		// Ending the review also removes the stored conversation id from local storage.
		ctx.JSInterop.VerifyInvoke("B3Chat.removeLocal");
		// Only the revert row leaves a post-revert bar with one publish action; the commit row
		// leaves none.
		Assert.Equal(action == "cancel-changes", cut.FindAll(".b3chat-postrevert-bar .b3chat-publish-action").Count == 1);
	}
}
