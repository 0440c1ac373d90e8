using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using TELTATRO.Agents.Client.Widget.Models;
using TELTATRO.Common;
using TELTATRO.Common.Logging;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Shared turn lifecycle and display history for chat-client implementations.
/// Concrete clients own provider connectivity and response framing.
///
/// Messages are read on the UI thread while a turn runs on the thread
/// pool, so they sit behind a lock and are replaced as a whole rather than changed in place.
/// </summary>
public abstract class ChatClientBase : IAgentChatClient, IChatTurnControl, IStoppableChatClient, IChatTurnRetry
{
    private const string StoppingPreviousStatus = "Stopping the previous reply…";

    /// <summary>
    /// Set inside each turn's own async flow. CaptureTurnStatus, TurnConversationID, IsTurnOnScreen
    /// and FollowTurnConversation only see it when called from within that flow. Outside it the
    /// value is null, and IsOnScreen(null) counts as on screen.
    /// </summary>
    private readonly AsyncLocal<ChatTurnScreen> _turnScreen = new();
    /// <summary>
    /// _turnLock guards only _runningTurn and IsStoppingPrevious. _displayLock only serialises
    /// writers of _displayMessages; readers take no lock.
    /// </summary>
    private readonly object _turnLock = new();
    private readonly object _displayLock = new();
    /// <summary>
    /// A published list is never modified. Every change builds a new list and swaps it in, so a
    /// reader's snapshot stays stable.
    /// </summary>
    private List<ChatMessage> _displayMessages = new();
    private RunningChatTurn _runningTurn;
    /// <summary>
    /// Advanced only by ClearHistory and SetConversation. It tells apart two screens that both have
    /// a null conversation id.
    /// </summary>
    private int _screenVersion;

    // Files of a turn whose request never reached the model. The
    // retried turn carries them again so they remain attached to the send.
    private IReadOnlyList<string> _retryFiles;

    protected ChatClientBase(IErrorLogger errorLogger)
    {
        ErrorLogger = errorLogger;
    }

    protected IErrorLogger ErrorLogger { get; }

    /// <summary>
    /// A snapshot of the conversation so far — safe to read from any thread,
    /// even while a turn is appending to it.
    /// </summary>
    public List<ChatMessage> DisplayMessages => Volatile.Read(ref _displayMessages);

    public bool IsStreaming { get; protected set; }
    public string CurrentStatus { get; protected set; } = "";
    public string? CurrentConversationID { get; protected set; }

    #region Lifecycle

    /// <summary>Set when the client is disposed; no turn state is published afterwards.</summary>
    public bool IsDisposed { get; private set; }

    /// <summary>
    /// Set while a previous reply is being stopped before a new conversation starts, so a
    /// surface can show "Stopping..." rather than a generic busy state.
    /// </summary>
    public bool IsStoppingPrevious { get; private set; }

    /// <inheritdoc />
    public event System.Action<ChatTurnState>? TurnStateChanged;
    public event System.Action? HistoryCleared;

    /// <inheritdoc />
    public virtual bool CanSend => IsConfigured && !IsStreaming && !IsStoppingPrevious && !IsDisposed;

    protected virtual string NotConfiguredMessage => "Chat client not configured.";
    protected virtual string ReplyingStatus => "Working on it...";

    /// <summary>
    /// Files attached to the next turn; none by default.
    /// </summary>
    protected virtual IReadOnlyList<string> AttachedFilesForNextTurn() => System.Array.Empty<string>();

    /// <summary>
    /// The text an assistant's cancelled reply is saved as; <c>null</c> when the
    /// cancellation produced nothing worth keeping.
    /// </summary>
    protected virtual string? CancelledReply(string partialReply)
        => partialReply.Length == 0 ? null : $"{partialReply}\n\n*(cancelled)*";

    /// <summary>
    /// True when <paramref name="exception"/> is the kind of failure a Retry can plausibly fix —
    /// the request never produced an answer. A 400/401/403 is the reverse: repeating the same
    /// request just fails the same way, so it stays a plain error.
    /// </summary>
    protected virtual bool IsRetryableFailure(System.Exception exception) => false;

    /// <inheritdoc />
    public void TakeBackFailedTurn(System.Collections.Generic.IReadOnlyCollection<ChatMessage> turnMessages)
    {
        lock (_displayLock)
        {
            // Removal is by reference, so a message from another turn with identical text stays.
            Volatile.Write(ref _displayMessages,
                _displayMessages.Where(message => !turnMessages.Contains(message, System.Collections.Generic.ReferenceEqualityComparer.Instance)).ToList());
        }

        // Only the first user message's files are kept. An empty list is stored as null, so the
        // retry falls back to AttachedFilesForNextTurn.
        var files = turnMessages.FirstOrDefault(message => message.Role == "user")?.AttachedFiles;
        Volatile.Write(ref _retryFiles, files is { Count: > 0 } ? files : null);
    }
    #endregion

    public System.Threading.Channels.ChannelReader<ChatStreamEvent> SendMessage(
        string userMessage, string? model = null,
        System.Collections.Generic.IEnumerable<string>? skillIDs = null,
        string? hostApp = null, bool lockModel = false,
        string? persona = null, string? currentRoute = null, string? routeLabel = null,
        string? extraSystemContext = null, string? provider = null, string? voiceCode = null,
        CancellationToken cancellationToken = default)
    {
        // A Retry of an unsent turn repeats its attached files.
        var retryFiles = Interlocked.Exchange(ref _retryFiles, null);

        // When unconfigured, the reader comes back already holding one error event and already
        // completed. No turn starts, nothing is displayed, IsStreaming stays unchanged and
        // TurnStateChanged is not raised.
        if (!IsConfigured)
        {
            var unconfiguredChannel = Channel.CreateUnbounded<ChatStreamEvent>();
            unconfiguredChannel.Writer.TryWrite(new ChatStreamEvent
            {
                Type = ChatStreamEventType.Error,
                ErrorMessage = NotConfiguredMessage
            });
            unconfiguredChannel.Writer.Complete();
            return unconfiguredChannel.Reader;
        }

        // Files carried over from a taken-back turn win over the subclass's files.
        var attachedFiles = retryFiles ?? AttachedFilesForNextTurn();

        var turnMessage = new ChatMessage { Role = "user", Content = userMessage, AttachedFiles = attachedFiles };
        // Added directly rather than through AddTurnMessage, so the user's message always shows.
        // TakeBackFailedTurn later matches this same instance.
        AddDisplayMessage(turnMessage);

        var turnInput = new ChatTurnInput(
            userMessage, model, skillIDs, hostApp, lockModel, persona, currentRoute, routeLabel,
            extraSystemContext, provider, voiceCode, attachedFiles);
        return StartTurn((writer, responseText, ct) => StreamTurn(turnInput, writer, responseText, ct), cancellationToken);
    }

    /// <summary>
    /// Runs one chat turn the way every client in this family does — a channel for the events, a run of
    /// <paramref name="runTurn"/> on the thread pool that reports each <see cref="ChatStreamEvent"/> to the
    /// view as the work is done, and an answer that is shown even when a different conversation is loaded
    /// by then. A subclass supplies only the part that differs between providers — what to
    /// ask and how the answer comes back; everything above lives here, because a client that owns it is a
    /// client that can lose an answer.
    /// </summary>
    protected ChannelReader<ChatStreamEvent> StartTurn(
        System.Func<ChannelWriter<ChatStreamEvent>, StringBuilder, CancellationToken, Task> runTurn,
        CancellationToken cancellationToken)
    {
        // Unbounded, so the run never waits on a slow UI reader, and WriteAsync completes at once.
        var channel = Channel.CreateUnbounded<ChatStreamEvent>();
        IsStreaming = true;
        CurrentStatus = ReplyingStatus;

        // Captured on the caller's side before Task.Run, so the turn records the screen the
        // message was sent from.
        var turnScreen = new ChatTurnScreen(_screenVersion, CurrentConversationID);
        var turn = new RunningChatTurn(cancellationToken);
        // A previous turn is not cancelled here. It only loses the field, and its own cleanup
        // leaves the field alone because ReferenceEquals fails.
        lock (_turnLock) _runningTurn = turn;
        RaiseTurnState(ChatTurnState.Replying);

        // Fire and forget. RunTurn's outer finally completes the channel however the run ends.
        _ = Task.Run(() => RunTurn(runTurn, turn, turnScreen, channel.Writer));

        return channel.Reader;
    }

    /// <summary>
    /// Runs a turn on the thread pool and decides, once it returns, how it ended. A run that outlived the
    /// screen it started on keeps filling its conversation — an answer is kept rather than dropped — while
    /// everything it says about the screen waits for that conversation to load again; a run that outlived
    /// the client quiesces quietly.
    /// </summary>
    private async Task RunTurn(
        System.Func<ChannelWriter<ChatStreamEvent>, StringBuilder, CancellationToken, Task> runTurn,
        RunningChatTurn turn, ChatTurnScreen turnScreen, ChannelWriter<ChatStreamEvent> channelWriter)
    {
        // Assigned inside the Task.Run flow, so the value follows this turn's awaits without
        // leaking back to the caller.
        _turnScreen.Value = turnScreen;
        var ct = turn.Token;

        var writer = new ScreenBoundChannelWriter(channelWriter, () => IsOnScreen(turnScreen));
        var responseText = new StringBuilder();
        var ending = ChatTurnState.Finished;

        try
        {
            try
            {
                await runTurn(writer, responseText, ct);
                // A turn that wrote an error event without throwing still ends as Failed.
                if (writer.SawError) ending = ChatTurnState.Failed;
            }
            catch (System.OperationCanceledException) when (ct.IsCancellationRequested)
            {
                ending = ChatTurnState.Stopped;
                var cancelled = CancelledReply(responseText.ToString());
                // With the default CancelledReply, a partial "Hel" is saved as
                // "Hel\n\n*(cancelled)*". An empty partial saves nothing.
                if (cancelled != null) AddTurnMessage(new ChatMessage { Role = "assistant", Content = cancelled });
            }
            catch (System.Exception ex)
            {
                ending = ChatTurnState.Failed;
                ErrorLogger.AddToErrorLog(ex, $"{GetType().Name} stream error");
                // CancellationToken.None, so the error event is written whatever state the turn's
                // token is in.
                await writer.WriteAsync(new ChatStreamEvent
                {
                    Type = ChatStreamEventType.Error,
                    ErrorMessage = ex.Message,
                    IsRetryable = IsRetryableFailure(ex)
                }, System.Threading.CancellationToken.None);
                // Partial text is kept as it stands, without the cancelled marker.
                if (responseText.Length > 0)
                    AddTurnMessage(new ChatMessage { Role = "assistant", Content = responseText.ToString() });
            }
            finally
            {
                // Reset before RaiseTurnState, so handlers already see IsStreaming false and
                // CanSend restored.
                IsStreaming = false;
                lock (_turnLock)
                {
                    IsStoppingPrevious = false;
                    CurrentStatus = "";
                    if (ReferenceEquals(_runningTurn, turn)) _runningTurn = null;
                }
            }

            // Raised after the state reset and before the channel completes. A reader that ends on
            // completion may therefore run after the handlers.
            RaiseTurnState(ending);
        }
        finally
        {
            // Release a reader waiting on the stream even when the work failed before its own
            // error handling could write an event.
            channelWriter.TryComplete();
            // Runs after TryComplete. It releases StopForNewChat waiters and disposes the token
            // source, after which Cancel does nothing.
            turn.End();
        }
    }

    private void RaiseTurnState(ChatTurnState state)
    {
        // No event is raised after Dispose. A handler's exception is logged, so it cannot fault
        // the turn or skip the cleanup after it.
        if (IsDisposed) return;
        try { TurnStateChanged?.Invoke(state); }
        catch (System.Exception ex)
        {
            ErrorLogger.AddToErrorLog(ex, $"{GetType().Name} turn state handler");
        }
    }

    #region Stop

    /// <inheritdoc />
    public Task StopCurrentTurn(System.Threading.CancellationToken cancellationToken = default)
    {
        // Returns at once and does not wait for the run to end, unlike StopForNewChat.
        StopTurn();
        return System.Threading.Tasks.Task.CompletedTask;
    }

    /// <summary>Stops any running turn and lets its partial reply be kept.</summary>
    protected void StopTurn()
    {
        RunningChatTurn running;
        // The turn is read under the lock and cancelled outside it, so cancellation callbacks
        // never run while _turnLock is held.
        lock (_turnLock) running = _runningTurn;
        running?.Cancel();
    }

    /// <inheritdoc />
    public async System.Threading.Tasks.Task StopForNewChat(System.Threading.CancellationToken ct = default)
    {
        RunningChatTurn running;
        lock (_turnLock)
        {
            running = _runningTurn;
            if (running is null) return;

            // Blocks CanSend and CaptureTurnStatus updates until RunTurn's finally clears it. Set
            // under _turnLock, so a run whose cleanup has begun clears it after this.
            IsStoppingPrevious = true;
            CurrentStatus = StoppingPreviousStatus;
        }
        RaiseTurnState(ChatTurnState.StoppingPrevious);
        running.Cancel();
        // Waits for the run to end, not just for cancellation. ct cancels only this wait. If it
        // fires, IsStoppingPrevious stays true until the run ends.
        await running.Ended.WaitAsync(ct);
    }
    #endregion

    protected System.Action<string> CaptureTurnStatus()
    {
        // Read once at call time, so this must be called inside the turn's flow. The returned
        // delegate can then be invoked from any context.
        var turnScreen = _turnScreen.Value;
        return status =>
        {
            // Status from a turn that is off screen, or from a run being stopped, is dropped.
            if (IsOnScreen(turnScreen) && !IsStoppingPrevious)
                CurrentStatus = status;
        };
    }

    /// <summary>
    /// Whether the screen this turn was taken for is the screen on display now. An exact conversation
    /// match needs nothing more. A brand-new conversation has no id yet, so two of them would agree —
    /// screens are ordered by a counter that only a screen change advances.
    /// </summary>
    private bool IsOnScreen(ChatTurnScreen turnScreen)
        => turnScreen is null || (turnScreen.ConversationID is not null
            ? turnScreen.ConversationID == CurrentConversationID
            : turnScreen.ScreenVersion == _screenVersion);

    /// <summary>
    /// The conversation this turn was taken for — not necessarily the one on display any more — or
    /// <c>null</c> when it was taken for a brand-new one.
    /// </summary>
    protected string? TurnConversationID => _turnScreen.Value?.ConversationID;

    /// <summary>
    /// Whether the turn's conversation is still on display — when it is not, the conversation it has
    /// worked on is carried on the server rather than stitched into the screen now showing another.
    /// </summary>
    protected bool IsTurnOnScreen => IsOnScreen(_turnScreen.Value);

    /// <summary>
    /// Points the screen at the conversation a finished turn landed in — and only when that turn still
    /// owns the screen.
    /// </summary>
    protected void FollowTurnConversation(string conversationID)
    {
        var turnScreen = _turnScreen.Value;
        // Example: a turn starts on a new conversation with a null id at version 3, and the server
        // assigns "abc". After this step both ids are "abc", so the turn matches by id from now
        // on. A later SetConversation("abc") puts it back on screen even though the version moved.
        if (!IsOnScreen(turnScreen)) return;

        CurrentConversationID = conversationID;
        if (turnScreen is not null) turnScreen.ConversationID = conversationID;
    }

    /// <summary>
    /// Appends a message to display — unless the turn it belongs to has been abandoned, so a run that
    /// outlived its screen cannot paint its answer into whichever conversation is on display now.
    /// </summary>
    protected void AddTurnMessage(ChatMessage message)
    {
        if (IsTurnOnScreen) AddDisplayMessage(message);
    }

    private void AddDisplayMessage(ChatMessage message)
    {
        lock (_displayLock)
        {
            // Copy-on-write under _displayLock, so two concurrent appends cannot lose one another.
            var next = new List<ChatMessage>(_displayMessages.Count + 1);
            next.AddRange(_displayMessages);
            next.Add(message);
            Volatile.Write(ref _displayMessages, next);
        }
    }

    /// <summary>Replaces the whole conversation, for loading a stored one or clearing it.</summary>
    protected void ReplaceDisplayMessages(System.Collections.Generic.IEnumerable<ChatMessage> messages)
    {
        // Copied before taking the lock, so later changes to the caller's collection do not show.
        var next = new List<ChatMessage>(messages);
        lock (_displayLock) Volatile.Write(ref _displayMessages, next);
    }

    /// <inheritdoc />
    public async System.Threading.Tasks.Task DeleteConversation(string conversationID, System.Threading.CancellationToken ct = default)
    {
        // The server delete comes first. If it throws, the display is left untouched.
        await DeleteStoredConversation(conversationID, ct);

        // History is cleared only when the deleted conversation is the one on display.
        if (conversationID == CurrentConversationID)
        {
            ClearHistory();
        }
    }

    protected abstract Task StreamTurn(
        ChatTurnInput input,
        ChannelWriter<ChatStreamEvent> writer,
        StringBuilder responseText,
        CancellationToken ct);

    public abstract Task<List<ConversationInfo>> ListConversations(CancellationToken ct = default);
    public abstract Task<string?> CreateConversation(CancellationToken ct = default);
    public abstract Task<List<ChatMessage>> LoadConversation(string conversationID, CancellationToken ct = default);
    protected abstract Task DeleteStoredConversation(string conversationID, CancellationToken ct);
    public abstract Task<List<ModelInfo>> LoadModels(CancellationToken ct = default);
    public abstract Task<string?> GetDefaultModel(CancellationToken ct = default);
    public abstract Task<List<SkillInfo>> LoadSkills(CancellationToken ct = default);
    public abstract Task<List<VoiceInfo>> LoadVoices(string? codesCsv, CancellationToken ct = default);

    public void ClearHistory()
    {
        // A turn keyed by id falls off screen once the id is null. A turn on an id-less screen
        // falls off once the version advances.
        ReplaceDisplayMessages(System.Array.Empty<ChatMessage>());
        CurrentConversationID = null;
        Interlocked.Increment(ref _screenVersion);
        HistoryCleared?.Invoke();
    }

    /// <summary>
    /// Points the client at a stored conversation and shows its transcript.
    /// </summary>
    public void SetConversation(string conversationID, List<ChatMessage> messages)
    {
        // The version advances even when the same id is reloaded, but turns keyed by that id still
        // match it.
        Interlocked.Increment(ref _screenVersion);
        CurrentConversationID = conversationID;
        ReplaceDisplayMessages(messages);
    }

    public abstract bool IsConfigured { get; }

    /// <summary>Release anything the client owns.</summary>
    public void Dispose()
    {
        // Set first so that no turn state is published from here on. A running turn is not
        // cancelled; it finishes without raising TurnStateChanged.
        IsDisposed = true;
        Dispose(disposing: true);
        System.GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
