using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using TELTATRO.Agents.Client.Widget.Models;
using TELTATRO.Agents.Client.Widget.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using TELTATRO.Common.Logging;

namespace TELTATRO.Agents.Client.Widget
{
    public partial class ChatPanelView : ComponentBase, IDisposable
    {
        // ── Public state ──────────────────────────────────────────────

        /// <summary>
        /// True when a new message can be sent: the turn control decides if
        /// there is one, otherwise the chat must be configured, idle and not
        /// stopping a previous reply.
        /// </summary>
        public bool CanSend => _turnControl?.CanSend
            ?? (ActiveChat.IsConfigured && !ActiveChat.IsStreaming && !_isStoppingPrevious);

        // ── JS interop ───────────────────────────────────────────────

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The reference is created once and reused across renders, so every JS binding gets
            // the same one.
            if (_dotNetRef == null)
            {
                _dotNetRef = DotNetObjectReference.Create(this);
            }

            // The shown conversation's chosen name — pick it up on this render
            // before anything below renders the title.
            ReadChosenName();

            // Attachment wiring before anything else: the picker input exists
            // once this panel renders.
            if (!_attachWired && _acceptsAttachments)
            {
                await WireAttachments();
            }

            // A control was flagged to take focus after this render.
            if (_pendingFocusID is { } elementID)
            {
                // The flag is cleared before the await, so a render during the call doesn't focus
                // the element again.
                _pendingFocusID = null;
                await JS.InvokeVoidAsync("B3Chat.focusElement", elementID);
            }

            if (firstRender)
            {
                await JS.InvokeVoidAsync("B3Chat.initAutoResize", "b3chat-input");
                await JS.InvokeVoidAsync("B3Chat.bindEnterToSubmit", _inputID, _dotNetRef);

                // Restore any in-progress draft before binding the debounced
                // report, so the restore itself isn't echoed back as a write.
                if (DraftStore is { } draftStore)
                {
                    var savedDraft = draftStore.Get(DraftKey);
                    if (!string.IsNullOrEmpty(savedDraft))
                    {
                        await JS.InvokeVoidAsync("B3Chat.setTextareaValue", _inputID, savedDraft);
                    }
                    // The debounced report is bound only after the restore, so the restore is not
                    // written back as a draft.
                    await JS.InvokeVoidAsync("B3Chat.bindDraft", _inputID, _dotNetRef, DraftReportDelayMs);
                }

                // Restore the previously-active conversation. A turn still
                // running on the server is picked up via TakeRunningTurn below.
                if (!string.IsNullOrEmpty(_persistKey))
                {
                    try
                    {
                        var storedID = await JS.InvokeAsync<string>("B3Chat.getLocal", _persistKey);
                        // A stored id never replaces a conversation that is already active.
                        if (!string.IsNullOrEmpty(storedID) && string.IsNullOrEmpty(ActiveChat.CurrentConversationID))
                        {
                            var messages = await ActiveChat.LoadConversation(storedID);
                            ActiveChat.SetConversation(storedID, messages);
                            StateHasChanged();
                            // This gives the queued render a moment to reach the page before
                            // scrolling.
                            await Task.Delay(50);
                            await ScrollToBottom();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Dropping the restore is survivable, but it is logged rather than hidden.
                        ErrorLogger.AddWarningToErrorLog("Failed to restore persisted conversation; starting fresh", ex);
                        // Don't leave the dead id in storage for the next open to trip on again.
                        try { await JS.InvokeVoidAsync("B3Chat.removeLocal", _persistKey); }
                        catch { }
                    }
                }

                // TakeRunningTurn hands the running turn over. Following it is not awaited, so the
                // rest of the first render carries on.
                if (ActiveChat is IResumableChatClient resumable &&
                    resumable.TakeRunningTurn() is { } runningReader)
                {
                    await InvokeAsync(ScrollToBottom);
                    FollowRunningTurn(runningReader);
                }
                else if (_turnControl != null && ActiveChat.IsStreaming && !IsStoppingPreviousNow)
                {
                    // The chat is streaming but there is no reader to take, so the host is still
                    // told a reply is running.
                    await NotifyTurn(ChatTurnState.Replying);
                }

                // Publish-actions indicator, only where publish actions are enabled.
                if (_publishActionsEnabled &&
                    SiteAssistant is { } siteAssistant)
                {
                    var status = await siteAssistant.GetSiteStatus(
                        ActiveChat.CurrentConversationID, HostApp);
                    if (status.HasPending != _hasPendingChanges ||
                        (status.Action ?? "none") != _requiredAction)
                    {
                        _hasPendingChanges = status.HasPending;
                        // A null action becomes "none", matching the comparison above so unchanged
                        // status isn't seen as a change.
                        _requiredAction = status.Action ?? "none";
                        // Remember the most recent escalation.
                        if (_requiredAction == "refresh" ||
                            _requiredAction == "publish")
                        {
                            // The last refresh or publish is kept even after the action returns to
                            // "none".
                            _lastRequiredAction = _requiredAction;
                        }
                        StateHasChanged();
                    }

                    // With pending changes and a bubble that was never opened
                    // before, start in review so the cue is actually seen.
                    if (_hasPendingChanges && _isBusinessPersona)
                    {
                        try
                        {
                            var opened = await JS.InvokeAsync<bool>(
                                "B3Chat.wasBubbleAlreadyOpened");
                            if (!opened)
                            {
                                _inReview = true;
                                StateHasChanged();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.AddWarningToErrorLog("wasBubbleAlreadyOpened check failed", ex);
                        }
                    }

                    // Mark the bubble as seen now — after the read, so the
                    // very first load never suppresses its own cue.
                    try
                    {
                        await JS.InvokeVoidAsync("B3Chat.markBubbleOpened");
                    }
                    catch { }
                }
            }
        }

        private async Task ClearPersistedConversation()
        {
            if (string.IsNullOrEmpty(_persistKey)) return;
            try { await JS.InvokeVoidAsync("B3Chat.removeLocal", _persistKey); }
            catch (Exception ex) { ErrorLogger.AddWarningToErrorLog("Failed to clear persisted conversation id", ex); }
        }

        // Cheap, called after responses finish or a conversation is created.
        private async Task PersistConversationID()
        {
            if (string.IsNullOrEmpty(_persistKey)) return;
            var id = ActiveChat.CurrentConversationID;
            // An empty id is never stored, and an unchanged id skips the JS write.
            if (string.IsNullOrEmpty(id) || id == _lastPersistedConvID) return;
            try
            {
                // Callers include HandleStreamEvent on the stream-reading thread, so the JS write
                // is marshaled to the dispatcher here.
                await InvokeAsync(async () => await JS.InvokeVoidAsync("B3Chat.setLocal", _persistKey, id)); //NOSONAR
                // The id is recorded only after the write succeeds, so a failed write is tried
                // again on the next call.
                _lastPersistedConvID = id;
            }
            catch (Exception ex) { ErrorLogger.AddWarningToErrorLog("Failed to persist conversation id", ex); }
        }

        [JSInvokable]
        public async Task JsSendMessage(string text)
        {
            // Whitespace-only text can be sent only when files are attached.
            if (!CanSend || (string.IsNullOrWhiteSpace(text) && !_intake.HasFiles))
            {
                return;
            }

            // If handing over the attachments fails, put the text back so the
            // user can send it again.
            if (!await HandOverAttachments())
            {
                if (!string.IsNullOrWhiteSpace(text))
                {
                    await JS.InvokeVoidAsync("B3Chat.setTextareaValue", _inputID, text);
                    // The restored text is saved to the draft store too, so it survives like a
                    // typed draft.
                    DraftStore?.Set(DraftKey, text);
                }
                return;
            }

            ClearDraft();
            // This returns without awaiting the reply, so the JS call completes while the turn
            // runs on.
            StreamResponse(MessageOrFilesOnly(text));
        }

        /// <summary>
        /// The user message for a turn: the trimmed text, or the files-only
        /// message when only files were sent.
        /// </summary>
        private static string MessageOrFilesOnly(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text.Trim();
            }

            return FilesOnlyMessage;
        }

        private async Task SendViaButton()
        {
            var text = (await JS.InvokeAsync<string>("B3Chat.getTextareaValue", _inputID))?.Trim() ?? "";
            if (!CanSend || (string.IsNullOrEmpty(text) && !_intake.HasFiles))
            {
                return;
            }

            // The composer is cleared only after the hand-over succeeds, so on failure the typed
            // text stays in place.
            if (!await HandOverAttachments())
            {
                return;
            }

            await JS.InvokeVoidAsync("B3Chat.clearTextarea", _inputID);
            ClearDraft();
            StreamResponse(MessageOrFilesOnly(text));
        }

        private async Task SendStarter(string starterPrompt)
        {
            // An empty starter doesn't auto-send — it just hands the user the
            // empty composer to finish typing themselves.
            if (string.IsNullOrWhiteSpace(starterPrompt))
            {
                await JS.InvokeVoidAsync("B3Chat.focusElement", _inputID);
                return;
            }
            // Starter text is sent as is, without trimming or attached files.
            StreamResponse(starterPrompt);
        }

        private Task StreamResponse(string text)
            => StreamResponse(text, extraSystemContext: null);

        private Task StreamResponse(
            string text,
            string? extraSystemContext)
            => StreamResponse(text, extraSystemContext, attachedFiles: null);

        private async Task StreamResponse(
            string text,
            string? extraSystemContext,
            IReadOnlyList<string>? attachedFiles)
        {
            // The check is repeated because callers reach this overload without it, and BeginTurn
            // must not run while sending is blocked.
            if (string.IsNullOrEmpty(text) || !CanSend) return;

            // BeginTurn resets _runningSend, so the retryable send has to be recorded after it.
            BeginTurn();
            // Retained so the turn can be retried with the same send.
            _runningSend = new RetryableTurn(
                text,
                extraSystemContext,
                attachedFiles,
                Array.Empty<ChatMessage>());
            // The count is taken before SendMessage adds the user message, so that message counts
            // as new. For example, with 4 messages before and a user plus assistant message added,
            // Skip(4) in KeepErrorBlocks yields those two.
            var messageCountBefore = ActiveChat.DisplayMessages.Count;

            // Fixed skills win; otherwise the picked skills, or an empty list
            // on the full page.
            var skills = FixedSkills
                ?? (_selectedSkills.Count > 0
                    ? _selectedSkills.ToList()
                    : Mode == ChatPanelMode.FullPage ? new List<string>() : null);

            var uiContext = _isBusinessPersona
                ? "business"
                : null;

            // Provider of the selected model, sent separately.
            var selectedModelProvider = _models
                .FirstOrDefault(m => m.ID == _selectedModel)?.Provider;

            // No voice code selected is sent as no override at all (null).
            var voiceCode = string.IsNullOrEmpty(_selectedVoiceCode)
                ? null
                : _selectedVoiceCode;

            var reader = ActiveChat.SendMessage(
                text,
                _selectedModel,
                skills,
                HostApp,
                _lockModel,
                uiContext,
                CurrentRoute,
                RouteLabel,
                extraSystemContext,
                selectedModelProvider,
                voiceCode,
                _cts.Token);

            // Show the attached files on the user message just sent.
            if (attachedFiles != null && attachedFiles.Count > 0)
            {
                // The last user message is the one just sent. Files already set on it are left
                // alone.
                var userMessage = ActiveChat.DisplayMessages.LastOrDefault(message => message.Role == "user");
                if (userMessage != null && userMessage.AttachedFiles.Count == 0)
                {
                    userMessage.AttachedFiles = attachedFiles.ToList();
                }
            }

            await InvokeAsync(async () =>
            {
                StateHasChanged();
                await ScrollToBottom();
            });

            // When a turn control is attached, it raises its own state events through
            // OnClientTurnState. Announcing here as well would report the turn twice.
            if (_turnControl == null)
            {
                await NotifyTurn(ChatTurnState.Replying);
            }

            await ReadTurn(reader, messageCountBefore);
        }

        // Follow a turn a resumed conversation already has running server-side
        // (TakeRunningTurn) — the same read loop a freshly-started turn uses,
        // minus the POST.
        private async Task FollowRunningTurn(ChannelReader<ChatStreamEvent> reader, bool alreadyAnnounced = false)
        {
            BeginTurn();
            await InvokeAsync(StateHasChanged);
            if (!alreadyAnnounced)
            {
                await NotifyTurn(ChatTurnState.Replying);
            }
            // The count is taken at join time, so only messages arriving after the join count as
            // this turn's.
            await ReadTurn(reader, ActiveChat.DisplayMessages.Count);
        }

        // The shared preamble of starting or joining a turn.
        private void BeginTurn()
        {
            ClearStream();
            _orphanParts = null;
            _runningSend = null;
            _streamDetached = false;
            _postRevert = false;
            _turnWasStopped = false;
            _turnFailed = false;
            // RunContinuationsAsynchronously keeps the TrySetResult at the end of ReadTurn from
            // running a waiter such as StopRunningReplyAndWait inline on the reading thread.
            _turnDone = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            if (Mode == ChatPanelMode.FullPage) _toolLog.Clear();
            _cts = new CancellationTokenSource();
            _lastStreamActivity = DateTime.UtcNow;
            _turnStartTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            StartWatchdog();
        }

        // Read a turn's events until the reader completes: mid-stream renders
        // throttled by DrainAndRenderAsync with a trailing render.
        private async Task ReadTurn(ChannelReader<ChatStreamEvent> reader, int messageCountBefore)
        {
            try
            {
                // The loop runs off the dispatcher, so HandleStreamEvent runs on a pool thread.
                // That is why its UI work goes through InvokeAsync.
                await Task.Run(() => DrainAndRenderAsync(reader), _cts!.Token);
            }
            catch (OperationCanceledException)
            {
                // A stop ends the drain at once while the client is still winding the turn down.
                // Wait for it (bounded, as StopRunningReplyAndWait does), so the final render below
                // no longer shows the turn running.
                await WaitForClientTurnEnd(DateTime.UtcNow.AddSeconds(StopWaitSeconds));
            }
            catch (Exception ex)
            {
                ErrorLogger.AddToErrorLog(ex, "StreamResponse error");
            }

            // This cleanup runs whether the turn finished, was stopped or failed.
            CancelTrailingRender();
            StopWatchdog();
            // This must run before ClearStream below, because it reads the finished turn's parts
            // from the stream state that ClearStream wipes.
            KeepErrorBlocks(messageCountBefore);
            ClearStream();
            _escalatedModelName = null;
            // With no token source left, a later CancelStream cancels nothing.
            _cts = null;
            await PersistConversationID();

            // Full page: refresh the conversation list.
            if (Mode == ChatPanelMode.FullPage)
            {
                try { _conversations = await ActiveChat.ListConversations(); }
                catch { }

                // The full page clears picked skills only when _resetSkills is set, while the
                // panel always clears them. Fixed skills are never cleared. The ToList above
                // snapshots them for the send.
                if (_resetSkills && FixedSkills == null)
                {
                    _selectedSkills.Clear();
                }
            }
            else if (FixedSkills == null)
            {
                _selectedSkills.Clear();
            }

            await InvokeAsync(async () =>
            {
                StateHasChanged();
                await ScrollToBottom();
            });
            try
            {
                if (_turnControl == null)
                {
                    // Precedence is failed, then stopped, then finished. A turn that errors and is
                    // then stopped reports Failed.
                    await NotifyTurn(
                        _turnFailed ? ChatTurnState.Failed
                        : _turnWasStopped ? ChatTurnState.Stopped
                        : ChatTurnState.Finished);
                }
            }
            finally
            {
                // This sits in a finally so the turn still counts as done if announcing the end
                // throws. Without it, StopRunningReplyAndWait would sit out its full timeout.
                _turnDone?.TrySetResult();
            }
        }

        private void CancelTrailingRender()
        {
            // The flag is reset here so a trailing render left pending by the finished turn's drain
            // cannot keep the next turn from scheduling its own.
            Interlocked.Exchange(ref _trailingRenderPending, 0);
        }

        // Waits, until giveUpAt at the latest, for the chat client to wind its turn down.
        private async Task WaitForClientTurnEnd(DateTime giveUpAt)
        {
            while (ActiveChat.IsStreaming && DateTime.UtcNow < giveUpAt)
            {
                await Task.Delay(50);
            }
        }

        // Keep a finished turn's error blocks, pinned to the turn's last
        // assistant message (or its last message, or the chat's last one);
        // with no message at all they become orphan parts. Blocks stay
        // retryable only while the turn's send can be replayed.
        private void KeepErrorBlocks(int messageCountBefore)
        {
            if (_streamDetached)
            {
                return;
            }

            // The send is taken and cleared, so only this turn's blocks can replay it.
            var retryTurn = _runningSend;
            _runningSend = null;
            // Text parts are left out. When no replayable send exists, retryable blocks are
            // rebuilt from kind and text, keeping IsLive and IsRecovered.
            var blocks = PartsToShow(isReplyEnded: true)
                .Where(part => part.Kind != ChatMessagePartKind.Text)
                .Select(part => part.IsRetryable && retryTurn == null
                    ? new ChatMessagePart(part.Kind, part.Text)
                    {
                        IsLive = part.IsLive,
                        IsRecovered = part.IsRecovered
                    }
                    : part)
                .ToList();
            if (blocks.Count == 0)
            {
                return;
            }

            var messages = ActiveChat.DisplayMessages;
            var newMessages = messages.Skip(messageCountBefore).ToList();
            if (retryTurn != null)
            {
                // Each retryable block replays the send with the messages it produced.
                foreach (var part in blocks.Where(part => part.IsRetryable))
                {
                    // Each block gets its own copy of the send, carrying the messages this turn
                    // produced.
                    _retryTurns[part] = retryTurn with { Messages = newMessages };
                }
            }

            var anchor = newMessages.LastOrDefault(message => message.Role == "assistant")
                ?? newMessages.LastOrDefault()
                ?? messages.LastOrDefault();
            if (anchor != null)
            {
                // When the turn added no messages, the anchor can be an older message that already
                // has kept blocks. The new blocks are appended to those.
                _keptParts[anchor] = _keptParts.TryGetValue(anchor, out var existing)
                    ? existing.Concat(blocks).ToList()
                    : blocks;
                return;
            }

            // This is reached only when the chat has no messages at all.
            _orphanParts = blocks;
        }

        // Announce the turn state and tell the host about it.
        private async Task NotifyTurn(ChatTurnState state)
        {
            _announcement = state switch
            {
                ChatTurnState.Replying => PersonaName + " is replying.",
                ChatTurnState.Finished => "Reply finished.",
                ChatTurnState.Stopped => "Stopped.",
                ChatTurnState.Failed => "Reply failed.",
                _ => "Stopping the previous reply…",
            };

            await OnTurnStateChanged.InvokeAsync(state);

            // StoppingPrevious changes neither the streaming state nor the turn outcome.
            if (state == ChatTurnState.Replying)
            {
                await OnStreamingChanged.InvokeAsync(true);
            }
            else if (state != ChatTurnState.StoppingPrevious)
            {
                await OnStreamingChanged.InvokeAsync(false);
                await OnTurnFinished.InvokeAsync(
                    state == ChatTurnState.Finished ? ChatTurnOutcome.Succeeded
                    : state == ChatTurnState.Failed ? ChatTurnOutcome.Failed
                    : ChatTurnOutcome.Cancelled);
            }

            StateHasChanged();

            // Only end states return focus to the composer.
            if (state is ChatTurnState.Finished or ChatTurnState.Stopped or ChatTurnState.Failed)
            {
                await FocusComposerIfIdle();
            }
        }

        // Subscribe to the active chat's running-turn and turn-state events,
        // dropping the subscriptions of a previous chat.
        private void AttachTurnControl()
        {
            var notifier = ActiveChat as IRunningTurnNotifier;
            // Subscriptions are compared by reference, so calling this repeatedly never subscribes
            // twice.
            if (notifier != _runningTurnNotifier)
            {
                if (_runningTurnNotifier != null)
                {
                    _runningTurnNotifier.RunningTurnAvailable -= OnRunningTurnAvailable;
                }
                _runningTurnNotifier = notifier;
                if (_runningTurnNotifier != null)
                {
                    _runningTurnNotifier.RunningTurnAvailable += OnRunningTurnAvailable;
                }
            }

            var turnControl = ActiveChat as IChatTurnControl;
            if (turnControl == _turnControl)
            {
                return;
            }
            if (_turnControl != null)
            {
                _turnControl.TurnStateChanged -= OnClientTurnState;
            }
            _turnControl = turnControl;
            if (_turnControl != null)
            {
                _turnControl.TurnStateChanged += OnClientTurnState;
            }
        }

        private void OnRunningTurnAvailable()
        {
            try
            {
                // The event can arrive after the panel is disposed. That failure is ignored.
                _ = InvokeAsync(PickUpRunningTurn);
            }
            catch (ObjectDisposedException) { }
        }

        private async Task PickUpRunningTurn()
        {
            if (ActiveChat is not IResumableChatClient resumable ||
                resumable.TakeRunningTurn() is not { } runningReader)
            {
                return;
            }

            StateHasChanged();
            await ScrollToBottom();
            // This is not awaited so the dispatcher stays free. When a turn control exists, it has
            // already announced the turn.
            _ = FollowRunningTurn(runningReader, _turnControl != null);
        }

        private void OnClientTurnState(ChatTurnState state)
        {
            try
            {
                _ = InvokeAsync(() => NotifyTurn(state));
            }
            catch (ObjectDisposedException) { }
        }

        private async Task FocusComposerIfIdle()
        {
            try { await JS.InvokeVoidAsync("B3Chat.focusIfIdle", _rootID, _inputID); }
            catch { }
        }

        // Stop showing the running stream; its remaining events are ignored.
        private void DetachStream()
        {
            // Kept parts are forgotten even when no reply is streaming.
            ForgetKeptParts();
            if (!ActiveChat.IsStreaming)
            {
                return;
            }
            // Until BeginTurn clears this flag, HandleStreamEvent and KeepErrorBlocks ignore the
            // detached turn.
            _streamDetached = true;
            ClearStream();
        }

        private void HandleStreamEvent(ChatStreamEvent evt)
        {
            if (_streamDetached)
            {
                return;
            }

            switch (evt.Type)
            {
                case ChatStreamEventType.Text:
                    AppendStreamText(evt.Content);
                    break;

                case ChatStreamEventType.ToolStart:
                    if (Mode == ChatPanelMode.FullPage)
                    {
                        AddToolLog(evt.Label ?? "Working...", "running", "▶");
                    }
                    break;

                case ChatStreamEventType.ToolResult:
                    if (Mode == ChatPanelMode.FullPage)
                    {
                        // Success is nullable. On the full page, null is logged as a failure; in
                        // the panel, it neither fails nor recovers.
                        var succeeded = evt.Success == true;
                        var suffix = succeeded ? " - done" : " - " + (evt.ErrorMessage ?? "failed");
                        var type = succeeded ? "success" : "error";
                        var icon = succeeded ? "✓" : "✗";
                        AddToolLog(evt.Label + suffix, type, icon);
                    }
                    else if (evt.Success == false)
                    {
                        AddStreamBlock(ChatMessagePartKind.ToolFailure, ToolFailureText(evt), false);
                    }
                    else if (evt.Success == true)
                    {
                        MarkToolFailuresRecovered();
                    }

                    // Successful file writes flag pending changes and start a poll. Each poll
                    // start gets a higher generation number.
                    if (_publishActionsEnabled && evt.Success == true &&
                        (evt.ToolName == "write_file" || evt.ToolName == "edit_file"))
                    {
                        _ = InvokeAsync(() =>
                        {
                            _hasPendingChanges = true;
                            _autoReloadStatus = "";
                            _pollActive = true;
                            PollReloadStatus(_turnStartTime, ++_pollGeneration);
                        });
                    }
                    // This is not awaited. The JS write is marshaled inside PersistConversationID.
                    PersistConversationID();
                    break;

                case ChatStreamEventType.Error:
                    _turnFailed = true;
                    // A missing message still produces an error block, with empty text.
                    AddStreamBlock(ChatMessagePartKind.Error, evt.ErrorMessage ?? "", evt.IsRetryable);
                    break;

                case ChatStreamEventType.Done:
                    PersistConversationID();
                    RefreshRequiredAction();
                    break;

                case ChatStreamEventType.Restart:
                    if (Mode == ChatPanelMode.FullPage)
                    {
                        ShowRestartModal(evt.Container ?? "aiapp-chat");
                    }
                    else
                    {
                        AddToast("Restarting: " + evt.Container, "🔄", "var(--b3chat-blue)");
                    }
                    break;

                case ChatStreamEventType.ContainerAction:
                    AddToast(evt.Action + ": " + evt.Container, "🔄", "var(--b3chat-blue)");
                    break;

                case ChatStreamEventType.CARReportData:
                    if (OnCARReportData.HasDelegate)
                    {
                        _ = InvokeAsync(() => OnCARReportData.InvokeAsync(evt.Content));
                    }
                    break;

                case ChatStreamEventType.ModelSwitch:
                    _escalatedModelName = evt.To;
                    if (Mode == ChatPanelMode.FullPage)
                    {
                        AddToolLog("Auto-escalated: " + evt.From + " → " + evt.To, "info", "↑");
                    }
                    break;
            }
        }

        // The tool log keeps the latest 30 entries.
        private void AddToolLog(string text, string type, string icon)
        {
            _toolLog.Add(new ToolLogEntry { Text = text, Type = type, Icon = icon });
            // The oldest entry is dropped, so the 31st addition evicts the first.
            if (_toolLog.Count > 30)
            {
                _toolLog.RemoveAt(0);
            }
        }

        private void CancelStream()
        {
            // The flag is set first so that ReadTurn reports the end as Stopped rather than
            // Finished.
            _turnWasStopped = true;
            if (ActiveChat is IStoppableChatClient stoppable)
            {
                stoppable.StopCurrentTurn(CancellationToken.None);
            }
            _cts?.Cancel();
        }

        private async Task ClearChat()
        {
            // A clear that arrives while a stop is already running is ignored.
            if (IsStoppingPreviousNow)
            {
                return;
            }

            if (ActiveChat.IsStreaming)
            {
                // The running reply is stopped before the history is cleared under it.
                await StopRunningReplyAndWait();
            }

            DetachStream();
            ActiveChat.ClearHistory();
            ClearStream();
            _postRevert = false;
            _toolLog.Clear();
            await ClearPersistedConversation();
            // The stored id is reset, so the next conversation id is written even if it matches
            // the old one.
            _lastPersistedConvID = null;
            StateHasChanged();
            try { await JS.InvokeVoidAsync("B3Chat.focusElement", _inputID); }
            catch { }
        }

        // Stop the running reply and wait, at most 15 seconds in all, for
        // its turn to wind down.
        private async Task StopRunningReplyAndWait()
        {
            // A single deadline covers both the stop and the wait for the turn to end, so the
            // whole call is bounded at 15 seconds.
            var giveUpAt = DateTime.UtcNow.AddSeconds(StopWaitSeconds);
            if (_turnControl != null)
            {
                using var stopTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(StopWaitSeconds));
                try
                {
                    await _turnControl.StopForNewChat(stopTimeout.Token);
                }
                catch (OperationCanceledException) { }
            }
            else
            {
                // While this flag is set, CanSend is false, so nothing new can be sent during the
                // stop.
                _isStoppingPrevious = true;
                await NotifyTurn(ChatTurnState.StoppingPrevious);
                try
                {
                    CancelStream();
                    await WaitForClientTurnEnd(giveUpAt);
                }
                finally
                {
                    // The flag is cleared even if stopping throws. Otherwise CanSend would stay
                    // false.
                    _isStoppingPrevious = false;
                }
            }

            if (_turnDone is { } turnDone && !turnDone.Task.IsCompleted)
            {
                await Task.WhenAny(
                    turnDone.Task,
                    Task.Delay(Math.Max(0, (int)(giveUpAt - DateTime.UtcNow).TotalMilliseconds)));
            }
        }
    }
}
