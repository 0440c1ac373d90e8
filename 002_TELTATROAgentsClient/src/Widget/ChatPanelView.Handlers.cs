using System.Runtime.CompilerServices;
using TELTATRO.Agents.Client.Widget.Attachments;
using TELTATRO.Agents.Client.Widget.Models;
using TELTATRO.Agents.Client.Widget.Services;
using TELTATRO.Agents.Core;
using TELTATRO.Common.Logging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace TELTATRO.Agents.Client.Widget;

/// <summary>
///     The chat panel. It has no knowledge of any particular AI backend or storage.
/// </summary>
public partial class ChatPanelView : ComponentBase, IDisposable
{
    /// <summary>
    ///     Sends a message, exactly as though the end user had typed it and pressed Send, and
    ///     streams the assistant's reply in the panel. Does nothing if it cannot send at present
    ///     or if the message is empty. This starts the reply; it does not await it finishing.
    /// </summary>
    public Task Send(string text, IReadOnlyList<string>? attachedFiles = null)
    {
        // Text of only whitespace is ignored like empty text.
        if (!CanSend || string.IsNullOrWhiteSpace(text))
        {
            return Task.CompletedTask;
        }

        // Not awaited: the returned task completes while the reply is still streaming.
        StreamResponse(text, extraSystemContext: null, attachedFiles: attachedFiles);

        return Task.CompletedTask;
    }

    // ---- File attachments -------------------------------------------------
    //
    // The picker, a drop of files onto the panel and paste all stage files. The browser reads
    // each file (b3agents-attach.js) and sends it up in chunks of text over JS interop; this
    // end only stages it.

    /// <summary>Whether this chat takes files sent to it: only <see cref="IAttachmentReceivingChatClient"/>.</summary>
    private bool _acceptsAttachments => ActiveChat is IAttachmentReceivingChatClient;

    /// <summary>The ID of this chat's Attach button.</summary>
    private string _attachButtonID => "b3chatAttach-" + _instanceID;

    /// <summary>
    ///     The ID of a staged file's remove button. Per chat, like the other control IDs here.
    /// </summary>
    private string RemoveButtonID(Guid fileID) =>
        $"b3chatAttachRemove-{_instanceID}-{fileID:N}";

    private string RemoveUploadButtonID(string uploadID) =>
        "b3chatAttachRemove-" + _instanceID + "-" + uploadID;

    /// <summary>The Attach button was clicked: clears the problems shown so far.</summary>
    [JSInvokable]
    public void StartAttaching()
    {
        _intake.ClearProblems();

        StateHasChanged();
    }

    /// <summary>
    ///     A file came; the browser is about to send it up in chunks. Returns the ID the later
    ///     calls (<see cref="AppendAttachmentChunk"/>) quote, or "" where the file must not be
    ///     taken at all (this chat takes no files, or the composer is disabled).
    /// </summary>
    [JSInvokable]
    public string BeginAttachment(string fileName, string mediaType, long sizeBytes, string? previewUrl,
                                  bool? isFolder = null)
    {
        // An empty ID refuses the file. No upload is begun and no chip appears.
        if (!_acceptsAttachments || _composerDisabled)
        {
            return "";
        }

        // Re-rendered so the arriving file's chip shows before any chunk comes.
        string uploadID = _intake.Begin(fileName, mediaType, sizeBytes, previewUrl, isFolder); StateHasChanged(); return uploadID;
    }

    /// <summary>Another chunk of that file; false where no more are wanted.</summary>
    [JSInvokable]
    public bool AppendAttachmentChunk(string uploadID, int index, string chunk)
    {
        if (_intake.Append(uploadID, index, chunk))
        {
            StateHasChanged();
        }

        // This tells the browser whether the upload is still wanted, not whether this chunk was
        // taken. A cancelled or unknown upload gives false, and the browser stops sending.
        // Append's result decides only whether to re-render.
        return _intake.IsArriving(uploadID);
    }

    /// <summary>The file is whole: expectedChunks is how many pieces it was sent in.</summary>
    [JSInvokable]
    public void CompleteAttachment(string uploadID, int expectedChunks)
    {
        _intake.Complete(uploadID, expectedChunks);

        StateHasChanged();
    }

    /// <summary>The browser stopped sending the file, with a message.</summary>
    [JSInvokable]
    public void CancelAttachment(string uploadID, string message)
    {
        _intake.Cancel(uploadID, message);

        StateHasChanged();
    }

    /// <summary>A drag or a browser's reading leaves a message here.</summary>
    [JSInvokable]
    public void NotifyAttachmentError(string message)
    {
        _intake.Fail(message);

        StateHasChanged();
    }

    /// <summary>A file is being dragged over the panel, or has left it.</summary>
    [JSInvokable]
    public void SetDragHover(bool hovering)
    {
        // Repeated reports of the same state cost no render.
        if (_isDragHover == hovering)
        {
            return;
        }

        _isDragHover = hovering; StateHasChanged();
    }

    /// <summary>
    ///     Loads the attachment script and wires paste, drop and the file picker to this chat,
    ///     with a slice size suited to the renderer. A failure is logged as a warning and leaves
    ///     the chat usable without those.
    /// </summary>
    private async Task WireAttachments()
    {
        // Set before the first await and left set when loading fails, so the flag reads true from
        // the start of the attempt.
        _attachWired = true;

        try
        {
            _attachModule = await JS.InvokeAsync<IJSObjectReference>
                ("import", "./_content/TELTATRO.Agents.Client/b3agents-attach.js");

            _unwire = await _attachModule.InvokeAsync<IJSObjectReference>
                ("wire", _rootRef, _mainRef, _fileInputRef, _dotNetRef, SliceChars());
        }
        catch (Exception e) when (e is JSException or JSDisconnectedException
                                       or InvalidOperationException or TaskCanceledException)
        {
            ErrorLogger.AddWarningToErrorLog(
                "The attach script could not be loaded; paste, drop and the file picker are off", e);
        }
    }

    /// <summary>
    ///     Characters per slice the script sends files in: large for a local renderer (WebView or
    ///     WebAssembly), small otherwise. An unknown renderer, or a failure to tell, gets the
    ///     small size.
    /// </summary>
    private int SliceChars()
    {
        try
        {
            // From the browser, a Server renderer's interop calls go over the SignalR circuit,
            // which limits message size. Local renderers have no such hop, so they get large
            // slices.
            if (RendererInfo.Name is "WebView" or "WebAssembly")
            {
                return LocalSliceChars;
            }
        }
        catch (Exception)
        {
            // No renderer at all (or one that never says which it is).
        }

        return ServerSliceChars;
    }

    /// <summary>Opens the OS file chooser at the shared input.</summary>
    private async Task OpenFilePicker()
    {
        if (_attachModule is null)
        {
            return;
        }

        try
        {
            await _attachModule.InvokeVoidAsync("openPicker", _fileInputRef);
        }
        catch (JSException)
        {
            // The chat window can be going away: there is nothing more to do.
        }
    }

    /// <summary>
    ///     Removes a staged file from the tray, moves the focus to the chip now at its place (or
    ///     to the Attach button when there is none) and releases the file's preview URL.
    /// </summary>
    private void RemoveAttachment(Guid fileID)
    {
        var file = _intake.Staged.FirstOrDefault(file => file.ID == fileID);

        if (file is null)
        {
            return; // The tray changed first: the chip went on its own.
        }

        // Found before the removal, because afterwards this ID is no longer in the list. The chip
        // that slides into the same position takes the focus. With a tray of A, B, C, removing B
        // (index 1) focuses C, which is then at index 1. Removing C (index 2) leaves two chips, so
        // the Attach button takes the focus.
        int index = RemoveButtonIDsInTrayOrder().IndexOf(RemoveButtonID(fileID));

        // Removed first, because FocusTheChipAt reads the tray as it is after the removal.
        _intake.Remove(fileID); FocusTheChipAt(index);

        // The file's preview URL, once its chip is gone.
        if (file.PreviewUrl is { } url)
        {
            ReleasePreviews(new[] { url });
        }
    }

    /// <summary>
    ///     Cancels an upload still arriving, with the same focus move as removing a staged file.
    /// </summary>
    private void RemoveUpload(string uploadID)
    {
        var upload = _intake.Uploads.FirstOrDefault(upload => upload.ID == uploadID);

        if (upload is null)
        {
            return; // It finished, or went, first.
        }

        int index = RemoveButtonIDsInTrayOrder().IndexOf(RemoveUploadButtonID(uploadID));

        // A null message marks this as the person's own cancel, unlike the browser's, which
        // carries one.
        _intake.Cancel(uploadID, null); FocusTheChipAt(index);

        // The preview URL the upload's chip was showing, if any.
        if (upload.PreviewUrl is { } url)
        {
            ReleasePreviews(new[] { url });
        }
    }

    /// <summary>
    ///     Every chip's remove button in tray order, finished chips then the ones still arriving.
    /// </summary>
    private List<string> RemoveButtonIDsInTrayOrder() =>
        _intake.Staged.Select(file => RemoveButtonID(file.ID))
            .Concat(_intake.Uploads.Select(upload => RemoveUploadButtonID(upload.ID))).ToList();

    /// <summary>
    ///     Marks the control that takes the focus on the next render: the chip now at the given
    ///     position in the tray or, where there is none, the Attach button.
    /// </summary>
    private void FocusTheChipAt(int index)
    {
        var buttons = RemoveButtonIDsInTrayOrder();

        // The list must follow the tray as drawn, or the focus lands on a different chip.
        _pendingFocusID = index < buttons.Count ? buttons[index] : _attachButtonID;
    }

    /// <summary>
    ///     Hands the staged files to the AI client. True when the caller may send (no attachment
    ///     client, nothing staged, or the handover succeeded). False while an upload is still in
    ///     progress, or when the handover fails: the files are then put back in the tray.
    /// </summary>
    private async Task<bool> HandOverAttachments()
    {
        // Such a chat never stages anything, since BeginAttachment refuses files for it.
        if (ActiveChat is not IAttachmentReceivingChatClient attachments)
        {
            return true;
        }

        // Sending waits for every upload to finish. Nothing is taken, even when some files are
        // already staged.
        if (_intake.IsUploading)
        {
            return false;
        }

        if (_intake.Staged.Count == 0)
        {
            // Nothing to hand over, but the problems of earlier attempts are cleared so they do
            // not outlive this send.
            _intake.ClearProblems();

            return true;
        }

        // Taken out of the tray before the await. Files staged while the handover runs stay behind
        // for the next message, and only these are put back if it fails.
        var taken = _intake.TakeStaged();

        try
        {
            var drafts = taken.Select(file => new DraftAttachment(file.FileName, file.Bytes,
                file.MediaType)).ToList();

            // Not tied to any token, so the reply's cancellation does not stop the handover. A
            // cancellation thrown from here, such as a client timeout, is a failed handover.
            await attachments.StoreAttachmentsForNextTurn(
                new StoreAttachmentsRequest(drafts), CancellationToken.None);
        }
        catch (Exception e)
        {
            ErrorLogger.AddToErrorLog(e, "The attached files could not be saved; the message was held back.");

            _intake.Restore(taken);
            // Restored first, so the problem shows next to the files it concerns.
            _intake.Fail("The attached files could not be saved, so the message was not sent: " + e.Message);

            StateHasChanged();

            return false;
        }

        // Handed over: those preview URLs will not be drawn again.
        ReleasePreviews(taken.Select(file => file.PreviewUrl).OfType<string>().ToList());
        // Released only after a successful handover. On failure the chips are back in the tray and
        // still draw these previews.
        StateHasChanged();

        return true;
    }

    private async Task ReleasePreviews(IReadOnlyList<string> previews)
    {
        if (_attachModule is null || previews.Count == 0)
        {
            return;
        }

        try
        {
            await _attachModule.InvokeVoidAsync("releasePreviews", previews);
        }
        catch (Exception e) when (e is JSException or JSDisconnectedException
                                       or ObjectDisposedException or TaskCanceledException)
        {
            // The module is gone with its page: the URLs went with it.
        }
    }

    private async Task UnwireAttachments()
    {
        try
        {
            if (_unwire is not null)
            {
                // The script's listeners are undone through the reference before it is released.
                // It cannot be called after DisposeAsync.
                await _unwire.InvokeVoidAsync("dispose");
                await _unwire.DisposeAsync();
            }

            if (_attachModule is not null)
            {
                // The module goes last, after the wiring it made.
                await _attachModule.DisposeAsync();
            }
        }
        catch (Exception e) when (e is JSException or JSDisconnectedException
                                       or ObjectDisposedException or TaskCanceledException)
        {
            // The page is being replaced: what was wired with it is already gone.
        }
    }

    private async Task UseQuickPrompt(string prompt)
    {
        await JS.InvokeVoidAsync("B3Chat.setTextareaValue", _inputID, prompt);
        await JS.InvokeVoidAsync("B3Chat.focusElement", _inputID);
    }

    private static string ToolFailureText(ChatStreamEvent evt)
    {
        string? label = evt.Label?.Trim();
        string? detailed = evt.ErrorMessage?.Trim();

        if (string.IsNullOrEmpty(detailed))
        {
            return string.IsNullOrEmpty(label) ? "A tool call failed." : label;
        }

        // The label is added only where the error text does not already contain it, ignoring case.
        // Label "Search" with error "timeout" gives "Search: timeout". The same label with "search
        // failed: timeout" gives the error text alone.
        if (!string.IsNullOrEmpty(label) &&
            !detailed.Contains(label, StringComparison.OrdinalIgnoreCase))
        {
            return label + ": " + detailed;
        }

        return detailed;
    }

    // ---- Scrolling ----

    /// <summary>
    ///     Brings the log to the bottom of the conversation.
    /// </summary>
    private async Task ScrollToBottom()
    {
        // Every failure is swallowed, the page going away included. Scrolling is not worth an
        // error.
        try { await JS.InvokeVoidAsync("B3Chat.scrollToBottom", _messagesID); } catch { }
    }

    /// <summary>
    ///     Follows a streamed reply down as it arrives, but only while the log is at the bottom.
    /// </summary>
    private async Task ScrollToBottomIfPinned()
    {
        try { await JS.InvokeVoidAsync("B3Chat.scrollToBottomIfPinned", _messagesID); } catch { }
    }

    // ---- Conversations ----

    /// <summary>Starts an empty conversation and focuses the input.</summary>
    private async Task NewConversation()
    {
        try
        {
            // Created before anything is detached or replaced: if creation throws, the shown
            // conversation and its stream carry on untouched.
            string id = await ActiveChat.CreateConversation();

            // Before the conversation changes: a stream still running for the one being left
            // would otherwise write itself into the new log.
            DetachStream();

            ActiveChat.SetConversation(id, new List<Models.ChatMessage>()); _toolLog.Clear();

            _conversations = await ActiveChat.ListConversations();

            CloseSidebar();
            StateHasChanged();

            await JS.InvokeVoidAsync("B3Chat.focusElement", _inputID);
        }
        catch (Exception e)
        {
            AddToolLog($"Error: {e.Message}", type: "error", icon: "✗");
        }
    }

    /// <summary>Opens a conversation: its log replaces the chat window's.</summary>
    private async Task LoadConversation(string id)
    {
        try
        {
            // The conversation is already shown and still streaming: nothing to load.
            if (ActiveChat.IsStreaming && id == ActiveChat.CurrentConversationID)
            {
                return;
            }

            // Loaded before the detach, for the same reason: a failed load leaves the shown
            // conversation as it was.
            var messages = await ActiveChat.LoadConversation(id);

            // Before the conversation changes: a stream still running for the one being left
            // would otherwise write itself into this log.
            DetachStream();

            ActiveChat.SetConversation(id, messages); _toolLog.Clear();

            _conversations = await ActiveChat.ListConversations();

            CloseSidebar();
            StateHasChanged();

            await ScrollToBottom();
        }
        catch (Exception e)
        {
            AddToolLog($"Error: {e.Message}", type: "error", icon: "✗");
        }
    }

    /// <summary>Deletes a conversation.</summary>
    private async Task DeleteConversation(string id)
    {
        try
        {
            if (id == ActiveChat.CurrentConversationID)
            {
                // Only deleting the shown conversation stops its stream. Deleting any other leaves
                // a running reply alone.
                DetachStream();
            }

            await ActiveChat.DeleteConversation(id);

            _conversations = await ActiveChat.ListConversations();

            StateHasChanged();
        }
        catch (Exception e)
        {
            AddToolLog($"Error: {e.Message}", type: "error", icon: "✗");
        }
    }

    // ---- Panel toggling ----

    /// <summary>Toggles the conversation sidebar. Syncs _mobileOverlay.</summary>
    private void ToggleSidebar()
    {
        _sidebarCollapsed = !_sidebarCollapsed;
        // The overlay is on exactly while the sidebar is open.
        _mobileOverlay = !_sidebarCollapsed;
    }

    /// <summary>Closes the sidebar and clears the overlay mode.</summary>
    private void CloseSidebar() { _sidebarCollapsed = true; _mobileOverlay = false; }

    /// <summary>Toggles the right panel. Does not affect the left sidebar.</summary>
    private void ToggleRightPanel() => _rightPanelOpen = !_rightPanelOpen;

    /// <summary>Closes the right panel and clears overlay mode.</summary>
    private void CloseRightPanel() { _rightPanelOpen = false; _mobileOverlay = false; }

    /// <summary>Closes all panels (sidebar, right panel) and their overlay modes.</summary>
    private void CloseAllPanels() { _sidebarCollapsed = true; _rightPanelOpen = false; _mobileOverlay = false; }

    // ---- Block catalog (sidebar panel) ----

    /// <summary>
    ///     Toggles the block catalog. On first open, loads the catalog via IBlockCatalogClient,
    ///     where one is registered.
    /// </summary>
    private async Task ToggleBlockCatalog()
    {
        _showBlockCatalog = !_showBlockCatalog;
        _showVoicePicker   = false;
        _showChatHistory   = false;
        // An empty list counts as not loaded yet. A catalog that failed to load, or that has no
        // blocks, is fetched again on every open.
        if (_showBlockCatalog && _blockCatalogItems.Count == 0)
        {
            var catalog = BlockCatalog;
            if (catalog is not null)
            {
                try { _blockCatalogItems = await catalog.GetBlocks(); }
                catch (Exception e) { ErrorLogger.AddToErrorLog(e, "Failed to load block catalog"); }
            }
        }
        StateHasChanged();
    }

    /// <summary>Opens the block catalog fragment from the composer icon. Also loads catalog on first open.</summary>
    private async Task OpenBlockCatalog()
    {
        // Unlike the toggle, this only ever opens the catalog. When it is already open, it just
        // hides the other fragments.
        if (!_showBlockCatalog)
            await ToggleBlockCatalog();
        else
        {
            _showVoicePicker = false;
            _showChatHistory = false;
            StateHasChanged();
        }
    }

    /// <summary>Closes the block catalog fragment.</summary>
    private void CloseBlockCatalog() { _showBlockCatalog = false; StateHasChanged(); }

    /// <summary>Opens the voice picker fragment.</summary>
    private void OpenVoicePicker() { _showVoicePicker = true; _showBlockCatalog = false; _showChatHistory = false; StateHasChanged(); }

    /// <summary>Closes the voice picker fragment.</summary>
    private void CloseVoicePicker() { _showVoicePicker = false; StateHasChanged(); }

    /// <summary>Selects a voice for outgoing messages from the voice picker.</summary>
    private void SelectVoice(string code) { _selectedVoiceCode = code ?? ""; StateHasChanged(); }

    /// <summary>
    ///     Picks an icon name for a block from its friendly ID and name; "" where none fits.
    /// </summary>
    private static string BlockIcon(BlockInfo block)
    {
        // The first match wins, and matching is on substrings of the friendly ID and name
        // together. "crm-contacts" with the name "Lead tracker" gives "database", not
        // "trending_up". "email" also matches "mail", and "schedul" covers both "schedule" and
        // "scheduling".
        string key = (block.FriendlyID + " " + block.Name).ToLowerInvariant();
        if (key.Contains("contact") || key.Contains("database"))
            return "database";
        if (key.Contains("lead"))
            return "trending_up";
        if (key.Contains("email") || key.Contains("mail") || key.Contains("communication"))
            return "mail";
        if (key.Contains("book") || key.Contains("calendar") || key.Contains("appointment") || key.Contains("schedul"))
            return "calendar_month";
        if (key.Contains("chat") || key.Contains("message") || key.Contains("comment"))
            return "chat_bubble";
        return "";
    }

    // ---- Chat history panel ----

    /// <summary>Toggles the conversation list panel.</summary>
    private async Task ToggleChatHistory()
    {
        // A row's edit does not survive the list being hidden or re-read. An edit of the header
        // title is kept.
        CloseRowRename();
        _showChatHistory = !_showChatHistory;
        if (_showChatHistory)
        {
            _showBlockCatalog = false;
            _showVoicePicker = false;

            try
            {
                await ReadPanelConversations();
            }
            catch (Exception e)
            {
                ErrorLogger.AddToErrorLog(e, "Failed to load chat history");
            }
        }
        StateHasChanged();
    }

    /// <summary>Closes the chat history panel.</summary>
    private void CloseChatHistory()
    {
        CloseRowRename();
        _showChatHistory = false;
        StateHasChanged();
    }

    /// <summary>
    ///     Reads the conversations for the panel's own list: the 16 most recent of them.
    /// </summary>
    private async Task ReadPanelConversations()
    {
        var conversations = await ActiveChat.ListConversations();

        // The first 16 in the order ListConversations returns them.
        _panelConversations = conversations.Take(16).ToList();
    }

    // ---- Renaming conversations ----

    /// <summary>
    ///     The client, where it renames conversations; null where it does not.
    /// </summary>
    private IRenamingChatClient? Renaming =>
        ActiveChat is IRenamingChatClient client && client.CanRenameConversations ? client : null;

    /// <summary>
    ///     The shown conversation's chosen name; null where it holds no name of the person's own.
    /// </summary>
    private string? _chosenName =>
        _namedID != ActiveChat.CurrentConversationID ? null : _currentName;

    /// <summary>
    ///     Whether the shown conversation can be renamed: a renaming client and a conversation
    ///     on the screen.
    /// </summary>
    private bool CanRenameShownChat =>
        Renaming is not null && !string.IsNullOrEmpty(ActiveChat.CurrentConversationID);

    /// <summary>Whether the shown conversation's title is being edited, not a row in the list.</summary>
    private bool IsRenamingShownChat =>
        !_isRenamingRow && CanRenameShownChat && _renamingID == ActiveChat.CurrentConversationID;

    /// <summary>Whether one conversation in the open panel's list is the one being edited.</summary>
    private bool IsRenamingRow(string conversationID) =>
        _isRenamingRow && _renamingID == conversationID;

    /// <summary>
    ///     The shown conversation's rename button. Per chat window, like the other focus targets.
    /// </summary>
    private string _renameCurrentID => "b3chatRename-" + _instanceID;

    /// <summary>
    ///     One conversation's rename button, in the open panel's list. Keyed on the conversation
    ///     rather than on the position it sits at there.
    /// </summary>
    private string RowRenameButtonID(string conversationID) =>
        _renameCurrentID + "-" + conversationID;

    /// <summary>
    ///     The chosen name of the shown conversation, as a label; nothing where it has none.
    /// </summary>
    private RenderFragment ChosenNameLabel => builder =>
    {
        var chosenName = _chosenName;

        if (chosenName is not null)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "b3chat-chat-name");
            builder.AddAttribute(2, "title", chosenName);
            builder.AddContent(3, chosenName);
            builder.CloseElement();
        }
    };

    /// <summary>
    ///     The editing form (ChatRenameForm.cs) for a conversation's name.
    /// </summary>
    private RenderFragment RenameForm(string? chosenName) => builder =>
    {
        builder.OpenComponent<ChatRenameForm>(0);
        builder.AddComponentParameter(1, "ChosenName", chosenName);
        builder.AddComponentParameter(2, "Problem", _renameProblem);
        // An EventCallback with this component as receiver re-renders it once the handler
        // finishes. That is why ChangeName sets _renameProblem without calling StateHasChanged.
        builder.AddComponentParameter(3, "OnSave", EventCallback.Factory.Create<string>(this, new Func<string, Task>(SaveName)));
        builder.AddComponentParameter(4, "OnRestore", EventCallback.Factory.Create(this, new Func<Task>(RestoreTitle)));
        builder.AddComponentParameter(5, "OnCancel", EventCallback.Factory.Create(this, new Action(CloseRename)));
        builder.CloseComponent();
    };

    /// <summary>
    ///     Reads the name the person chose for the shown conversation, once per conversation:
    ///     the title is drawn on every render, and one read per render would be a read for nothing.
    /// </summary>
    private async Task ReadChosenName()
    {
        string? conversationID = ActiveChat.CurrentConversationID;
        IRenamingChatClient? client = Renaming;

        // Both IDs may be null when nothing is shown, which also returns here.
        if (client is null || conversationID == _namedID)
        {
            return;
        }

        // Claimed before the read: a second render meanwhile may not read it again.
        _namedID = conversationID; _currentName = null;

        if (string.IsNullOrEmpty(conversationID))
        {
            return; // No conversation on the screen: no title, and nothing to read.
        }

        try
        {
            string? chosenName = await client.UserTitleOf(conversationID);

            // Another conversation claimed _namedID during the await, so this name belongs to a
            // title no longer shown.
            if (chosenName is null || _namedID != conversationID)
            {
                return; // Nothing chosen, or a conversation opened in the meantime.
            }

            _currentName = chosenName;

            StateHasChanged();
        }
        catch (Exception e)
        {
            ErrorLogger.AddToErrorLog(e, "Failed to read the name of conversation " + conversationID);
        }
    }

    /// <summary>A title's pencil: edit the shown conversation's name.</summary>
    private void StartHeaderRename() => StartRename(ActiveChat.CurrentConversationID, false);

    /// <summary>A list entry's pencil: edit that conversation's name.</summary>
    private void StartRowRename(ConversationInfo conversation) =>
        StartRename(conversation.ID, true);

    private void StartRename(string conversationID, bool isRow)
    {
        _renamingID = conversationID; _isRenamingRow = isRow; _renameProblem = null;
    }

    /// <summary>
    ///     Saves a typed name; <see cref="RestoreTitle"/> goes back to the automatic title.
    /// </summary>
    private Task SaveName(string name) => ChangeName(name);

    private Task RestoreTitle() => ChangeName(null);

    /// <summary>
    ///     Sets a conversation's chosen name, or clears it (null). On success the title updates
    ///     and the conversation lists are re-read. On failure the edit stays open with
    ///     "The name could not be saved."
    /// </summary>
    private async Task ChangeName(string? name)
    {
        IRenamingChatClient? client = Renaming;
        // Captured before the awaits. By the time the save finishes, the edit may have moved to
        // another conversation.
        string? conversationID = _renamingID;

        if (client is null || conversationID is null)
        {
            return;
        }

        try
        {
            if (name is null)
            {
                await client.RestoreAutomaticTitle(conversationID);
            }
            else
            {
                await client.RenameConversation(conversationID, name);
            }
        }
        catch (Exception e)
        {
            ErrorLogger.AddToErrorLog(e, "Failed to rename conversation " + conversationID);

            _renameProblem = "The name could not be saved."; return;
        }

        // The shown title takes the new name, or null on a restore, only when it belongs to the
        // renamed conversation.
        if (conversationID == _namedID)
        {
            _currentName = name;
        }

        // Only the edit that was saved is closed. If another one was opened in the meantime, it
        // stays open.
        if (conversationID == _renamingID)
        {
            CloseRename();
        }

        try
        {
            // A full page keeps the sidebar list. Otherwise only the panel's list is re-read, and
            // only while it is open.
            if (Mode == ChatPanelMode.FullPage)
            {
                _conversations = await ActiveChat.ListConversations();
            }
            else if (_showChatHistory)
            {
                await ReadPanelConversations();
            }
        }
        catch (Exception e)
        {
            ErrorLogger.AddToErrorLog(e, "Failed to reload the chat history after a rename");
        }
    }

    /// <summary>
    ///     Ends the edit: the title remains what it was.
    /// </summary>
    private void CloseRename()
    {
        string? conversationID = _renamingID;

        if (conversationID is null)
        {
            return;
        }

        // The edited row's pencil, or the shown title's: either way something to focus where the
        // form itself is about to leave.
        _pendingFocusID = _isRenamingRow ? RowRenameButtonID(conversationID) : _renameCurrentID;
        _renamingID = null;
        _renameProblem = null;
    }

    /// <summary>
    ///     Gives up on an edit of a row's name in the history list, if one is in progress.
    /// </summary>
    private void CloseRowRename()
    {
        // Unlike CloseRename, this moves no focus: the row, and its pencil, may be about to go.
        if (!_isRenamingRow)
        {
            return;
        }

        _renamingID = null; _renameProblem = null;
    }

    /// <summary>
    ///     Enter or Space on a history entry: loads that conversation, as clicking it does.
    /// </summary>
    private Task HistoryItemKey(KeyboardEventArgs e, string conversationID)
    {
        // The Space key arrives as " " in KeyboardEventArgs.Key.
        if (e.Key is not ("Enter" or " "))
        {
            return Task.CompletedTask;
        }

        return LoadPanelConversation(conversationID);
    }

    /// <summary>
    ///     Opens a conversation from the panel and closes the panel.
    /// </summary>
    private async Task LoadPanelConversation(string id)
    {
        try
        {
            // The conversation is already shown and still streaming: nothing to load.
            if (ActiveChat.IsStreaming && id == ActiveChat.CurrentConversationID)
            {
                // The panel closes even though nothing is loaded.
                _showChatHistory = false; return;
            }

            var messages = await ActiveChat.LoadConversation(id);

            // Before the conversation changes: a stream still running for the one being left
            // would otherwise write itself into this log.
            DetachStream();

            ActiveChat.SetConversation(id, messages); _showChatHistory = false;

            StateHasChanged();

            await ScrollToBottom();
        }
        catch (Exception e)
        {
            ErrorLogger.AddToErrorLog(e, "Failed to load conversation " + id);
        }
    }

    private async Task AddBlock(BlockInfo block)
    {
        _showBlockCatalog = false;

        // The draft is cleared before the skill body is fetched, so the block's message takes the
        // draft's place.
        await JS.InvokeVoidAsync("B3Chat.clearTextarea", _inputID);
        ClearDraft();
        StateHasChanged();

        string? skillBody = null;

        if (!string.IsNullOrWhiteSpace(block.SkillFile))
        {
            var catalog = BlockCatalog;

            if (catalog is not null)
            {
                try
                {
                    skillBody = await catalog.GetSkillBody(block.SkillFile);
                }
                catch (Exception e)
                {
                    // A failed fetch sends the block without a skill body.
                    ErrorLogger.AddWarningToErrorLog(
                        "AddBlock: skill body fetch failed for " + block.SkillFile, e);
                }
            }
        }

        string userMessage = AddBlockPromptBuilder.BuildUserMessage(block);
        string systemContext = AddBlockPromptBuilder.BuildSystemContext(block, skillBody);

        StreamResponse(userMessage, systemContext);
    }

    // ---- Skill toggle ----

    private void ToggleSkill(string skillID, bool isChecked)
    {
        if (isChecked) _selectedSkills.Add(skillID);
        else _selectedSkills.Remove(skillID);
    }

    // ---- Restart modal ----

    private void ShowRestartModal(string container)
    {
        _showRestartModal = true;
        _restartTitle = "Restarting Chat App...";
        _restartStatus = "Restart scheduled — container will restart shortly...";
        _restartProgress = 0;

        // Animate progress bar to 90% over ~9 seconds.
        _ = Task.Run(async () =>
        {
            while (_restartProgress < 90 && _showRestartModal)
            {
                await Task.Delay(100);
                // One point per 100 ms up to 90 is about 9 seconds. The loop stops early once the
                // modal is hidden.
                _restartProgress = Math.Min(_restartProgress + 1, 90);
                await InvokeAsync(StateHasChanged);
            }
        });
    }

    // ---- Toast ----

    private void AddToast(string text, string icon, string color)
    {
        var toast = new ToastEntry { Text = text, Icon = icon, Color = color };
        // The list is only changed on the renderer's thread, which also reads it to render.
        _ = InvokeAsync(() => _toasts.Add(toast));

        // Auto-remove after 4 seconds.
        _ = Task.Run(async () =>
        {
            await Task.Delay(4000);
            await InvokeAsync(() =>
            {
                _toasts.Remove(toast);
                StateHasChanged();
            });
        });
    }

    // ---- Activity-timer watchdog ----

    /// <summary>
    ///     Starts the watchdog: every 3 seconds, if no stream event arrived for more than 12
    ///     whole seconds while still streaming, it re-renders so the indicator appears.
    /// </summary>
    private void StartWatchdog()
    {
        // Disposed first so a restart never leaves two timers running.
        _watchdogTimer?.Dispose();
        _watchdogTimer = new Timer(_ =>
        {
            // The cast drops the fraction, so 12.9 seconds counts as 12 and does not trigger. It
            // takes 13 whole seconds of silence, and with a check every 3 seconds the re-render
            // comes somewhere between 13 and 16 seconds after the last event. The timer runs off
            // the renderer's thread, hence InvokeAsync.
            if ((int)(DateTime.UtcNow - _lastStreamActivity).TotalSeconds > 12 && ActiveChat.IsStreaming)
            {
                _ = InvokeAsync(StateHasChanged);
            }
        }, null, 3000, 3000);
    }

    private void StopWatchdog()
    {
        _watchdogTimer?.Dispose();
        _watchdogTimer = null;
    }

    // ---- Dispose ----

    [Inject]
    private IErrorLogger ErrorLogger { get; set; } = null!;

    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    public void Dispose()
    {
        CancelTrailingRender();

        // Cancelled before disposal: a disposed source can no longer be cancelled.
        _cts?.Cancel();
        _cts?.Dispose();

        _pollCts?.Cancel();
        _pollCts?.Dispose();

        _watchdogTimer?.Dispose();

        // The attachment script is torn down with this chat.
        _ = UnwireAttachments();

        // The reference the script called back through.
        _dotNetRef?.Dispose();

        if (_turnControl is not null)
        {
            // Unsubscribed so the client holds no reference to this component and raises nothing
            // into it after disposal.
            _turnControl.TurnStateChanged -= OnClientTurnState;
        }

        if (_runningTurnNotifier is not null)
        {
            _runningTurnNotifier.RunningTurnAvailable -= OnRunningTurnAvailable;
        }

        // TrySetResult releases anything awaiting the turn. It does nothing if the turn already
        // completed.
        _turnDone?.TrySetResult();
    }
}
