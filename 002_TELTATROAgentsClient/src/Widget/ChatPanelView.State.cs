using System.Text.Json;
using System.Threading.Channels;
using TELTATRO.Agents.Client.Widget.Attachments;
using TELTATRO.Agents.Client.Widget.Models;
using TELTATRO.Agents.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ChatMessage = TELTATRO.Agents.Client.Widget.Models.ChatMessage;

namespace TELTATRO.Agents.Client.Widget;

/// <summary>
///  Host-agnostic chat panel markup. Embedded by both
/// <c>Pages/ChatPanel.razor</c> (the Blazor WASM SPA's full-page chat) and
/// <c>Pages/ApiPanel.razor</c> (the ApiModule-served widget that overlays a
/// client's site).
/// Reads the voice orchestrator and JS interop from the active
/// render-flavor's service registration as needed.
/// </summary>
public partial class ChatPanelView : ComponentBase, IDisposable
{
	[Inject] private IChatMarkdownRenderer _renderer { get; set; } = null!;
	[Inject] private IServiceProvider ServiceProvider { get; set; } = null!;

	#region Parameters

	/// <summary>Light/dark/auto theme hint.</summary>
	[Parameter] public string Theme { get; set; } = "light";

	/// <summary>
	/// Owner-visible username. In SPA mode this is synthesized from the
	/// route's last URL segment (single-user assumption); in API-client
	/// mode the host site supplies it via cookie/JWT and passes it as a
	/// literal. Empty when not yet known.
	/// </summary>
	[Parameter] public string Username { get; set; } = "";

	/// <summary>
	/// Show the inline Block Catalog section? The chat block (<c>block-chat</c>)
	/// hides it (<c>false</c>) since workspace content authoring isn't part of its
	/// generic-agent surface.
	/// </summary>
	[Parameter] public bool ShowBlockCatalog { get; set; } = true;

	/// <summary>
	/// Show the model picker dropdown in the left sidebar? The chat block
	/// (<c>block-chat</c>) hides it (<c>false</c>); the agentic control plane keeps it.
	/// Skills are ALWAYS available (that's what "let it do things" means); this governs
	/// only whether the human picks the model.
	/// </summary>
	[Parameter] public bool ShowModelPicker { get; set; } = true;

	/// <summary>
	/// Caps for the paperclip + drag-drop attachment ingestion. Defaults to
	/// <c>AttachmentLimits.ApiPanel</c>.
	/// </summary>
	[Parameter] public AttachmentLimits AttachmentLimits { get; set; } = AttachmentLimits.ApiPanel;

	#endregion

	/// <summary>One welcome-screen button: its icon and label, and the starter prompt it sends.</summary>
	public sealed class WelcomeAction
	{
		public string ID { get; set; } = "";
		public string Label { get; set; } = "";
		public string Icon { get; set; } = "";
		public string StarterPrompt { get; set; } = "";
	}

	/// <summary>
	/// Welcome actions shown on this panel's business welcome screen when
	/// no host override (<c>WelcomeActions</c>) is configured. Pure TELTATRO business lingo
	/// ("Update text on a page", "Change my contact info",
	/// "Swap a photo on my site"). NEVER mentions agents / Claude / repos.
	///
	/// Per-icon mapping (Material-symbols; swap silently if the host's icon set
	/// diverges — the label and starter prompt are the load-bearing bits):
	///   * edit         — pencil / "update text on a page"
	///   * image        — photo / "swap a photo on my site"
	///   * call         — phone / "change my contact info"
	///   * palette      — colors / "tweak colors or fonts"
	///   * wallpaper    — banner art / "change homepage banner"
	///   * chat_bubble  — free-form / "something else"
	/// </summary>
	private static readonly List<WelcomeAction> _defaultBusinessWelcome = new()
	{
		new WelcomeAction { ID = "edit-text",
			Label = "Update text on a page",
			Icon = "edit",
			StarterPrompt = "I want to change some text on a page." },
		new WelcomeAction { ID = "swap-image",
			Label = "Swap or add a photo",
			Icon = "image",
			StarterPrompt = "I want to swap a photo on my site." },
		new WelcomeAction { ID = "change-contact-info",
			Label = "Change my contact info",
			Icon = "call",
			StarterPrompt = "I want to update my phone number or email address." },
		new WelcomeAction { ID = "tweak-styles",
			Label = "Tweak colors or fonts",
			Icon = "palette",
			StarterPrompt = "I want to adjust the colors or fonts on my site." },
		new WelcomeAction { ID = "home-hero",
			Label = "Change homepage banner",
			Icon = "wallpaper",
			StarterPrompt = "I want to change the big banner at the top of my homepage." },
		new WelcomeAction { ID = "something-else",
			Label = "Something else…",
			Icon = "chat_bubble",
			StarterPrompt = "" },
	};

	// Short cue phrases that, when found in an agent turn's prose (case-insensitive),
	// render a one-tap Approve chip under the turn. The set is intentionally generous —
	// better a false-positive chip the user can ignore than a missed approval prompt.
	private static readonly string[] _approvalCues = new[]
	{
		"go ahead", "shall i", "should i", "want me to", "would you like me to",
		"reply yes", "reply *yes", "yes, proceed", "proceed?", "ok to proceed",
		"okay to proceed", "ready to proceed", "may i proceed", "say the word",
		"give me the go", "let me know if i should", "approve",
	};
	// How much of the end of the last assistant message is searched for a cue.
	private const int ApprovalCueTailChars = 300;

	private string _autoReloadStatus = "";
	/// <summary>Current required action (none, refresh or publish).</summary>
	private string _requiredAction = "none";
	private string _lastRequiredAction = "refresh";

	#region Publish State

	/// <summary>
	/// States of the publish flow, from Idle through confirmation to a Deployed or Error outcome.
	/// </summary>
	private enum PublishState
	{
		Idle, Confirming, Publishing, Deployed, Error
	}

	#endregion

	#region CancelState

	/// <summary>
	/// States of the cancel flow. They follow the same confirm-then-act shape as publish.
	/// </summary>
	private enum CancelState
	{
		Idle,
		Confirming,
		Cancelling,
		Done,
		Error
	}
	#endregion

	#region Review Action State

	/// <summary>
	/// States of a review action such as commit or revert, again confirm-then-act.
	/// </summary>
	private enum ReviewActionState
	{
		Idle,
		Confirming,
		Working,
		Done,
		Error
	}

	#endregion
	private string _publishMessage = "";
	private string _commitMessage = "";
	private string _revertMessage = "";
	private string _cancelMessage = "";
	/// <summary>
	/// The first 8 hex characters of a fresh GUID, taken per component instance.
	/// </summary>
	private string _instanceID = Guid.NewGuid().ToString("N")[..8];
	private readonly List<ChatMessagePart> _streamParts = new();
	private readonly object _partsGate = new();

	/// <summary>One item's completed content, kept ALONGSIDE its base64-stripped history row so the UI renders
	/// the real image/file while the stored (relayed-every-turn) copy carries only a named placeholder. Keyed
	/// by the row's reference identity; non-serialized, in-memory only. Not reactive: it holds only the
	/// immutable final content (frozen at completion, never mutated) and its reads (cards, copy) already sit
	/// inside re-render points, so a future re-render repaints it.</summary>
	private readonly Dictionary<ChatMessage, IReadOnlyList<ChatMessagePart>> _keptParts = new(ReferenceEqualityComparer.Instance);
	private string _announcement = "";

	/// <summary>Bounded set of a turn's files/images captured at submit (keyed by the reference identity of its
	/// message part) so a failed turn's Retry re-sends THEM too, not just the message text plus full history. Kept small:
	/// fileReference + image payloads repeat on every turn (linear context cost), so
	/// this is a convenience for the most recent failed turns; an entry evicted before its user clicks Retry re-sends
	/// text + history only.</summary>
	private readonly Dictionary<ChatMessagePart, RetryableTurn> _retryTurns = new(ReferenceEqualityComparer.Instance);

	/// <summary>Per-turn retry payload. ExtraSystemContext = the appended Page-defaults marker (if any); AttachedFiles = raw
	/// fileReference UUID strings; Messages = the full (grown) conversation history snapshot the user turn was sent with.</summary>
	private sealed record RetryableTurn(string Text, string ExtraSystemContext, IReadOnlyList<string> AttachedFiles, IReadOnlyList<ChatMessage> Messages);

	// Left sidebar: conversation history.
	private List<ConversationInfo> _conversations = new();
	// Model catalog. Drives the picker + identifies the
	// active model in the common human path; unknown codes degrade (no tier line).
	private List<ModelInfo> _models = new();
	private List<SkillInfo> _skills = new();
	private string _selectedModel = "auto";
	private HashSet<string> _selectedSkills = new();
	private List<VoiceInfo> _voices = new();
	private string _selectedVoiceCode = "";
	private bool _resetSkills = true;
	// The sidebar opens COLLAPSED: the conversations list remains one click away
	// (the toggle renders a list icon while closed) but the open state claims no default.
	private bool _sidebarCollapsed = true;

	// Right tool-log panel
	private bool _rightPanelOpen = true;
	private string _username = "";
	private List<ToolLogEntry> _toolLog = new();

	// Restart status
	private string _restartTitle = "";
	private string _restartStatus = "";
	// Toast notifications
	private List<ToastEntry> _toasts = new();
	private List<BlockInfo> _blockCatalogItems = new();
	private List<ConversationInfo> _panelConversations = new();

	/// <summary>Per-view attachment ingestion: the pending attachments ledger, options
	/// built from THIS host's AttachmentLimits, and the unread banner.</summary>
	private readonly ChatAttachmentIntake _intake = new();

#pragma warning disable CA1852
	/// <summary>
	/// One row in the right tool-log panel. Every field defaults to empty so the markup can bind
	/// without null checks.
	/// </summary>
	private class ToolLogEntry
	{
		public string Text { get; set; } = "";
		public string Type { get; set; } = "";
		public string Icon { get; set; } = "";
		}

	/// <summary>
	/// One toast notification. Its fields also default to empty.
	/// </summary>
	private class ToastEntry
	{
		public string Text { get; set; } = "";
		public string Icon { get; set; } = "";
		public string Color { get; set; } = "";
		}

#pragma warning restore CA1852

	#region Scheduling Methods

	#region StreamParts

	/// <summary>Drains pending stream events serially. Interactive Server allows only one awaited render at a
	/// time, so the drain owns the next event read until InvokeAsync completes (no per-flush concurrency).</summary>
	private async Task DrainAndRenderAsync(ChannelReader<ChatStreamEvent> reader)
	{
		// Starts one second in the past so the very first event renders at once instead of waiting
		// out a throttle window.
		var lastRender = DateTime.UtcNow - TimeSpan.FromSeconds(1);
		// One token is shared by every trailing render that this drain schedules. It is disposed
		// when the drain returns.
		using var trailingRender = new CancellationTokenSource();
		// First empties whatever is already buffered without awaiting. After that, the loop below
		// waits for new events.
		while (reader.TryRead(out var e))
		{
			// Stamps the last stream activity for every event, rendered or not.
			_lastStreamActivity = DateTime.UtcNow;
			HandleStreamEvent(e);
			var elapsed = (DateTime.UtcNow - lastRender).TotalMilliseconds;
			// Throttles renders to at most one per 100 ms. Events inside the window are applied to
			// state at once, but only the trailing render repaints them, so the last event of a
			// burst is still shown.
			if (elapsed >= 100)
			{
				lastRender = DateTime.UtcNow;
				await InvokeAsync(async () =>
				{
					StateHasChanged();
					await ScrollToBottomIfPinned();
				});
				continue;
			}

			// Delays the trailing render for the rest of the window. For example, if 30 ms have
			// passed since the last render, it fires in 70 ms.
			ScheduleTrailingRender(100 - (int)elapsed, trailingRender.Token);
		}

		// Ends when the writer completes the channel. Cancelling _cts throws out of this wait to
		// the caller instead of ending quietly.
		while (await reader.WaitToReadAsync(_cts.Token))
		{
			while (reader.TryRead(out var e))
			{
				_lastStreamActivity = DateTime.UtcNow;
				HandleStreamEvent(e);
				var elapsed = (DateTime.UtcNow - lastRender).TotalMilliseconds;
				if (elapsed >= 100)
				{
					lastRender = DateTime.UtcNow;
					await InvokeAsync(async () =>
					{
						StateHasChanged();
						await ScrollToBottomIfPinned();
					});
				}
				else ScheduleTrailingRender(100 - (int)elapsed, trailingRender.Token);
			}
		}
	}

	private void ScheduleTrailingRender(int delayMs, CancellationToken token)
	{
		// Only one trailing render may be pending at a time. The first caller flips the flag from
		// 0 to 1 and starts the timer. Later callers inside the same window return here, because
		// the pending render will already show their events.
		if (Interlocked.CompareExchange(ref _trailingRenderPending, 1, 0) != 0) return;
		_ = Task.Run(async () =>
		{
			try
			{
				// The delay is never shorter than 1 ms.
				await Task.Delay(Math.Max(delayMs, 1), token);
				// The flag is cleared before the render rather than after it. An event that
				// arrives while this render is running can then schedule its own trailing render
				// instead of being dropped.
				Interlocked.Exchange(ref _trailingRenderPending, 0);
				await InvokeAsync(async () =>
				{
					StateHasChanged();
					await ScrollToBottomIfPinned();
				});
			}
			catch (OperationCanceledException) { Interlocked.Exchange(ref _trailingRenderPending, 0); }
			catch (ObjectDisposedException) { }
		});
	}

	#endregion

	#endregion

}
