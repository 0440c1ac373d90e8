using TELTATRO.Agents.Client.Widget.Models;
using TELTATRO.Agents.Client.Widget.Services;
using TELTATRO.Common.Logging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using System.Text;
using System.Text.Json;

namespace TELTATRO.Agents.Client.Widget
{
    public partial class ChatPanelView : ComponentBase, IDisposable
    {
        #region fields

        [Parameter] public ChatPanelMode Mode { get; set; } = ChatPanelMode.Panel;
        [Parameter] public EventCallback<string> OnCARReportData { get; set; }
        [Parameter] public List<string> FixedSkills { get; set; }
        /// <summary>
        /// The host app passed to the site assistant calls.
        /// </summary>
        [Parameter] public string? HostApp { get; set; }

        [Parameter] public IChatAPIClient? ChatClient { get; set; }
        [Parameter] public IAgentChatClient? AgentChatClient { get; set; }

        /// <summary>Whether to show the model selector dropdown even when FixedSkills is set.</summary>
        [Parameter] public bool ShowModelSelector { get; set; }
        [Parameter] public string? Title { get; set; }
        [Parameter] public string? Persona { get; set; }
        [Parameter] public bool EnablePublishActions { get; set; }
        [Parameter] public string? CurrentRoute { get; set; }
        [Parameter] public string? RouteLabel { get; set; }
        [Parameter] public IList<WelcomeAction>? WelcomeActions { get; set; }
        [Parameter] public string? EnabledVoices { get; set; }
        /// <summary>
        /// Layout for the conversation list: bubble rows (default) or a flat transcript.
        /// </summary>
        [Parameter] public ChatMessageLayout MessageLayout { get; set; } = ChatMessageLayout.Bubble;
        /// <summary>
        /// Icon style for the composer controls: font icons (default) or inline icons.
        /// </summary>
        [Parameter] public ChatIconSet IconSet { get; set; } = ChatIconSet.Font;
        /// <summary>
        /// Optional chips above the composer that prefill it with an example request.
        /// Null = no row.
        /// </summary>
        [Parameter] public IReadOnlyList<string>? QuickPrompts { get; set; }
        /// <summary>
        /// Host content injected right of the persona name in the header (e.g. a close button).
        /// </summary>
        [Parameter] public RenderFragment? HeaderActions { get; set; }
        /// <summary>
        /// Host content injected into its own row between the message area and the composer.
        /// </summary>
        [Parameter] public RenderFragment? AboveComposer { get; set; }
        /// <summary>
        /// Host content rendered above the message list — the place for a page-owned notice.
        /// </summary>
        [Parameter] public RenderFragment? Notices { get; set; }
        /// <summary>Composer textarea placeholder; null keeps the built-in default.</summary>
        [Parameter] public string? Placeholder { get; set; }
        /// <summary>Empty-state line; null keeps the built-in generic default.</summary>
        [Parameter] public string? EmptyText { get; set; }
        /// <summary>Composer keyboard hint (already-escaped HTML allowed); null keeps the built-in.</summary>
        [Parameter] public string? ComposerHint { get; set; }
        /// <summary>
        /// 0 (default) keeps the composer a compact one-line input; a positive value makes it fill
        /// the whole row and start at that many lines.
        /// </summary>
        [Parameter] public int ComposerMinLines { get; set; }
        /// <summary>
        /// Hide a failed tool call once the assistant's answer has moved past it.
        /// </summary>
        [Parameter] public bool HideRecoveredToolFailures { get; set; }
        /// <summary>Reports each change of the turn state.</summary>
        [Parameter] public EventCallback<ChatTurnState> OnTurnStateChanged { get; set; }
        /// <summary>Bare bool streaming callback for consumers that read the two-state <c>bool</c> shape.</summary>
        [Parameter] public EventCallback<bool> OnStreamingChanged { get; set; }
        /// <summary>One-shot end-of-turn report — completion and stop alike.</summary>
        [Parameter] public EventCallback<ChatTurnOutcome> OnTurnFinished { get; set; }

        /// <summary>
        /// Key under which the composer draft is kept in <c>IChatDraftStore</c>. Null = no stashing.
        /// </summary>
        [Parameter] public string? DraftKey { get; set; }

        /// <summary>
        /// The draft store to use right now, resolved lazily from the service provider.
        /// Null whenever the panel has no key to stash under.
        /// </summary>
        private IChatDraftStore? DraftStore
        {
            get
            {
                // No key means no store, even when one is registered.
                if (string.IsNullOrEmpty(DraftKey)) return null;
                if (!_draftStoreResolved)
                {
                    // The lookup runs once. A missing service is cached as null and is not looked
                    // up again.
                    _draftStore = ServiceProvider.GetService<IChatDraftStore>();
                    _draftStoreResolved = true;
                }
                return _draftStore;
            }
        }

        private void ClearDraft() => DraftStore?.Set(DraftKey, null);

        /// <summary>
        /// Called from JS with the composer's current text, so the draft is kept in the store.
        /// </summary>
        [JSInvokable]
        public void JsDraftChanged(string? text) => DraftStore?.Set(DraftKey, text);

        /// <summary>
        /// "business", "Business" and "BUSINESS" all match.
        /// </summary>
        private bool _isBusinessPersona => string.Equals(Persona, "Business", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Publish actions need the site assistant as well as the persona or the flag.
        /// </summary>
        private bool _publishActionsEnabled => (_isBusinessPersona || EnablePublishActions) && SiteAssistant != null;

        /// <summary>
        /// With HostApp "shop" and a business persona, the key is "b3chat:site:shop:conv".
        /// </summary>
        private string _persistKey =>
            string.IsNullOrEmpty(HostApp) || (!_isBusinessPersona && !EnablePublishActions)
                ? ""
                : "b3chat:site:" + HostApp + ":conv";

        private IList<WelcomeAction> _effectiveWelcome => WelcomeActions ?? _defaultBusinessWelcome;

        // The chat and site-assistant services of the resolved panel client
        private IAgentChatClient ActiveChat => CurrentPanelClient().Chat;
        private ISiteAssistantClient? SiteAssistant => CurrentPanelClient().SiteAssistant;

        private ChatPanelClient CurrentPanelClient()
        {
            // Re-resolve when the supplied clients change.
            if (_panelClient == null || !_panelClient.IsResolvedFrom(ChatClient, AgentChatClient))
                _panelClient = ChatPanelClient.Resolve(ChatClient, AgentChatClient, ServiceProvider);
            return _panelClient;
        }

        // Block catalog integration: the client is resolved lazily from the service provider.
        private IBlockCatalogClient? BlockCatalog
        {
            get
            {
                if (!_blockCatalogResolved)
                {
                    // As with the draft store, a null result is cached and not retried.
                    _blockCatalog = ServiceProvider.GetService<IBlockCatalogClient>();
                    _blockCatalogResolved = true;
                }
                return _blockCatalog;
            }
        }

        private bool _blockCatalogAvailable => ShowBlockCatalog && BlockCatalog != null;

        private string _rootID => "b3chat-root-" + _instanceID;
        private string _inputID => "b3chatInput-" + _instanceID;
        private string _messagesID => "b3chatMessages-" + _instanceID;
        private string _voiceSelectID => "b3chatVoice-" + _instanceID;
        private string _sidebarID => "b3chatSidebar-" + _instanceID;
        private string _toolLogID => "b3chatToolLog-" + _instanceID;
        private string _rightPanelID => "b3chatRightPanel-" + _instanceID;
        private string _themeClass => "b3chat-theme-" + Theme;
        /// <summary>
        /// Every mode other than FullPage gets the panel class.
        /// </summary>
        private string _modeClass => Mode == ChatPanelMode.FullPage ? "b3chat-fullpage" : "b3chat-panel-mode";
        private bool _isTranscript => MessageLayout == ChatMessageLayout.Transcript;
        private bool _isInline => IconSet == ChatIconSet.Inline;
        private bool _isComposerFillingRow => ComposerMinLines > 0;

        /// <summary>
        /// The picker needs the flag, at least one model, and either the selector override or no
        /// fixed skills.
        /// </summary>
        private bool _showModelPicker => ShowModelPicker && (ShowModelSelector || (FixedSkills == null)) && _models.Count > 0;

        // True for the whole wait after the user's message, while a previous reply is being
        // stopped, or while the chat client is not configured. The stopping-previous state is
        // read at render time from the turn control, the source of truth.
        private bool _composerDisabled => ActiveChat.IsStreaming || IsStoppingPreviousNow || !ActiveChat.IsConfigured;
        /// <summary>
        /// The turn control, when present, wins over the local field.
        /// </summary>
        private bool IsStoppingPreviousNow => _turnControl?.IsStoppingPrevious ?? _isStoppingPrevious;

        // True when a host subscribed to any of the three turn events.
        private bool HasTurnCallback =>
            OnTurnStateChanged.HasDelegate || OnStreamingChanged.HasDelegate || OnTurnFinished.HasDelegate;

        private string _hintID => "b3chatHint-" + _instanceID;

        private string PersonaName =>
            !string.IsNullOrWhiteSpace(Title)
                ? Title.Trim()
                : "The assistant";

        // "Message <name>" — name-first so the label confirms which agent is listening.
        private string MessageLabel =>
            "Message " + (string.IsNullOrWhiteSpace(Title) ? "the assistant" : Title.Trim());

        // What the status bar shows: the streaming status normally, but while a previous
        // reply is being stopped there is nothing streaming to report, so say so.
        private string StatusText => IsStoppingPreviousNow
            ? "Stopping the previous reply…"
            : ActiveChat.CurrentStatus;

        // The live partial reply, composed of typed blocks — see ChatMessagePart. Consecutive text
        // chunks accumulate in one Text block; any other block is inserted where it happened.
        private void AppendStreamText(string text)
        {
            // The gate is shared with the snapshot and recovery methods, so a render never reads
            // the list mid-append.
            lock (_partsGate)
            {
                // Consecutive chunks merge: "Hel" then "lo" give one Text block "Hello". With a
                // block added in between, the same chunks give three blocks: text, block, text.
                if (_streamParts.Count > 0 && _streamParts[^1].Kind == ChatMessagePartKind.Text)
                    _streamParts[^1].Text += text;
                else
                    _streamParts.Add(new ChatMessagePart(ChatMessagePartKind.Text, text));
            }

            // Growing text past a failure means the assistant recovered — see
            // MarkToolFailuresRecovered.
            if (!string.IsNullOrWhiteSpace(text)) MarkToolFailuresRecovered();
        }

        /// <summary>
        /// Flag every tool failure so far as recovered — the assistant is producing an answer now.
        /// </summary>
        private void MarkToolFailuresRecovered()
        {
            lock (_partsGate)
                foreach (var part in _streamParts.Where(part => part.Kind == ChatMessagePartKind.ToolFailure))
                    part.IsRecovered = true;
        }

        // The blocks of the live reply to show. With HideRecoveredToolFailures on, tool failures
        // are hidden while the reply is still running, and once it has ended only the recovered
        // ones stay hidden.
        private IReadOnlyList<ChatMessagePart> PartsToShow(bool isReplyEnded)
        {
            var parts = StreamPartsSnapshot();
            if (!HideRecoveredToolFailures) return parts;
            // While the reply runs, every tool failure is dropped. Once it has ended, only
            // failures never marked recovered come back.
            return parts
                .Where(part => part.Kind != ChatMessagePartKind.ToolFailure || (isReplyEnded && !part.IsRecovered))
                .ToList();
        }

        // A whole non-text block, so the next text chunk starts a fresh block after it.
        private void AddStreamBlock(ChatMessagePartKind kind, string text, bool isRetryable = false)
        {
            lock (_partsGate)
                _streamParts.Add(new ChatMessagePart(kind, text) { IsLive = true, IsRetryable = isRetryable });
        }

        // Copies for render, under the gate — the render neither sees a half-appended list nor
        // shares items the turn is still mutating.
        private IReadOnlyList<ChatMessagePart> StreamPartsSnapshot()
        {
            // New part objects are returned, so later edits to Text or IsRecovered on the live
            // parts do not reach a list already handed to the render.
            lock (_partsGate)
                return _streamParts.Select(part => new ChatMessagePart(part.Kind, part.Text)
                {
                    IsLive = part.IsLive,
                    IsRecovered = part.IsRecovered,
                    IsRetryable = part.IsRetryable
                }).ToList();
        }

        private void ClearStream()
        {
            lock (_partsGate)
                _streamParts.Clear();
        }

        /// <summary>
        /// Drop the held-back blocks, the orphan blocks and the retry offers alongside a
        /// conversation reset.
        /// </summary>
        private void ForgetKeptParts()
        {
            _keptParts.Clear();
            _orphanParts = null;
            _retryTurns.Clear();
        }

        /// <summary>
        /// The kept blocks an assistant message should render after its saved body; null for any
        /// other message.
        /// </summary>
        private IReadOnlyList<ChatMessagePart>? TrailingFor(ChatMessage message) =>
            message.Role == "assistant" ? _keptParts.GetValueOrDefault(message) : null;

        /// <summary>
        /// The kept blocks a non-assistant message owns, rendered right after the message's own
        /// body; null for an assistant message.
        /// </summary>
        private IReadOnlyList<ChatMessagePart>? BlocksAfter(ChatMessage message) =>
            message.Role != "assistant" ? _keptParts.GetValueOrDefault(message) : null;

        /// <summary>
        /// Retry a failed turn: drop its kept blocks and retry offer, take the failed turn back
        /// from the chat client where supported, then stream again under the original prompt
        /// and attachments.
        /// </summary>
        private void RetryFailedTurn(ChatMessagePart part)
        {
            // Removing the retry offer first makes a second click on the same block a no-op.
            // Nothing happens while sending is blocked.
            if (!CanSend || !_retryTurns.Remove(part, out var turn)) return;
            foreach (var message in turn.Messages) _keptParts.Remove(message);
            // The orphan blocks are dropped only when this block is one of them.
            if (_orphanParts != null && _orphanParts.Contains(part)) _orphanParts = null;

            // The failed turn is taken back only when the chat client supports it. Otherwise its
            // messages stay in the history before the resend.
            if (ActiveChat is IChatTurnRetry retryable) retryable.TakeBackFailedTurn(turn.Messages);
            // This render lets the removed blocks disappear before the new stream starts.
            StateHasChanged();
            StreamResponse(turn.Text, turn.ExtraSystemContext, turn.AttachedFiles);
        }

        /// <summary>The page's own load-failure report. Null means there was nothing wrong.</summary>
        [Parameter] public ChatLoadFailure? LoadFailure { get; set; }
        /// <summary>
        /// Fired by the banner's Try again button. Absent this the banner still shows, just
        /// without a button.
        /// </summary>
        [Parameter] public EventCallback OnRetryLoad { get; set; }

        /// <summary>
        /// The retry button shows only when there is BOTH a retryable failure and somewhere
        /// to report the retry to.
        /// </summary>
        private EventCallback RetryLoadCallback =>
            LoadFailure is { IsRetryable: true } && OnRetryLoad.HasDelegate ? OnRetryLoad : default;

        private string _currentVoiceName =>
            _voices.FirstOrDefault(v => v.FriendlyID == _selectedVoiceCode)?.Name ?? "Default site voice";
        private bool _showApproveButton
        {
            get
            {
                // The button stays hidden in review, while changes are pending, during streaming
                // and for non-business personas. It also needs an assistant message last.
                if (!_isBusinessPersona || ActiveChat.IsStreaming || _inReview || _hasPendingChanges) return false;
                var msgs = ActiveChat.DisplayMessages;
                if (msgs.Count == 0) return false;
                var last = msgs[msgs.Count - 1];
                if (last.Role != "assistant") return false;
                var content = last.Content ?? "";
                var tail = (content.Length > ApprovalCueTailChars ? content[^ApprovalCueTailChars..] : content).ToLowerInvariant();
                return _approvalCues.Any(c => tail.Contains(c));
            }
        }

        /// <summary>
        /// "Approve": send "Yes, go ahead." as a normal chat request.
        /// </summary>
        private void ApproveLastAsk() => StreamResponse("Yes, go ahead.");

        #endregion

        protected override void OnParametersSet()
        {
            // This runs on every parameter change, so the limits and the agent name follow the
            // current parameters.
            AttachTurnControl();
            _intake.Limits = AttachmentLimits;
            // This uses the same fallback name as the message label.
            _intake.AgentName = string.IsNullOrWhiteSpace(Title) ? "the assistant" : Title.Trim();
        }

        protected override async Task OnInitializedAsync()
        {
            // Initialization runs before the first parameter pass, so the turn control is attached
            // here before the awaits below.
            AttachTurnControl();
            _username = Username;

            if (Mode == ChatPanelMode.FullPage)
            {
                // A single try covers all four loads. The first failure skips the rest and leaves
                // an entry in the tool log.
                try
                {
                    _conversations = await ActiveChat.ListConversations();
                    _models = await ActiveChat.LoadModels();
                    var defaultModel = await ActiveChat.GetDefaultModel();
                    // A null default keeps whatever model is already selected.
                    if (defaultModel != null) _selectedModel = defaultModel;

                    _skills = await ActiveChat.LoadSkills();
                }
                catch (Exception ex)
                {
                    _toolLog.Add(new ToolLogEntry { Text = "Init error: " + ex.Message, Type = "error", Icon = "✗" });
                }
            }
            else
            {
                try
                {
                    _models = await ActiveChat.LoadModels();
                    var defaultModel = await ActiveChat.GetDefaultModel();
                    if (defaultModel != null) _selectedModel = defaultModel;
                }
                catch { }
            }

            // Fixed skills replace the selection outright.
            if (FixedSkills != null)
                _selectedSkills = new HashSet<string>(FixedSkills);

            if (!string.IsNullOrWhiteSpace(EnabledVoices))
            {
                try
                {
                    _voices = await ActiveChat.LoadVoices(EnabledVoices);
                }
                catch { _voices = new List<VoiceInfo>(); }
            }
        }

        private async Task RefreshRequiredAction()
        {
            if (SiteAssistant is not { } assistant) return;
            try
            {
                var status = await assistant.GetSiteStatus(ActiveChat.CurrentConversationID, HostApp);
                // The status arrives after an await, so state changes and the render are
                // marshalled onto the renderer.
                await InvokeAsync(() =>
                {
                    _hasPendingChanges = status.HasPending;
                    _requiredAction = status.Action ?? "none";
                    // Only "refresh" and "publish" are remembered, so a later "none" does not
                    // erase the last real action.
                    if (_requiredAction is "refresh" or "publish") _lastRequiredAction = _requiredAction;
                    StateHasChanged();
                });
            }
            catch (Exception ex) { ErrorLogger.AddWarningToErrorLog("RefreshRequiredAction failed", ex); }
        }

        // Reload the page on demand (the Reload button) — via JS, since the panel doesn't own
        // routing.
        private async Task RefreshPage()
        {
            try { await JS.InvokeVoidAsync("B3Chat.hardReload"); }
            catch (Exception ex) { ErrorLogger.AddWarningToErrorLog("Page reload failed", ex); }
        }

        // ── Publish (Publish / Retry flow) ──────────────────────────────────────

        private void OpenPublishConfirm() { _publishState = PublishState.Confirming; StateHasChanged(); }
        private void CancelPublish() { _publishState = PublishState.Idle; StateHasChanged(); }
        /// <summary>
        /// Retry reopens the confirmation rather than publishing at once.
        /// </summary>
        private void RetryPublish() { _publishState = PublishState.Confirming; StateHasChanged(); }

        private async Task DoPublish()
        {
            // Without a host app or site assistant, publish does nothing and the state stays
            // unchanged.
            if (string.IsNullOrEmpty(HostApp) || SiteAssistant is not { } assistant) return;
            _publishState = PublishState.Publishing;
            StateHasChanged();
            var result = await assistant.PublishSite(HostApp, ActiveChat.CurrentConversationID);
            // On success the server message is replaced by a fixed text.
            _publishMessage = result.Success ? "Restart triggered." : result.Message;
            _publishState = result.Success ? PublishState.Deployed : PublishState.Error;
            StateHasChanged();
        }

        // Dismiss: discard the agent's uncommitted work without publishing.
        private async Task DismissPublish()
        {
            // The reload poll is stopped before dismissing, so it cannot report a reload for work
            // being thrown away.
            _pollCts?.Cancel();
            if (!string.IsNullOrEmpty(HostApp) && SiteAssistant is { } assistant)
            {
                var result = await assistant.DismissChanges(HostApp, ActiveChat.CurrentConversationID);
                // On failure nothing is reset, so the pending changes and the publish state stay
                // as they were.
                if (!result.Success) { StateHasChanged(); return; }
            }
            _hasPendingChanges = false;
            _pollActive = false;
            _publishState = PublishState.Idle;
            _autoReloadStatus = "";
            StateHasChanged();
        }

        // Poll the site assistant's reload status for the hot-reload trigger.
        // If it reports "building", the rebuild is still in progress — extend the deadline
        // (up to a hard 30 seconds) rather than giving up.
        private async Task PollReloadStatus(long since, int generation)
        {
            if (string.IsNullOrEmpty(HostApp) || SiteAssistant is not { } siteAssistant) return;

            _pollCts?.Cancel();
            var cts = new CancellationTokenSource();
            _pollCts = cts;
            try
            {
                var deadline = DateTime.UtcNow.AddSeconds(10);
                // The window is a soft 10 s, pushed another 10 s past each "building" report made
                // before the 30 s mark. A "building" at 29.9 s therefore allows polling until
                // about 39.9 s after the start.
                var hardDeadline = DateTime.UtcNow.AddSeconds(30);
                while (DateTime.UtcNow < deadline && !cts.Token.IsCancellationRequested)
                {
                    // The first status check comes 2 s after the start, then one check every 2 s.
                    // After ConfigureAwait(false) the loop may run off the render context, which
                    // is why the re-render below goes through InvokeAsync.
                    await Task.Delay(2000, cts.Token).ConfigureAwait(false);
                    if (cts.Token.IsCancellationRequested) break;
                    try
                    {
                        var status = await siteAssistant.GetReloadStatus(HostApp, since, cts.Token);
                        if (status == "hot_reload" || status == "restarted")
                        {
                            // Returning still runs the finally block, which ends the banner for
                            // this generation.
                            _autoReloadStatus = status;
                            return;
                        }
                        // Server is rebuilding — extend but cap at 30s.
                        if (status == "building" && DateTime.UtcNow < hardDeadline)
                        {
                            deadline = DateTime.UtcNow.AddSeconds(10);
                        }
                    }
                    catch { /* ignore transient errors and keep polling */ }
                }
            }
            finally
            {
                // A cancelled poll (rapid clicks → new poll start) must not clobber the new poll's
                // active banner or its _pollCts reference. The loop may have ended off the render
                // context, and _pollCts is cancelled on it, so the field is cleared and the source
                // disposed there.
                await InvokeAsync(() =>
                {
                    if (_pollCts == cts) _pollCts = null;
                    cts.Dispose();
                });
                // Only the newest poll clears the active flag. An older poll that ends late must
                // not hide the banner of the poll that replaced it.
                if (_pollGeneration == generation)
                {
                    _pollActive = false;
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        // ── Commit → Revert (review step) ───────────────────────────────────────
        // In the review step the user either commits the changes or reverts them, each after
        // a confirmation.

        private void OpenCommitConfirm() => _commitState = ReviewActionState.Confirming;
        private void CancelCommit() => _commitState = ReviewActionState.Idle;
        private void OpenRevertConfirm() => _revertState = ReviewActionState.Confirming;
        private void CancelRevertConfirm() => _revertState = ReviewActionState.Idle;

        // "Work on it some more" — close the review UI and continue chatting in place. No publish,
        // no commit, no revert, so the uncommitted work stays where it is.
        private void DoWorkOnIt()
        {
            _inReview = false;
            _commitState = ReviewActionState.Idle;
            _revertState = ReviewActionState.Idle;
            StateHasChanged();
        }

        private async Task DoCommit()
        {
            if (string.IsNullOrEmpty(HostApp) || SiteAssistant is not { } assistant) return;
            _commitState = ReviewActionState.Working;
            StateHasChanged();
            var result = await assistant.CommitChanges(HostApp, ActiveChat.CurrentConversationID);
            _commitMessage = result.Message;
            _commitState = result.Success ? ReviewActionState.Done : ReviewActionState.Error;
            if (result.Success)
            {
                _hasPendingChanges = false;
                _inReview = false;
                // A commit ends the conversation. History, live blocks, tool log and the saved
                // conversation are all cleared, and the persisted id is reset.
                ActiveChat.ClearHistory(); ClearStream(); _toolLog.Clear();
                await ClearPersistedConversation(); _lastPersistedConvID = null;
            }
            StateHasChanged();
        }

        // "Cancel Changes" from the review — revert the uncommitted changes without publishing.
        // On success flips _postRevert; if the revert fails, _revertState holds the error so the
        // user can retry.
        private async Task DoRevertFromReview()
        {
            if (string.IsNullOrEmpty(HostApp) || SiteAssistant is not { } assistant) return;
            _revertState = ReviewActionState.Working;
            StateHasChanged();
            var result = await assistant.CancelChanges(HostApp, ActiveChat.CurrentConversationID);
            _revertMessage = result.Message;
            _revertState = result.Success ? ReviewActionState.Done : ReviewActionState.Error;
            if (result.Success)
            {
                _hasPendingChanges = false;
                _inReview = false;
                // On success the result is reported through the post-revert state, so the revert
                // state drops back to Idle right away.
                _revertState = ReviewActionState.Idle;
                _postRevert = true;
                ActiveChat.ClearHistory(); ClearStream(); _toolLog.Clear();
                await ClearPersistedConversation(); _lastPersistedConvID = null;
            }
            StateHasChanged();
        }

        // Copy a plain-text transcript of the conversation to the clipboard via the page's
        // clipboard helper. Shows a brief success tick after, then reverts.
        private async Task CopyChatToClipboard()
        {
            var sb = new StringBuilder();
            foreach (var m in ActiveChat.DisplayMessages)
            {
                var who = m.Role == "user" ? "You" : "Assistant";
                sb.Append(who).Append(":\n").Append(m.Content).Append("\n\n");
            }
            // TrimEnd drops the trailing blank line after the last message.
            var text = sb.ToString().TrimEnd();
            if (string.IsNullOrEmpty(text)) return;

            try
            {
                // Nothing is sent to JS for an empty transcript. Messages with any role other than
                // "user" are labelled Assistant.
                var ok = await JS.InvokeAsync<bool>("B3Chat.copyToClipboard", text);
                if (ok)
                {
                    _copyJustDone = true;
                    StateHasChanged();
                    // The reset runs after 1.5 s off the render context, hence the InvokeAsync.
                    _ = Task.Run(async () =>
                    {
                        await Task.Delay(1500);
                        _copyJustDone = false;
                        await InvokeAsync(StateHasChanged);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.AddWarningToErrorLog("Copy to clipboard failed", ex);
            }
        }

        // Transition helpers shared by the confirm dialogs and the review buttons.
        private void DismissCommitResult() { _commitState = ReviewActionState.Idle; _commitMessage = ""; StateHasChanged(); }
        private void DismissRevertResult() { _revertState = ReviewActionState.Idle; _revertMessage = ""; StateHasChanged(); }
        private void DismissPostRevert() { _postRevert = false; StateHasChanged(); }
        // Jump from the post-revert review straight into a publish — re-uses the same
        // Confirm modal the banner Publish button opens.
        private void PostRevertPublish() { _postRevert = false; OpenPublishConfirm(); }

        // Cancel the in-flight edit without committing.
        private void OpenCancelConfirm() => _cancelState = CancelState.Confirming;
        private void CancelCancel() => _cancelState = CancelState.Idle;
        private void DismissCancel() { _cancelState = CancelState.Idle; _cancelMessage = ""; }

        private async Task DoCancel()
        {
            if (string.IsNullOrEmpty(HostApp) || SiteAssistant is not { } assistant) return;
            _cancelState = CancelState.Cancelling;
            StateHasChanged();
            // Cancel uses the same server call as the review revert and ends in the same
            // post-revert state.
            var result = await assistant.CancelChanges(HostApp, ActiveChat.CurrentConversationID);
            _cancelMessage = result.Message;
            if (result.Success)
            {
                _cancelState = CancelState.Idle;
                _hasPendingChanges = false;
                _postRevert = true;
                ActiveChat.ClearHistory(); ClearStream(); _toolLog.Clear();
                await ClearPersistedConversation(); _lastPersistedConvID = null;
            }
            else _cancelState = CancelState.Error;
            StateHasChanged();
        }
    }
}
