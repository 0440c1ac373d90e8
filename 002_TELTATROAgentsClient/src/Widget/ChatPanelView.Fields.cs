using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Markdig;
using TELTATRO.Agents.Client.Widget.Models;
using TELTATRO.Agents.Client.Widget.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.Agents.Client.Widget;

public partial class ChatPanelView : ComponentBase, IDisposable
{
    /// <summary>
    /// Kept apart from _draftStore because null alone cannot tell "not looked up yet" from "no
    /// store registered"; the flag records that the lookup already ran, even when it found nothing.
    /// </summary>
    private bool _draftStoreResolved;
    private IChatDraftStore? _draftStore;

    private const int DraftReportDelayMs = 300;

    private bool _hasPendingChanges;


    private long _turnStartTime;
    private bool _pollActive;
    private CancellationTokenSource? _pollCts;
    private int _pollGeneration; // instance-owned run guard: set before each poll apply so a late superseded poll is discarded

    private bool _postRevert;
    private bool _inReview;
    private PublishState _publishState = PublishState.Idle;
    private ReviewActionState _commitState = ReviewActionState.Idle;
    private ReviewActionState _revertState = ReviewActionState.Idle;

    private bool _copyJustDone;

    private CancelState _cancelState = CancelState.Idle;

    private ChatPanelClient? _panelClient;

    // Resolved lazily — the block catalog is an optional service.
    private IBlockCatalogClient? _blockCatalog;
    private bool _blockCatalogResolved;

    private IReadOnlyList<ChatMessagePart>? _orphanParts;

    private bool _streamDetached;

    /// <summary>
    /// The reference keeps this component reachable from JavaScript until it is disposed.
    /// </summary>
    private DotNetObjectReference<ChatPanelView>? _dotNetRef;
    private CancellationTokenSource? _cts;            // per-turn cancellation
    private int _trailingRenderPending; // coalescing flag: 0 = idle, 1 = pending
    private TaskCompletionSource? _turnDone;          // each turn's own completion signal — StopRunningReplyAndWait awaits this, never the shared source
    private bool _turnWasStopped;                     // transient: stream ended because the user clicked Stop
    private bool _turnFailed;                         // transient: stream ended with an error
    private bool _isStoppingPrevious; // a prior conversation's turn is still being confirmed stopped — block send so only the stopped-error banner shows

    private IChatTurnControl? _turnControl;

    // The in-flight send, captured so the Stopped banner's Retry button can re-arm the exact
    // user message + edited history. Cleared when the turn succeeds or a new send starts.
    private RetryableTurn? _runningSend;

    private bool _mobileOverlay; // mobile overlay state

    private bool _showRestartModal;
    private int _restartProgress;   // 0-100

    private bool _showBlockCatalog;

    // Voice model popup is open (the speaker button was clicked).
    private bool _showVoicePicker;

    // Chat history popup is open (the "Chat History…" action button was clicked).
    private bool _showChatHistory;

    // Escalation — the model the turn was escalated to (so the escalation bar names it rather
    // than a generic "Sonnet") and the lock-model toggle state.
    private string? _escalatedModelName;
    private bool _lockModel;

    // Watchdog — records the last time any stream event arrived so a watchdog timer
    // can detect provider silence. The threshold is empirical (tune from telemetry).
    private DateTime _lastStreamActivity;
    /// <summary>
    /// System.Threading.Timer callbacks run on a thread-pool thread, outside the renderer's
    /// context, so any state change or StateHasChanged from the watchdog has to go through
    /// InvokeAsync.
    /// </summary>
    private System.Threading.Timer? _watchdogTimer;

    private string? _lastPersistedConvID;

    /// <summary>
    /// Placeholder text for a message that carries attached files but no typed text.
    /// </summary>
    private const string FilesOnlyMessage = "(no message, see the attached files)";

    private IRunningTurnNotifier? _runningTurnNotifier;

    // How long the conversation switcher waits for the previous turn's cancellation to land before
    // switching anyway — the cancel is fire-and-forget and a wedged stream never
    // acknowledges, so an unconfirmed stop must not block the switch indefinitely; the server still
    // lists the prior turn as Canceling until it really winds down.
    private const int StopWaitSeconds = 15;

    /// <summary>
    /// Element references are filled in only after the component has rendered, so they cannot be
    /// passed to JavaScript before the first OnAfterRender.
    /// </summary>
    private ElementReference _rootRef;
    private ElementReference _mainRef;
    private ElementReference _fileInputRef;
    private IJSObjectReference? _attachModule;
    private IJSObjectReference? _unwire;
    private bool _attachWired;
    private bool _isDragHover;

    private string? _pendingFocusID; // element id to focus after the next render; OnAfterRenderAsync focuses it and clears the field

    // Attachment slices: a Server renderer's interop goes over the SignalR circuit, which limits
    // message size; a local renderer (WebView or WebAssembly) takes large slices.
    private const int ServerSliceChars = 16384;
    /// <summary>
    /// 1048576 is 1024 × 1024 chars, which is 64 times ServerSliceChars (16384 = 16 × 1024), so one
    /// local slice spans many server-sized slices.
    /// </summary>
    private const int LocalSliceChars = 1048576;

    // Inline rename: _namedID is the conversation whose chosen name ReadChosenName last read, and
    // _currentName is that name (null when it has none); _chosenName shows it only while _namedID
    // is the shown conversation. _renamingID is the conversation whose name is being edited, and
    // _isRenamingRow tells an edit in a history-list row from one on the shown conversation's title.
    // _renameProblem is a problem with the selected name, never a .status box.
    private string? _namedID;
    private string? _currentName;
    private string? _renamingID;
    private bool _isRenamingRow;
    private string? _renameProblem;
}
