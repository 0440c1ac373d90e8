/*
 * Tests ChatPanelView's error display, its use of chat clients that a host supplies, its layout
 * options and the calls a host makes, plus the attachment rules in ChatAttachmentIntake and
 * AttachmentProblemText. FakeChat acts as the client: it keeps its own transcript and turns each
 * send into a channel of events that is either filled and completed at once or left open until
 * Finish. Each subclass adds one optional capability (rename, attachments, retry, resume), and the
 * panel is expected to find it on the client it is given. A fake is either registered through
 * Host, which uses AddB3AgentChatClient, or passed as the AgentChatClient parameter. The remaining
 * tests use WidgetHarness with a FakeAgentsApi, or test the intake classes on their own.
 */
using System.Text;
using System.Threading.Channels;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Agents.Client.Widget;
using TELTATRO.Agents.Client.Widget.Attachments;
using TELTATRO.Agents.Client.Widget.Models;
using TELTATRO.Agents.Client.Widget.Services;
using TELTATRO.Agents.Core;
using ChatMessage = TELTATRO.Agents.Client.Widget.Models.ChatMessage;
using static TELTATRO.Agents.Client.Tests.WidgetHarness;

namespace TELTATRO.Agents.Client.Tests;

/// <summary>
/// Tests are grouped by the W17–W20 headings below, with the attachment rules at the end.
/// </summary>
public class ChatPanelHostTests
{
	/// <summary>
	/// A chat client a host supplies: each send records its text and answers with Reply's events at once,
	/// or, with Hold, leaves the turn running until Finish. Capabilities under test come from subclasses.
	/// </summary>
	private class FakeChat : IAgentChatClient
	{
		/// <summary>
		/// Texts in the order they were sent; its count after each send is the turn number handed
		/// to Reply, starting at 1.
		/// </summary>
		public readonly List<string> Sends = new();
		public Func<int, ChatStreamEvent[]> Reply = n => [Text("Reply " + n)];
		public bool Hold;
		/// <summary>
		/// The channel for the latest turn, replaced on every send; Finish completes it, and the
		/// resume test fills it by hand.
		/// </summary>
		public Channel<ChatStreamEvent>? Running;

		/// <summary>
		/// The panel draws messages from this list, which is why the layout test can seed it before
		/// rendering.
		/// </summary>
		public List<ChatMessage> DisplayMessages { get; } = new();
		public bool IsStreaming { get; set; }
		public string CurrentStatus => "";
		public bool IsConfigured => true;
		/// <summary>
		/// The rename test expects the shown conversation to be c1.
		/// </summary>
		public string CurrentConversationID { get; set; } = "c1";

		public static ChatStreamEvent Text(string text) => new() { Type = ChatStreamEventType.Text, Content = text };

		public ChannelReader<ChatStreamEvent> SendMessage(string userMessage, string? model = null, IEnumerable<string>? skillIDs = null,
			string? hostApp = null, bool lockModel = false, string? persona = null, string? currentRoute = null, string? routeLabel = null,
			string? extraSystemContext = null, string? provider = null, string? voiceCode = null, CancellationToken cancellationToken = default)
		{
			Sends.Add(userMessage);
			DisplayMessages.Add(new ChatMessage { Role = "user", Content = userMessage });
			Running = Channel.CreateUnbounded<ChatStreamEvent>();
			// A held turn returns a reader with no events that is never completed, so the panel
			// stays in a running turn until Finish is called.
			if (Hold) { IsStreaming = true; return Running.Reader; }
			var events = Reply(Sends.Count);
			// All text events are joined into one assistant message, and an empty join adds none,
			// so an error-only reply leaves just the user message in the transcript.
			var text = string.Concat(events.Where(e => e.Type == ChatStreamEventType.Text).Select(e => e.Content));
			if (text.Length > 0) DisplayMessages.Add(new ChatMessage { Role = "assistant", Content = text });
			// An unbounded channel accepts every TryWrite, and completing it straight away lets
			// the panel read the whole reply and then see the end.
			foreach (var e in events) Running.Writer.TryWrite(e);
			Running.Writer.Complete();
			return Running.Reader;
		}

		/// <summary>Ends the running turn with the given reply.</summary>
		public void Finish(string reply)
		{
			// The reply is added and streaming cleared before the channel completes, so when the
			// panel sees the end, the final message is already in the transcript; Running must
			// have been set by a send or by the test.
			DisplayMessages.Add(new ChatMessage { Role = "assistant", Content = reply });
			IsStreaming = false;
			Running!.Writer.Complete();
		}

		/// <summary>
		/// The remaining members answer with empty lists or fixed values, such as "c2" for a new
		/// conversation and null for the default model; SetConversation only changes the id.
		/// </summary>
		public Task<List<ConversationInfo>> ListConversations(CancellationToken ct = default) => Task.FromResult(new List<ConversationInfo>());
		public Task<string?> CreateConversation(CancellationToken ct = default) => Task.FromResult<string?>("c2");
		public Task<List<ChatMessage>?> LoadConversation(string conversationID, CancellationToken ct = default) => Task.FromResult<List<ChatMessage>?>(new());
		public Task DeleteConversation(string conversationID, CancellationToken ct = default) => Task.CompletedTask;
		public Task<List<ModelInfo>> LoadModels(CancellationToken ct = default) => Task.FromResult(new List<ModelInfo>());
		public Task<string?> GetDefaultModel(CancellationToken ct = default) => Task.FromResult<string?>(null);
		public Task<List<SkillInfo>> LoadSkills(CancellationToken ct = default) => Task.FromResult(new List<SkillInfo>());
		public Task<List<VoiceInfo>> LoadVoices(string codesCsv, CancellationToken ct = default) => Task.FromResult(new List<VoiceInfo>());
		public void ClearHistory() => DisplayMessages.Clear();
		public void SetConversation(string conversationID, List<ChatMessage> messages) => CurrentConversationID = conversationID;
		public void Dispose() { }
	}

	private sealed class RenamingChat : FakeChat, IRenamingChatClient
	{
		public readonly List<(string ID, string Name)> Renames = new();
		public bool CanRenameConversations => true;
		public Task<string?> UserTitleOf(string conversationID, CancellationToken ct = default) => Task.FromResult<string?>(null);
		public Task RenameConversation(string conversationID, string name, CancellationToken ct = default)
		{
			// Each rename is recorded as an id and name pair so the test can check the exact call.
			Renames.Add((conversationID, name));
			return Task.CompletedTask;
		}
		public Task RestoreAutomaticTitle(string conversationID, CancellationToken ct = default) => Task.CompletedTask;
	}

	private sealed class AttachingChat : FakeChat, IAttachmentReceivingChatClient
	{
		public readonly List<StoreAttachmentsRequest> Stored = new();
		public Task<IReadOnlyList<string>> StoreAttachmentsForNextTurn(StoreAttachmentsRequest request, CancellationToken token)
		{
			Stored.Add(request);
			// Whatever the request, the client answers with the single reference ref-1.
			return Task.FromResult<IReadOnlyList<string>>(["ref-1"]);
		}
	}

	private sealed class RetryingChat : FakeChat, IChatTurnRetry
	{
		public readonly List<ChatMessage> TakenBack = new();
		public void TakeBackFailedTurn(IReadOnlyCollection<ChatMessage> turnMessages)
		{
			TakenBack.AddRange(turnMessages);
			// Removes the messages handed back from the transcript, as a client would when the
			// panel takes back a failed turn.
			DisplayMessages.RemoveAll(turnMessages.Contains);
		}
	}

	private sealed class ResumableChat : FakeChat, IResumableChatClient, IRunningTurnNotifier
	{
		public ChannelReader<ChatStreamEvent>? Slot;
		public event Action? RunningTurnAvailable;
		/// <summary>
		/// Interlocked.Exchange hands over the parked reader and empties the slot in one step, so a
		/// second take returns null.
		/// </summary>
		public ChannelReader<ChatStreamEvent>? TakeRunningTurn() => Interlocked.Exchange(ref Slot, null);
		public void Announce() => RunningTurnAvailable?.Invoke();
	}


	/// <summary>A context wired as a host that supplies its own client through AddB3AgentChatClient.</summary>
	private static BunitContext Host(FakeChat chat)
	{
		var ctx = new BunitContext();
		// In loose mode, JS calls that have not been set up return default values instead of
		// failing the render.
		ctx.JSInterop.Mode = JSRuntimeMode.Loose;
		// The factory returns the test's own instance, so the test can read what the panel sent to
		// it.
		ctx.Services.AddB3AgentChatClient(_ => chat);
		return ctx;
	}

	// ---- W17 Errors ----

	[Fact]
	public async Task Failed_turn_shows_its_error_block()
	{
		// The stream sends partial text and then an error event with no Done, so the turn ends as
		// a failure.
		var api = new FakeAgentsApi().Stream(StreamRoute, """{"type":"text","text":"Par"}""", """{"type":"error","message":"Model overloaded"}""");
		using var ctx = WidgetHarness.Context(api);
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.Title, "Coder"));

		await cut.InvokeAsync(() => cut.Instance.Send("hi"));

		cut.WaitForAssertion(() =>
		{
			var block = cut.Find(".b3chat-error-block");
			// The block's heading uses the panel's Title parameter, and data-chat-error marks the
			// error as final.
			Assert.Contains("Coder stopped with an error", block.TextContent);
			Assert.Equal("Model overloaded", block.QuerySelector(".b3chat-error-text")!.TextContent);
			Assert.Equal("final", block.GetAttribute("data-chat-error"));
		});
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void Load_failure_banner_offers_retry_when_retryable(bool retryable)
	{
		using var ctx = WidgetHarness.Context(new FakeAgentsApi());
		var retries = 0;
		var cut = ctx.Render<ChatPanelView>(p => p
			.Add(x => x.LoadFailure, new ChatLoadFailure("Chats could not load", "The server did not answer.", retryable))
			.Add(x => x.OnRetryLoad, () => retries++));

		var banner = cut.Find(".b3chat-error-block[role=alert]");
		Assert.Contains("Chats could not load", banner.TextContent);
		// The retry button appears only for a retryable failure, and clicking it calls OnRetryLoad
		// once.
		Assert.Equal(retryable ? 1 : 0, cut.FindAll(".b3chat-error-retry").Count);
		if (retryable) cut.Find(".b3chat-error-retry").Click();
		Assert.Equal(retryable ? 1 : 0, retries);
	}

	// ---- W18 Clients the host supplies ----

	[Fact]
	public void Renames_the_shown_conversation_through_the_host_client()
	{
		var chat = new RenamingChat();
		using var ctx = WidgetHarness.Context(new FakeAgentsApi());
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.AgentChatClient, chat));

		cut.Find(".b3chat-rename-current").Click();
		// The name is typed with surrounding spaces; both the header and the recorded rename
		// expect it trimmed to "Plans", and the rename bar closes after saving.
		cut.Find(".b3chat-rename-bar .b3chat-rename-input").Input("  Plans ");
		cut.Find(".b3chat-rename-save").Click();

		cut.WaitForAssertion(() => Assert.Equal("Plans", cut.Find(".b3chat-chat-name").TextContent));
		Assert.Equal([("c1", "Plans")], chat.Renames);
		Assert.Empty(cut.FindAll(".b3chat-rename-bar"));
	}

	[Fact]
	public async Task Attached_file_is_assembled_and_handed_to_the_client_before_the_send()
	{
		var chat = new AttachingChat();
		using var ctx = Host(chat);
		ctx.JSInterop.Setup<string>("B3Chat.getTextareaValue", _ => true).SetResult("see file");
		var cut = ctx.Render<ChatPanelView>();
		var view = cut.Instance;

		await cut.InvokeAsync(() =>
		{
			// A file arrives in the order StartAttaching, BeginAttachment with its declared size,
			// base64 chunks by index, then CompleteAttachment with the chunk count; the chunks of
			// 3 and 2 bytes match the declared 5.
			view.StartAttaching();
			var id = view.BeginAttachment("notes.txt", "text/plain", 5, null);
			view.AppendAttachmentChunk(id, 0, Convert.ToBase64String("hel"u8.ToArray()));
			view.AppendAttachmentChunk(id, 1, Convert.ToBase64String("lo"u8.ToArray()));
			view.CompleteAttachment(id, 2);
		});
		Assert.Equal("notes.txt", cut.Find(".b3chat-attachment[data-state=ready] .b3chat-attachment-name").TextContent);

		cut.Find(".b3chat-send-btn").Click();

		cut.WaitForAssertion(() => Assert.Equal(["see file"], chat.Sends));
		// The send hands the client one request holding one draft whose bytes are the joined
		// chunks, and the attachment strip is emptied afterwards.
		var draft = Assert.Single(Assert.Single(chat.Stored).Drafts);
		Assert.Equal(("notes.txt", "hello", "text/plain"), (draft.FileName, Encoding.UTF8.GetString(draft.Bytes), draft.MediaType));
		Assert.Empty(cut.FindAll(".b3chat-attachment"));
	}

	[Fact]
	public async Task Retry_takes_the_failed_turn_back_and_sends_it_again()
	{
		var chat = new RetryingChat();
		// The first turn fails with a retryable error and the second answers normally.
		chat.Reply = n => n == 1
			? [new ChatStreamEvent { Type = ChatStreamEventType.Error, ErrorMessage = "Timed out", IsRetryable = true }]
			: [FakeChat.Text("Answer")];
		using var ctx = Host(chat);
		var cut = ctx.Render<ChatPanelView>();

		await cut.InvokeAsync(() => cut.Instance.Send("hi"));
		cut.WaitForElement(".b3chat-error-retry").Click();

		cut.WaitForAssertion(() => Assert.Contains("Answer", cut.Find(".b3chat-msg.assistant").TextContent));
		Assert.Equal(["hi", "hi"], chat.Sends);
		// The failed turn had no assistant text, so only the user's "hi" is taken back before it
		// is sent again.
		Assert.Equal("hi", Assert.Single(chat.TakenBack).Content);
		Assert.Empty(cut.FindAll(".b3chat-error-block"));
	}

	[Fact]
	public async Task Announced_running_turn_is_taken_and_followed()
	{
		var chat = new ResumableChat();
		using var ctx = Host(chat);
		var cut = ctx.Render<ChatPanelView>();

		await cut.InvokeAsync(() =>
		{
			// Simulates a turn started elsewhere: the channel holds partial text and stays open,
			// and the reader waits in Slot until Announce raises RunningTurnAvailable for the
			// panel to take it.
			chat.Running = Channel.CreateUnbounded<ChatStreamEvent>();
			chat.Running.Writer.TryWrite(FakeChat.Text("Half way"));
			chat.IsStreaming = true;
			chat.Slot = chat.Running.Reader;
			chat.Announce();
		});
		cut.WaitForAssertion(() => Assert.Contains("Half way", cut.Find(".b3chat-msg.assistant").TextContent));
		// The transcript has no assistant entry yet, so "Half way" can only come from the taken
		// stream, and the cursor shows that the turn is still running.
		Assert.NotNull(cut.Find(".b3chat-cursor"));

		// Finish adds the final message and completes the channel, after which the cursor must
		// disappear.
		await cut.InvokeAsync(() => chat.Finish("All done"));

		cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".b3chat-cursor")));
		Assert.Contains("All done", cut.Find(".b3chat-msg.assistant").TextContent);
	}

	// ---- W19 Layout ----

	[Fact]
	public void Sidebar_and_right_panel_toggle_and_the_overlay_closes_both()
	{
		using var ctx = WidgetHarness.Context(new FakeAgentsApi());
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.Mode, ChatPanelMode.FullPage));
		// Full page starts with the sidebar collapsed and the right panel open.
		Assert.Contains("collapsed", cut.Find(".b3chat-sidebar").ClassList);
		Assert.Contains("open", cut.Find(".b3chat-right-panel").ClassList);

		cut.Find(".b3chat-main-header .b3chat-btn-toggle").Click();
		cut.Find(".b3chat-panel-toggle").Click();
		Assert.DoesNotContain("collapsed", cut.Find(".b3chat-sidebar").ClassList);
		Assert.Contains("active", cut.Find(".b3chat-overlay").ClassList);
		Assert.DoesNotContain("open", cut.Find(".b3chat-right-panel").ClassList);

		// The right panel is reopened before the overlay is clicked, so that one click is shown to
		// close both panels.
		cut.Find(".b3chat-panel-toggle").Click();
		cut.Find(".b3chat-overlay").Click();
		Assert.Contains("collapsed", cut.Find(".b3chat-sidebar").ClassList);
		Assert.DoesNotContain("active", cut.Find(".b3chat-overlay").ClassList);
		Assert.DoesNotContain("open", cut.Find(".b3chat-right-panel").ClassList);
	}

	[Theory]
	[InlineData(ChatMessageLayout.Bubble, "div.b3chat-msg.user", "div.b3chat-msg.assistant")]
	[InlineData(ChatMessageLayout.Transcript, "article.b3chat-from-user .b3chat-user-text", "article.b3chat-from-assistant")]
	public void Message_layout_draws_bubbles_or_a_transcript(ChatMessageLayout layout, string user, string assistant)
	{
		var chat = new FakeChat();
		// The messages are seeded before rendering so that they appear on the first render.
		chat.DisplayMessages.AddRange([new ChatMessage { Role = "user", Content = "hi" }, new ChatMessage { Role = "assistant", Content = "hello" }]);
		using var ctx = Host(chat);
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.MessageLayout, layout));

		Assert.Contains("hi", cut.Find(user).TextContent);
		Assert.Contains("hello", cut.Find(assistant).TextContent);
		Assert.Equal(layout == ChatMessageLayout.Transcript, cut.Find(".b3chat").ClassList.Contains("b3chat-layout-transcript"));
	}

	[Theory]
	[InlineData(ChatIconSet.Font, "i.bi.bi-chat-dots", "i.bi-send-fill")]
	[InlineData(ChatIconSet.Inline, "svg.b3chat-icon", "svg.b3chat-icon")]
	public void Icon_set_draws_font_glyphs_or_inline_svg(ChatIconSet set, string emptyIcon, string sendIcon)
	{
		using var ctx = WidgetHarness.Context(new FakeAgentsApi());
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.IconSet, set));

		Assert.Single(cut.FindAll(".b3chat-empty-state " + emptyIcon));
		Assert.Single(cut.FindAll(".b3chat-send-btn " + sendIcon));
	}

	[Fact]
	public void Theme_names_the_root_class()
	{
		using var ctx = WidgetHarness.Context(new FakeAgentsApi());
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.Theme, "dark"));

		Assert.Contains("b3chat-theme-dark", cut.Find(".b3chat").ClassList);
	}

	// ---- W20 What the host calls ----

	[Fact]
	public async Task Send_starts_a_turn_only_while_CanSend()
	{
		// Holding keeps the first turn running, so the later send is made while CanSend is false.
		var chat = new FakeChat { Hold = true };
		using var ctx = Host(chat);
		var cut = ctx.Render<ChatPanelView>();
		Assert.True(cut.Instance.CanSend);

		// Text that is only whitespace starts no turn, and "again" is dropped while "hi" is still
		// running, so only "hi" reaches the client.
		await cut.InvokeAsync(() => cut.Instance.Send("   "));
		await cut.InvokeAsync(() => cut.Instance.Send("hi"));
		Assert.False(cut.Instance.CanSend);
		await cut.InvokeAsync(() => cut.Instance.Send("again"));
		Assert.Equal(["hi"], chat.Sends);

		await cut.InvokeAsync(() => chat.Finish("Hello"));
		cut.WaitForAssertion(() =>
		{
			Assert.True(cut.Instance.CanSend);
			Assert.Contains("Hello", cut.Find(".b3chat-msg.assistant").TextContent);
		});
	}

	[Theory]
	[InlineData(Done, "Finished", "Succeeded")]
	[InlineData("""{"type":"error","message":"boom"}""", "Failed", "Failed")]
	public async Task Turn_callbacks_report_each_step_in_order(string lastEvent, string end, string outcome)
	{
		var api = new FakeAgentsApi().Stream(StreamRoute, """{"type":"text","text":"Hi"}""", lastEvent);
		using var ctx = WidgetHarness.Context(api);
		var log = new List<string>();
		var cut = ctx.Render<ChatPanelView>(p => p
			.Add(x => x.OnTurnStateChanged, (ChatTurnState s) => log.Add("state " + s))
			.Add(x => x.OnStreamingChanged, (bool b) => log.Add("streaming " + b))
			.Add(x => x.OnTurnFinished, (ChatTurnOutcome o) => log.Add("finished " + o)));

		await cut.InvokeAsync(() => cut.Instance.Send("hi"));

		cut.WaitForAssertion(() => Assert.Equal(
			["state Replying", "streaming True", "state " + end, "streaming False", "finished " + outcome], log));
	}

	// ---- Rules: ChatAttachmentIntake ----

	[Fact]
	public void Intake_refusals_become_problems_and_start_no_upload()
	{
		// Traced against these limits: big (11 > 10 bytes) is too large as a file; a (8) is
		// accepted; b would bring the message to 16 > 15; clip.mp4 is an unsupported type; docs is
		// a folder; c brings the total to 13 with 2 files; d would keep it at 14 bytes but make a
		// third file.
		var intake = new ChatAttachmentIntake { Limits = new AttachmentLimits(MaxFileBytes: 10, MaxMessageBytes: 15, MaxFiles: 2), AgentName = "Helper" };

		var ids = new[]
		{
			intake.Begin("big.txt", "text/plain", 11, null),
			intake.Begin("a.txt", "text/plain", 8, null),
			intake.Begin("b.txt", "text/plain", 8, null),
			intake.Begin("clip.mp4", "", 1, null),
			intake.Begin("docs", "", 0, null, isFolder: true),
			intake.Begin("c.txt", "text/plain", 5, null),
			intake.Begin("d.txt", "text/plain", 1, null),
		};

		// An accepted Begin returns a non-empty id, and a refused one returns an empty string.
		Assert.Equal([false, true, false, false, false, true, false], ids.Select(id => id.Length > 0));
		Assert.Equal(
			[AttachmentRefusalKind.FileTooLarge, AttachmentRefusalKind.MessageTooLarge, AttachmentRefusalKind.UnsupportedType,
				AttachmentRefusalKind.IsDirectory, AttachmentRefusalKind.TooManyFiles],
			intake.Problems.Select(p => p.Refusal));
		// Only a and c became uploads; refusals are recorded as problems instead.
		Assert.Equal(2, intake.Uploads.Count);
	}

	[Fact]
	public void Intake_assembles_chunks_by_index_whatever_order_they_arrive_in()
	{
		var intake = new ChatAttachmentIntake();
		// With default limits, a file with no media type and no extension is still accepted.
		var id = intake.Begin("notes", "", 5, null);

		// Chunk 1 arrives before chunk 0, yet the staged bytes read "hello", so chunks are placed
		// by index rather than by arrival order.
		intake.Append(id, 1, Convert.ToBase64String("lo"u8.ToArray()));
		intake.Append(id, 0, Convert.ToBase64String("hel"u8.ToArray()));
		intake.Complete(id, 2);

		var file = Assert.Single(intake.Staged);
		Assert.Equal("hello", Encoding.UTF8.GetString(file.Bytes));
		Assert.False(intake.IsUploading);
	}

	[Fact]
	public void Intake_cancel_drops_the_upload_and_notes_the_browser_message_only()
	{
		var intake = new ChatAttachmentIntake();
		var id = intake.Begin("a.txt", "text/plain", 4, null);
		// Only 2 of the 4 declared bytes have arrived when the upload is cancelled.
		intake.Append(id, 0, Convert.ToBase64String("ab"u8.ToArray()));

		intake.Cancel(id, "a.txt could not be read.");

		Assert.False(intake.IsArriving(id));
		// A late Complete for the cancelled id stages nothing.
		intake.Complete(id, 1);
		Assert.Empty(intake.Staged);
		Assert.Equal("a.txt could not be read.", Assert.Single(intake.Problems).Text);

		var other = intake.Begin("b.txt", "text/plain", 4, null);
		intake.Cancel(other, null);
		// The a.txt message recorded above is expected to be gone by now, and cancelling with no
		// message adds none; both uploads have left Uploads.
		Assert.Empty(intake.Problems);
		Assert.Empty(intake.Uploads);
	}

	// ---- Rules: AttachmentProblemText ----

	[Theory]
	[InlineData(AttachmentRefusalKind.FileTooLarge, "big.png is too large to attach (2 MB; the limit is 1 MB).")]
	[InlineData(AttachmentRefusalKind.MessageTooLarge, "big.png would make this message too large (2 MB; the limit is 1 MB per message).")]
	[InlineData(AttachmentRefusalKind.TooManyFiles, "big.png was not attached: a message can carry at most 5 files.")]
	[InlineData(AttachmentRefusalKind.UnsupportedType, "big.png is a video, so it can't be attached. Save it on your computer and put its full path in your message; Helper can open it from there.")]
	[InlineData(AttachmentRefusalKind.IsDirectory, "Folders can't be attached. Drop the files inside it.")]
	[InlineData(AttachmentRefusalKind.None, "")]
	public void Problem_text_names_each_refusal(AttachmentRefusalKind refusal, string expected)
	{
		// 2 MiB and 1 MiB are expected to read as "2 MB" and "1 MB"; only the unsupported-type
		// text uses the agent name, and None gives an empty string.
		var verdict = new AttachmentVerdict(refusal, "big.png", SizeBytes: 2 * 1024 * 1024, LimitBytes: 1024 * 1024, MaxFiles: 5);

		Assert.Equal(expected, AttachmentProblemText.For(verdict, "Helper"));
	}
}
