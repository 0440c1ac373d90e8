/*
 * Builds the whole chat panel's DOM in one pass from the component's fields, parameters and
 * ActiveChat, choosing at each level which of several alternative blocks to emit. The root element
 * holds, in order, a conversation sidebar and overlay (FullPage mode only), the main column, and a
 * settings panel (FullPage only). A restart modal and a toast stack are emitted after the root
 * closes, as extra top-level elements. Inside the main column, if/else chains pick one header
 * variant, at most one body view, and then the review card, the composer or neither; the order of
 * each chain decides which state wins when several flags are set at once. User actions are wired
 * as EventCallbacks to handler methods such as LoadConversation, ClearChat or DoPublish, and each
 * callback makes Blazor re-render this component, so flags changed by a handler show on the next
 * pass; apart from the two-way bindings, the lock toggle and the element-reference captures,
 * nothing here writes state.
 */
using System;
using System.Linq;
using TELTATRO.Agents.Client.Widget.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ConversationInfo = TELTATRO.Agents.Client.Widget.Models.ConversationInfo;
using ModelInfo = TELTATRO.Agents.Client.Widget.Models.ModelInfo;

namespace TELTATRO.Agents.Client.Widget;

/// <summary>
/// Chat panel markup.
/// </summary>
public partial class ChatPanelView : ComponentBase, IDisposable
{
    /// <summary>
    /// Emits frames through RenderTreeBuilder, so every OpenElement or OpenComponent needs exactly
    /// one matching Close call; nesting comes only from that pairing, and one missing or extra
    /// close shifts every later element to the wrong parent. The integer passed to each call is a
    /// sequence number fixed per call site, not a running counter. Blazor's diff matches frames
    /// across renders by these numbers, so inside loops the same numbers repeat for every item, and
    /// SetKey is used where rows must be told apart. Alternate branches use different numbers, so
    /// switching branches replaces the old frames instead of patching them.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // Class flags that are off leave empty strings, so spaces can repeat. Example: theme
        // "dark", mode Panel, not business and transcript on gives "b3chat b3chat-theme-dark
        // b3chat-panel-mode  b3chat-layout-transcript".
        __builder.AddAttribute(1, "class", "b3chat " + (_themeClass) + " " + (_modeClass) + " " + (_isBusinessPersona ? "b3chat-business" : "") + " " + (_isTranscript ? "b3chat-layout-transcript" : ""));
        // The root id comes from a per-instance field, so two panels on one page get different
        // ids. The element reference captured next is a second handle on the same node.
        __builder.AddAttribute(2, "id", _rootID);
        // Blazor fills _rootRef only once the element exists in the DOM, so the reference cannot
        // be used for interop before the first render has completed; it is reassigned on later
        // renders, but the node stays the same.
        __builder.AddElementReferenceCapture(3, (__value) => {
            _rootRef = __value;
        }
        );
        // FullPage mode adds a conversation sidebar and a click-catching overlay before the main
        // column. In the other modes neither element is emitted, so _sidebarCollapsed,
        // _mobileOverlay and _conversations have no visible effect there.
        if (Mode == ChatPanelMode.FullPage)
        {
            __builder.OpenElement(4, "div");
            // _sidebarCollapsed only adds the "collapsed" class; hiding the sidebar is left to
            // styling. When the flag is false the class string ends in a trailing space, which
            // browsers ignore.
            __builder.AddAttribute(5, "class", "b3chat-sidebar " + (_sidebarCollapsed ? "collapsed" : ""));
            __builder.AddAttribute(6, "id", _sidebarID);
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "b3chat-sidebar-inner");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "b3chat-sidebar-header");
            __builder.AddMarkupContent(11, "<h2>Conversations</h2>\n                    ");
            __builder.OpenElement(12, "button");
            __builder.AddAttribute(13, "class", "b3chat-btn-new");
            __builder.AddAttribute(14, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, NewConversation));
            __builder.AddContent(15, "+ New");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\n                ");
            // The conversation list has a fixed literal id, while the other ids in this markup
            // come from per-instance fields such as _sidebarID and _messagesID.
            __builder.OpenElement(17, "div");
            __builder.AddAttribute(18, "class", "b3chat-conv-list");
            __builder.AddAttribute(19, "id", "b3chatConvList");
            // Sidebar rows come from _conversations, while the history view further down reads
            // _panelConversations, so the two lists can hold different items. Each row is keyed by
            // conv.ID so that when the list is reordered or a row is inserted, Blazor moves the
            // existing DOM node instead of rewriting its neighbours. Two conversations with the
            // same ID among these siblings make Blazor throw during diffing.
            foreach (var conv in _conversations)
            {
                // A row in rename mode is replaced entirely by the rename form, keeping conv.ID as
                // its key. The form is seeded with UserTitle, while the normal row shows Title, so
                // the text the user starts editing comes from a different property than the text
                // that was on screen.
                if (IsRenamingRow(conv.ID))
                {
                    __builder.OpenElement(20, "div");
                    __builder.AddAttribute(21, "class", "b3chat-conv-rename");
                    __builder.SetKey(conv.ID);
                    __builder.AddContent(22, RenameForm(conv.UserTitle));
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(23, "div");
                    // The "active" class marks the row whose ID equals
                    // ActiveChat.CurrentConversationID. If the current ID matches no row, no row
                    // is highlighted; if IDs repeat, every matching row is.
                    __builder.AddAttribute(24, "class", "b3chat-conv-item " + (conv.ID == ActiveChat.CurrentConversationID ? "active" : ""));
                    // The lambda captures conv, and since C# gives each foreach iteration its own
                    // variable, every row's handler loads its own conversation rather than the
                    // last one in the list. The delete and rename lambdas below rely on the same
                    // rule.
                    __builder.AddAttribute(25, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => LoadConversation(conv.ID)));
                    __builder.SetKey(conv.ID);
                    __builder.OpenElement(26, "span");
                    __builder.AddAttribute(27, "class", "b3chat-conv-title");
                    // Only a null Title falls back to "New Chat"; an empty string is shown as it
                    // is, leaving the title span blank. The header title further down behaves
                    // differently and falls back on empty too.
                    __builder.AddContent(28, conv.Title ?? "New Chat");
                    __builder.CloseElement();
                    // Rename buttons appear only when Renaming is non-null, that is, when the chat
                    // client can rename conversations. The history rows use the same rule.
                    if (Renaming != null)
                    {
                        __builder.OpenElement(29, "button");
                        __builder.AddAttribute(30, "type", "button");
                        __builder.AddAttribute(31, "class", "b3chat-conv-rename-btn");
                        __builder.AddAttribute(32, "id", RowRenameButtonID(conv.ID));
                        __builder.AddAttribute(33, "title", "Rename chat");
                        // The accessible name repeats the same null fallback, so a conversation
                        // whose Title is null is announced as "Rename New Chat".
                        __builder.AddAttribute(34, "aria-label", "Rename " + (conv.Title ?? "New Chat"));
                        // Stopping propagation keeps the click from bubbling to the row's own
                        // onclick. Without it, pressing the pencil would start a rename and also
                        // call LoadConversation for that row. The delete button below stops
                        // propagation for the same reason, so deleting a chat does not load it
                        // first.
                        __builder.AddEventStopPropagationAttribute(35, "onclick", true);
                        __builder.AddAttribute(36, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => StartRowRename(conv)));
                        __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(37);
                        __builder.AddComponentParameter(38, "Name", "Pencil");
                        __builder.AddComponentParameter(39, "Set", IconSet);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    // The delete button is not gated by Renaming, so it appears on every row that
                    // is not being renamed. Its only visible text is a multiplication sign, and
                    // the aria-label gives screen readers a name for it.
                    __builder.OpenElement(40, "button");
                    __builder.AddAttribute(41, "class", "b3chat-delete-btn");
                    __builder.AddAttribute(42, "aria-label", "Delete conversation");
                    __builder.AddEventStopPropagationAttribute(43, "onclick", true);
                    __builder.AddAttribute(44, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeleteConversation(conv.ID)));
                    __builder.AddContent(45, "×");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(46, "\n                ");
            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "b3chat-sidebar-footer");
            __builder.OpenElement(49, "span");
            // The footer shows the _username field, a separate member from the Username parameter
            // used in the business welcome greeting; the two can hold different values.
            __builder.AddContent(50, _username);
            __builder.CloseElement();
            __builder.AddMarkupContent(51, "\n                    ");
            // The sign-out control is a static anchor, so it triggers ordinary browser navigation
            // rather than a Blazor event callback, and no handler in this component runs for it.
            __builder.AddMarkupContent(52, "<a href=\"/chat/logout\">Logout</a>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(53, "\n        ");
            __builder.OpenElement(54, "div");
            // The overlay is always emitted in FullPage mode and only gains the "active" class
            // from _mobileOverlay, so whether it shows depends on styling. Any click on it goes to
            // CloseAllPanels.
            __builder.AddAttribute(55, "class", "b3chat-overlay " + (_mobileOverlay ? "active" : ""));
            __builder.AddAttribute(56, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseAllPanels));
            __builder.CloseElement();
        }

        // Main column, present in every mode. Its reference goes to _mainRef, and the hidden file
        // input and drop overlay near its end sit inside it, so the overlay covers only this
        // column and not the sidebar or settings panel.
        __builder.OpenElement(57, "div");
        __builder.AddAttribute(58, "class", "b3chat-main");
        __builder.AddElementReferenceCapture(59, (__value) => {
            _mainRef = __value;
        }
        );
        // Exactly one header is emitted: the FullPage header, else the business header when
        // _isBusinessPersona is set, else the default panel header. FullPage therefore takes
        // precedence over the business persona for the header, even though the persona flag still
        // changes the body and composer sections below.
        if (Mode == ChatPanelMode.FullPage)
        {
            __builder.OpenElement(60, "div");
            __builder.AddAttribute(61, "class", "b3chat-main-header");
            __builder.OpenElement(62, "button");
            __builder.AddAttribute(63, "class", "b3chat-btn-toggle");
            __builder.AddAttribute(64, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleSidebar));
            __builder.AddContent(65, "☰ History");
            __builder.CloseElement();
            __builder.AddMarkupContent(66, "\n                ");
            __builder.OpenElement(67, "h3");
            // Here Title falls back when it is null or empty. An empty Title therefore shows the
            // fixed product heading, unlike conversation titles, which fall back only on null.
            __builder.AddContent(68, string.IsNullOrEmpty(Title) ? "TELTATRO AI Chat" : Title);
            __builder.CloseElement();
            __builder.AddMarkupContent(69, "\n                ");
            // ChosenNameLabel is emitted in all three header variants, between the title and the
            // action buttons; when it is null nothing is rendered for it.
            __builder.AddContent(70, ChosenNameLabel);
            // CanRenameShownChat gates a pencil button in each header variant. All three variants
            // give that button the id _renameCurrentID; because only one header branch runs per
            // render, the id never appears twice in the DOM.
            if (CanRenameShownChat)
            {
                __builder.OpenElement(71, "button");
                __builder.AddAttribute(72, "type", "button");
                __builder.AddAttribute(73, "class", "b3chat-btn-toggle b3chat-rename-current");
                __builder.AddAttribute(74, "id", _renameCurrentID);
                __builder.AddAttribute(75, "title", "Rename chat");
                __builder.AddAttribute(76, "aria-label", "Rename chat");
                __builder.AddAttribute(77, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, StartHeaderRename));
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(78);
                __builder.AddComponentParameter(79, "Name", "Pencil");
                __builder.AddComponentParameter(80, "Set", IconSet);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.OpenElement(81, "button");
            __builder.AddAttribute(82, "class", "b3chat-btn-toggle b3chat-panel-toggle");
            __builder.AddAttribute(83, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleRightPanel));
            __builder.AddContent(84, "Panel ⚙");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (_isBusinessPersona)
        {
            // Business header: a brand tile and a name, then an actions area in which the
            // HeaderActions slot comes first and the built-in buttons follow. The name falls back
            // to "Site Assistant" when Title is null or empty.
            __builder.OpenElement(85, "div");
            __builder.AddAttribute(86, "class", "b3chat-panel-header b3chat-business-header");
            __builder.OpenElement(87, "h2");
            __builder.AddAttribute(88, "class", "b3chat-panel-title b3chat-brand");
            __builder.AddMarkupContent(89, "<span class=\"b3chat-brand-tile\">TELTATRO</span>\n                    ");
            __builder.OpenElement(90, "span");
            __builder.AddAttribute(91, "class", "b3chat-brand-name");
            __builder.AddContent(92, string.IsNullOrEmpty(Title) ? "Site Assistant" : Title);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(93, "\n                ");
            __builder.AddContent(94, ChosenNameLabel);
            __builder.AddMarkupContent(95, "\n                ");
            __builder.OpenElement(96, "div");
            __builder.AddAttribute(97, "class", "b3chat-business-header-actions");
            // HeaderActions is added before the built-in buttons, so any content placed in it
            // appears to their left in document order. The default header places it the same way.
            __builder.AddContent(98, HeaderActions);
            if (CanRenameShownChat)
            {
                __builder.OpenElement(99, "button");
                __builder.AddAttribute(100, "type", "button");
                __builder.AddAttribute(101, "class", "b3chat-icon-pill b3chat-rename-current");
                __builder.AddAttribute(102, "id", _renameCurrentID);
                __builder.AddAttribute(103, "title", "Rename chat");
                // In inline layout the aria-label is null, which makes Blazor leave the attribute
                // out; the button then takes its accessible name from the visible "Rename" text
                // added below. Outside inline layout only the icon shows, so the label is what
                // names the button. The history and new-chat buttons in both panel headers follow
                // the same pattern.
                __builder.AddAttribute(104, "aria-label", _isInline ? null : "Rename chat");
                __builder.AddAttribute(105, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, StartHeaderRename));
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(106);
                __builder.AddComponentParameter(107, "Name", "Pencil");
                __builder.AddComponentParameter(108, "Set", IconSet);
                __builder.AddComponentParameter(109, "UseMaterial", true);
                __builder.CloseComponent();
                if (_isInline)
                {
                    __builder.AddMarkupContent(110, "<span class=\"b3chat-btn-text\">Rename</span>");
                }
                __builder.CloseElement();
            }
            // The business Blocks button only opens the catalog through OpenBlockCatalog and keeps
            // a fixed label, so the way back is the catalog view's own back arrow. The default
            // header uses ToggleBlockCatalog instead and swaps its label while the catalog is
            // open.
            if (_blockCatalogAvailable)
            {
                __builder.OpenElement(111, "button");
                __builder.AddAttribute(112, "class", "b3chat-blocks-btn");
                __builder.AddAttribute(113, "title", "Browse TELTATRO Blocks");
                __builder.AddAttribute(114, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenBlockCatalog));
                // The lego span carries no text, so the "Blocks" span and the title attribute are
                // what name this button.
                __builder.AddMarkupContent(115, "<span class=\"b3-lego\"></span>");
                __builder.AddMarkupContent(116, "<span>Blocks</span>");
                __builder.CloseElement();
            }
            __builder.OpenElement(117, "button");
            __builder.AddAttribute(118, "class", "b3chat-icon-pill");
            __builder.AddAttribute(119, "title", "Chat history");
            __builder.AddAttribute(120, "aria-label", _isInline ? null : "Chat history");
            __builder.AddAttribute(121, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleChatHistory));
            __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(122);
            __builder.AddComponentParameter(123, "Name", "History");
            __builder.AddComponentParameter(124, "Set", IconSet);
            __builder.AddComponentParameter(125, "UseMaterial", true);
            __builder.CloseComponent();
            if (_isInline)
            {
                __builder.AddMarkupContent(126, "<span class=\"b3chat-btn-text\">History</span>");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(127, "\n                    ");
            __builder.OpenElement(128, "button");
            __builder.AddAttribute(129, "class", "b3chat-newchat-btn");
            __builder.AddAttribute(130, "title", "Start a new chat");
            // While IsStoppingPreviousNow is true the new-chat button is disabled. Blazor drops
            // the disabled attribute entirely when the value is false, so in every other state the
            // button is enabled rather than carrying disabled="false".
            __builder.AddAttribute(131, "disabled", IsStoppingPreviousNow);
            __builder.AddAttribute(132, "aria-label", _isInline ? null : "New chat");
            __builder.AddAttribute(133, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ClearChat));
            __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(134);
            __builder.AddComponentParameter(135, "Name", "Plus");
            __builder.AddComponentParameter(136, "Set", IconSet);
            __builder.AddComponentParameter(137, "UseMaterial", true);
            __builder.CloseComponent();
            if (_isInline)
            {
                __builder.AddMarkupContent(138, "<span class=\"b3chat-btn-text\">New chat</span>");
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // Default panel header, used outside FullPage mode whenever the business persona is
            // off.
            __builder.OpenElement(139, "div");
            __builder.AddAttribute(140, "class", "b3chat-panel-header");
            __builder.OpenElement(141, "div");
            __builder.AddAttribute(142, "class", "b3chat-panel-title");
            // The title slot has four outcomes. A non-empty Title gives a heading with a Stars
            // icon. A non-empty Title with the model picker shows both. An empty Title with the
            // picker shown gives no heading at all, the picker taking its place. An empty Title
            // without the picker gives the fixed fallback heading emitted further down.
            if (!string.IsNullOrEmpty(Title))
            {
                __builder.OpenElement(143, "h2");
                __builder.AddAttribute(144, "class", "b3chat-powered-label");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(145);
                __builder.AddComponentParameter(146, "Name", "Stars");
                __builder.AddComponentParameter(147, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddContent(148, " ");
                __builder.AddContent(149, Title);
                __builder.CloseElement();
            }
            if (_showModelPicker)
            {
                __builder.OpenElement(150, "select");
                __builder.AddAttribute(151, "class", "b3chat-model-select-inline");
                __builder.AddAttribute(152, "aria-label", "Model");
                // Two-way binding on a select: the value attribute is formatted from
                // _selectedModel, the onchange binder writes the chosen option's value back into
                // it, and SetUpdatesAttributeName tells Blazor that this event updates "value" so
                // the DOM property stays in step. The settings panel's select binds the same
                // field, so both pickers always show the same model.
                __builder.AddAttribute(153, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_selectedModel, null));
                __builder.AddAttribute(154, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _selectedModel = __value, _selectedModel, null));
                __builder.SetUpdatesAttributeName("value");
                // Options follow _models order; each option's value is the model ID and its
                // visible text the model name, so _selectedModel holds an ID, not a display name.
                foreach (var mdl in _models)
                {
                    __builder.OpenElement(155, "option");
                    __builder.AddAttribute(156, "value", mdl.ID);
                    __builder.AddContent(157, mdl.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(158, "\n                        ");
                __builder.OpenElement(159, "button");
                // The lock button's class, title, aria-label, aria-pressed and icon all derive
                // from _lockModel. The click lambda flips the field itself and the callback's
                // re-render updates the rest. For example, false gives an "Unlock" icon and
                // aria-pressed "false"; one click turns them into "Lock" and "true", and a second
                // click restores them.
                __builder.AddAttribute(160, "class", "b3chat-lock-btn " + (_lockModel ? "locked" : ""));
                __builder.AddAttribute(161, "title", _lockModel ? "Model locked — no auto-escalation" : "Click to lock model and prevent auto-escalation");
                __builder.AddAttribute(162, "aria-label", _lockModel ? "Model locked, no auto-escalation" : "Lock the model");
                __builder.AddAttribute(163, "aria-pressed", _lockModel ? "true" : "false");
                __builder.AddAttribute(164, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _lockModel = !_lockModel));
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(165);
                __builder.AddComponentParameter(166, "Name", _lockModel ? "Lock" : "Unlock");
                __builder.AddComponentParameter(167, "Set", IconSet);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            if (string.IsNullOrEmpty(Title) && !_showModelPicker)
            {
                __builder.AddMarkupContent(168, "<h2 class=\"b3chat-powered-label\">TELTATRO AI Chat</h2>");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(169, "\n                ");
            __builder.AddContent(170, ChosenNameLabel);
            __builder.AddMarkupContent(171, "\n                ");
            __builder.OpenElement(172, "div");
            __builder.AddAttribute(173, "class", "b3chat-header-actions");
            __builder.AddContent(174, HeaderActions);
            // In the default header the Blocks button toggles the catalog. While _showBlockCatalog
            // is true it reads as a back-to-chat link with a left arrow; otherwise it shows a
            // PlusSquare icon and the catalog label, and its title changes to match.
            if (_blockCatalogAvailable)
            {
                __builder.OpenElement(175, "button");
                __builder.AddAttribute(176, "class", "b3chat-blocks-btn");
                __builder.AddAttribute(177, "title", _showBlockCatalog ? "Back to chat" : "Add TELTATRO Block");
                __builder.AddAttribute(178, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleBlockCatalog));
                if (_showBlockCatalog)
                {
                    __builder.AddMarkupContent(179, "<span>&larr; Chat</span>");
                }
                else
                {
                    __builder.OpenElement(180, "span");
                    __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(181);
                    __builder.AddComponentParameter(182, "Name", "PlusSquare");
                    __builder.AddComponentParameter(183, "Set", IconSet);
                    __builder.CloseComponent();
                    __builder.AddContent(184, " TELTATRO Blocks");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            if (CanRenameShownChat)
            {
                __builder.OpenElement(185, "button");
                __builder.AddAttribute(186, "type", "button");
                __builder.AddAttribute(187, "class", "b3chat-header-btn b3chat-rename-current");
                __builder.AddAttribute(188, "id", _renameCurrentID);
                __builder.AddAttribute(189, "title", "Rename chat");
                __builder.AddAttribute(190, "aria-label", _isInline ? null : "Rename chat");
                __builder.AddAttribute(191, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, StartHeaderRename));
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(192);
                __builder.AddComponentParameter(193, "Name", "Pencil");
                __builder.AddComponentParameter(194, "Set", IconSet);
                __builder.CloseComponent();
                if (_isInline)
                {
                    __builder.AddMarkupContent(195, "<span class=\"b3chat-btn-text\">Rename</span>");
                }
                __builder.CloseElement();
            }
            __builder.OpenElement(196, "button");
            __builder.AddAttribute(197, "class", "b3chat-header-btn");
            __builder.AddAttribute(198, "title", "Chat history");
            __builder.AddAttribute(199, "aria-label", _isInline ? null : "Chat history");
            __builder.AddAttribute(200, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleChatHistory));
            __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(201);
            __builder.AddComponentParameter(202, "Name", "History");
            __builder.AddComponentParameter(203, "Set", IconSet);
            __builder.CloseComponent();
            if (_isInline)
            {
                __builder.AddMarkupContent(204, "<span class=\"b3chat-btn-text\">History</span>");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(205, "\n                    ");
            // The default new-chat button differs by layout: inline gives a Plus icon then visible
            // text, other layouts give the word "NEW" followed by the icon, and there the
            // aria-label supplies the name. Both call ClearChat and share the
            // IsStoppingPreviousNow disabled rule.
            __builder.OpenElement(206, "button");
            __builder.AddAttribute(207, "class", "b3chat-header-btn b3chat-header-btn-new");
            __builder.AddAttribute(208, "title", "Start a new chat");
            __builder.AddAttribute(209, "disabled", IsStoppingPreviousNow);
            __builder.AddAttribute(210, "aria-label", _isInline ? null : "New chat");
            __builder.AddAttribute(211, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ClearChat));
            if (_isInline)
            {
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(212);
                __builder.AddComponentParameter(213, "Name", "Plus");
                __builder.AddComponentParameter(214, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(215, "<span class=\"b3chat-btn-text\">New chat</span>");
            }
            else
            {
                __builder.AddContent(216, "NEW");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(217);
                __builder.AddComponentParameter(218, "Name", "Plus");
                __builder.AddComponentParameter(219, "Set", IconSet);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // While the shown chat is being renamed, a rename bar sits directly under the header,
        // seeded with _chosenName. Keying it by _renamingID means a rename started for a different
        // conversation gets a fresh element instead of reusing the previous form's DOM nodes.
        if (IsRenamingShownChat)
        {
            __builder.OpenElement(220, "div");
            __builder.AddAttribute(221, "class", "b3chat-rename-bar");
            __builder.SetKey(_renamingID);
            __builder.AddContent(222, RenameForm(_chosenName));
            __builder.CloseElement();
        }
        // Notices appear only outside FullPage mode and only when the slot is non-null; FullPage
        // never shows them, whatever the slot holds.
        if (Mode != ChatPanelMode.FullPage && Notices != null)
        {
            __builder.OpenElement(223, "div");
            __builder.AddAttribute(224, "class", "b3chat-notices");
            __builder.AddContent(225, Notices);
            __builder.CloseElement();
        }
        // Exactly one body view follows, chosen in this order: chat history, then the voice picker
        // (business persona only), then the business catalog, then the default catalog, and
        // otherwise the message list. The order settles conflicts: a business panel with both
        // _showChatHistory and _showBlockCatalog true shows the history. Every view uses
        // _messagesID as its id, so that id always points at whichever body view is shown.
        if (_showChatHistory)
        {
            __builder.OpenElement(226, "div");
            __builder.AddAttribute(227, "class", "b3chat-messages b3chat-block-catalog");
            __builder.AddAttribute(228, "id", _messagesID);
            __builder.OpenElement(229, "div");
            __builder.AddAttribute(230, "class", "b3chat-block-catalog-header");
            __builder.AddMarkupContent(231, "<h4>Recent Chats</h4>\n                    ");
            __builder.OpenElement(232, "button");
            __builder.AddAttribute(233, "class", "b3chat-block-cancel-btn");
            __builder.AddAttribute(234, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseChatHistory));
            __builder.AddContent(235, "Cancel");
            __builder.CloseElement();
            __builder.CloseElement();
            // A zero count shows the empty-history state with a History icon. There is no separate
            // loading state here, so any empty _panelConversations, whatever the cause, looks the
            // same.
            if (_panelConversations.Count == 0)
            {
                __builder.OpenElement(236, "div");
                __builder.AddAttribute(237, "class", "b3chat-empty-state");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(238);
                __builder.AddComponentParameter(239, "Name", "History");
                __builder.AddComponentParameter(240, "Set", IconSet);
                __builder.AddComponentParameter(241, "CssClass", "b3chat-empty-icon");
                __builder.CloseComponent();
                __builder.AddMarkupContent(242, "\n                        ");
                __builder.AddMarkupContent(243, "<p>No chat history yet.</p>");
                __builder.CloseElement();
            }
            else
            {
                // History rows are keyed by conv.ID like the sidebar rows. The clickable item is a
                // div with role button and tabindex 0, so it can take keyboard focus;
                // HistoryItemKey receives every keydown on it together with that row's ID, and
                // LoadPanelConversation handles clicks.
                foreach (var conv in _panelConversations)
                {
                    __builder.OpenElement(244, "div");
                    __builder.AddAttribute(245, "class", "b3chat-history-row");
                    __builder.SetKey(conv.ID);
                    if (IsRenamingRow(conv.ID))
                    {
                        __builder.AddContent(246, RenameForm(conv.UserTitle));
                    }
                    else
                    {
                        __builder.OpenElement(247, "div");
                        __builder.AddAttribute(248, "class", "b3chat-block-item b3chat-history-item");
                        __builder.AddAttribute(249, "role", "button");
                        __builder.AddAttribute(250, "tabindex", "0");
                        __builder.AddAttribute(251, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => LoadPanelConversation(conv.ID)));
                        __builder.AddAttribute(252, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, e => HistoryItemKey(e, conv.ID)));
                        __builder.OpenElement(253, "div");
                        __builder.AddAttribute(254, "class", "b3chat-block-info");
                        __builder.OpenElement(255, "div");
                        __builder.AddAttribute(256, "class", "b3chat-block-name");
                        __builder.AddContent(257, conv.Title ?? "New Chat");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(258, "\n                                        ");
                        __builder.OpenElement(259, "div");
                        __builder.AddAttribute(260, "class", "b3chat-block-desc");
                        // UpdatedAt is formatted with the current culture: abbreviated month name,
                        // unpadded day, four-digit year, 12-hour hour, two-digit minutes and the
                        // AM/PM designator.
                        __builder.AddContent(261, conv.UpdatedAt.ToString("MMM d, yyyy h:mm tt"));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        // The rename button sits beside the clickable item, not inside it, because
                        // the item div closes before the button opens. A click on it therefore
                        // never reaches LoadPanelConversation, which is why this button, unlike
                        // the sidebar pencil, needs no stopPropagation.
                        if (Renaming != null)
                        {
                            __builder.OpenElement(262, "button");
                            __builder.AddAttribute(263, "type", "button");
                            __builder.AddAttribute(264, "class", "b3chat-history-rename");
                            __builder.AddAttribute(265, "id", RowRenameButtonID(conv.ID));
                            __builder.AddAttribute(266, "title", "Rename chat");
                            __builder.AddAttribute(267, "aria-label", "Rename " + (conv.Title ?? "New Chat"));
                            __builder.AddAttribute(268, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => StartRowRename(conv)));
                            __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(269);
                            __builder.AddComponentParameter(270, "Name", "Pencil");
                            __builder.AddComponentParameter(271, "Set", IconSet);
                            __builder.CloseComponent();
                            __builder.CloseElement();
                        }
                    }
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
        else if (_isBusinessPersona && _showVoicePicker)
        {
            // Voice picker, reachable only for the business persona and only when history is not
            // open. A fixed first card stands for the default voice: it is marked selected when
            // _selectedVoiceCode is null or empty, and choosing it calls SelectVoice with an empty
            // string, which is the value that maps back to this card.
            __builder.OpenElement(272, "div");
            __builder.AddAttribute(273, "class", "b3chat-messages b3chat-voice-view");
            __builder.AddAttribute(274, "id", _messagesID);
            __builder.OpenElement(275, "div");
            __builder.AddAttribute(276, "class", "b3chat-subhead");
            __builder.OpenElement(277, "button");
            __builder.AddAttribute(278, "class", "b3chat-back-btn");
            __builder.AddAttribute(279, "title", "Back");
            __builder.AddAttribute(280, "aria-label", "Back");
            __builder.AddAttribute(281, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseVoicePicker));
            __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(282);
            __builder.AddComponentParameter(283, "Name", "ArrowBack");
            __builder.AddComponentParameter(284, "Set", IconSet);
            __builder.AddComponentParameter(285, "UseMaterial", true);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(286, "\n                    ");
            __builder.AddMarkupContent(287, "<h4>Content voice</h4>");
            __builder.CloseElement();
            __builder.AddMarkupContent(288, "\n                ");
            __builder.AddMarkupContent(289, "<p class=\"b3chat-subhead-desc\">Choose how the assistant writes. Applies to everything it drafts for your site.</p>\n                ");
            __builder.OpenElement(290, "div");
            __builder.AddAttribute(291, "class", "b3chat-voice-cards");
            __builder.OpenElement(292, "button");
            __builder.AddAttribute(293, "class", "b3chat-voice-card " + (string.IsNullOrEmpty(_selectedVoiceCode) ? "selected" : ""));
            __builder.AddAttribute(294, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SelectVoice("")));
            __builder.AddMarkupContent(295, "<div class=\"b3chat-voice-card-body\"><div class=\"b3chat-voice-name\">Default site voice</div>\n                            <div class=\"b3chat-voice-desc\">Match your site's existing tone.</div></div>\n                        ");
            __builder.OpenElement(296, "span");
            __builder.AddAttribute(297, "class", "b3chat-voice-check");
            __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(298);
            __builder.AddComponentParameter(299, "Name", "CheckCircle");
            __builder.AddComponentParameter(300, "Set", IconSet);
            __builder.AddComponentParameter(301, "UseMaterial", true);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            foreach (var v in _voices)
            {
                __builder.OpenElement(302, "button");
                // The other cards compare _selectedVoiceCode with each voice's FriendlyID by
                // ordinal equality. A code that matches no voice therefore leaves every card, the
                // default one included, unselected; for example, code "x" with no voice named "x"
                // shows no check mark.
                __builder.AddAttribute(303, "class", "b3chat-voice-card " + (_selectedVoiceCode == v.FriendlyID ? "selected" : ""));
                __builder.AddAttribute(304, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SelectVoice(v.FriendlyID)));
                __builder.OpenElement(305, "div");
                __builder.AddAttribute(306, "class", "b3chat-voice-card-body");
                __builder.OpenElement(307, "div");
                __builder.AddAttribute(308, "class", "b3chat-voice-name");
                __builder.AddContent(309, v.Name);
                __builder.CloseElement();
                // The tagline div is emitted only for a non-empty Tagline, so cards without one
                // show just the name.
                if (!string.IsNullOrEmpty(v.Tagline))
                {
                    __builder.OpenElement(310, "div");
                    __builder.AddAttribute(311, "class", "b3chat-voice-desc");
                    __builder.AddContent(312, v.Tagline);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(313, "\n                            ");
                __builder.OpenElement(314, "span");
                __builder.AddAttribute(315, "class", "b3chat-voice-check");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(316);
                __builder.AddComponentParameter(317, "Name", "CheckCircle");
                __builder.AddComponentParameter(318, "Set", IconSet);
                __builder.AddComponentParameter(319, "UseMaterial", true);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(320, "\n                ");
            __builder.OpenElement(321, "button");
            __builder.AddAttribute(322, "class", "b3chat-done-btn");
            // The Done button and the back arrow above both call CloseVoicePicker, so leaving the
            // view by either route runs the same handler.
            __builder.AddAttribute(323, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseVoicePicker));
            __builder.AddContent(324, "Done");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (_showBlockCatalog && _isBusinessPersona)
        {
            // Business catalog view, shown when the catalog flag is set and neither the history
            // view nor the voice picker took precedence.
            __builder.OpenElement(325, "div");
            __builder.AddAttribute(326, "class", "b3chat-messages b3chat-block-catalog");
            __builder.AddAttribute(327, "id", _messagesID);
            __builder.OpenElement(328, "div");
            __builder.AddAttribute(329, "class", "b3chat-subhead");
            __builder.OpenElement(330, "button");
            __builder.AddAttribute(331, "class", "b3chat-back-btn");
            __builder.AddAttribute(332, "title", "Back");
            __builder.AddAttribute(333, "aria-label", "Back");
            __builder.AddAttribute(334, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseBlockCatalog));
            __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(335);
            __builder.AddComponentParameter(336, "Name", "ArrowBack");
            __builder.AddComponentParameter(337, "Set", IconSet);
            __builder.AddComponentParameter(338, "UseMaterial", true);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(339, "\n                    ");
            __builder.AddMarkupContent(340, "<h4>TELTATRO Blocks</h4>");
            __builder.CloseElement();
            __builder.AddMarkupContent(341, "\n                ");
            __builder.AddMarkupContent(342, "<p class=\"b3chat-subhead-desc\">Add features to your site — install in one click.</p>");
            // A zero item count is presented as "Loading blocks…". This view has no separate
            // message for a catalog that loaded with no items, so that case also reads as loading.
            if (_blockCatalogItems.Count == 0)
            {
                __builder.AddMarkupContent(343, "<div class=\"b3chat-empty-state\"><p>Loading blocks…</p></div>");
            }
            else
            {
                foreach (var block in _blockCatalogItems)
                {
                    // BlockIcon is evaluated once per card and decides the icon: a null or empty
                    // result gives the plain lego span, anything else is passed to ChatIcon as a
                    // Material icon name.
                    var blockIcon = BlockIcon(block);
                    __builder.OpenElement(344, "div");
                    __builder.AddAttribute(345, "class", "b3chat-block-card");
                    __builder.OpenElement(346, "span");
                    __builder.AddAttribute(347, "class", "b3chat-block-ico");
                    if (string.IsNullOrEmpty(blockIcon))
                    {
                        __builder.AddMarkupContent(348, "<span class=\"b3-lego\"></span>");
                    }
                    else
                    {
                        __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(349);
                        __builder.AddComponentParameter(350, "Material", blockIcon);
                        __builder.AddComponentParameter(351, "Set", IconSet);
                        __builder.AddComponentParameter(352, "UseMaterial", true);
                        __builder.CloseComponent();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(353, "\n                            ");
                    __builder.OpenElement(354, "div");
                    __builder.AddAttribute(355, "class", "b3chat-block-info");
                    __builder.OpenElement(356, "div");
                    __builder.AddAttribute(357, "class", "b3chat-block-name");
                    // The card heading shows FriendlyID, and the add button's tooltip reuses it as
                    // "Add " followed by that ID.
                    __builder.AddContent(358, block.FriendlyID);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(359, "\n                                ");
                    __builder.OpenElement(360, "div");
                    __builder.AddAttribute(361, "class", "b3chat-block-desc");
                    __builder.AddContent(362, block.Description);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(363, "\n                            ");
                    __builder.OpenElement(364, "div");
                    __builder.AddAttribute(365, "class", "b3chat-block-foot");
                    // The test is on Price alone: when it is non-empty the foot shows PriceAmount
                    // and PricePer as two spans, even if those two happen to be empty. Otherwise
                    // an empty span is emitted, which keeps the add button as the foot's second
                    // child in both cases.
                    if (!string.IsNullOrEmpty(block.Price))
                    {
                        __builder.OpenElement(366, "span");
                        __builder.AddAttribute(367, "class", "b3chat-block-price");
                        __builder.OpenElement(368, "span");
                        __builder.AddAttribute(369, "class", "amt");
                        __builder.AddContent(370, block.PriceAmount);
                        __builder.CloseElement();
                        __builder.OpenElement(371, "span");
                        __builder.AddAttribute(372, "class", "per");
                        __builder.AddContent(373, block.PricePer);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.AddMarkupContent(374, "<span></span>");
                    }
                    __builder.OpenElement(375, "button");
                    __builder.AddAttribute(376, "class", "b3chat-block-add-btn");
                    __builder.AddAttribute(377, "title", "Add " + block.FriendlyID);
                    // The lambda captures this iteration's block, so each button adds its own
                    // block. The default catalog further down calls the same AddBlock with the
                    // same capture.
                    __builder.AddAttribute(378, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => AddBlock(block)));
                    __builder.AddMarkupContent(379, "\n                                    Add ");
                    __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(380);
                    __builder.AddComponentParameter(381, "Name", "Plus");
                    __builder.AddComponentParameter(382, "Set", IconSet);
                    __builder.AddComponentParameter(383, "UseMaterial", true);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
        else if (_showBlockCatalog)
        {
            // Default catalog view: a plain list with name, description and an add button, without
            // the icons and prices of the business cards.
            __builder.OpenElement(384, "div");
            __builder.AddAttribute(385, "class", "b3chat-messages b3chat-block-catalog");
            __builder.AddAttribute(386, "id", _messagesID);
            __builder.AddMarkupContent(387, "<div class=\"b3chat-block-catalog-header\"><h4>Add TELTATRO Block</h4></div>");
            // An empty item list shows a Box icon and a loading message, the same
            // zero-means-loading rule as the business catalog.
            if (_blockCatalogItems.Count == 0)
            {
                __builder.OpenElement(388, "div");
                __builder.AddAttribute(389, "class", "b3chat-empty-state");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(390);
                __builder.AddComponentParameter(391, "Name", "Box");
                __builder.AddComponentParameter(392, "Set", IconSet);
                __builder.AddComponentParameter(393, "CssClass", "b3chat-empty-icon");
                __builder.CloseComponent();
                __builder.AddMarkupContent(394, "\n                        ");
                __builder.AddMarkupContent(395, "<p>Loading blocks...</p>");
                __builder.CloseElement();
            }
            else
            {
                foreach (var block in _blockCatalogItems)
                {
                    __builder.OpenElement(396, "div");
                    __builder.AddAttribute(397, "class", "b3chat-block-item");
                    __builder.OpenElement(398, "div");
                    __builder.AddAttribute(399, "class", "b3chat-block-info");
                    __builder.OpenElement(400, "div");
                    __builder.AddAttribute(401, "class", "b3chat-block-name");
                    __builder.AddContent(402, block.FriendlyID);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(403, "\n                                ");
                    __builder.OpenElement(404, "div");
                    __builder.AddAttribute(405, "class", "b3chat-block-desc");
                    __builder.AddContent(406, block.Description);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(407, "\n                            ");
                    __builder.OpenElement(408, "button");
                    __builder.AddAttribute(409, "class", "b3chat-block-add-btn");
                    __builder.AddAttribute(410, "title", "Add " + block.FriendlyID);
                    __builder.AddAttribute(411, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => AddBlock(block)));
                    __builder.AddContent(412, "Add +");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
        else
        {
            // Default body view: a focusable region labelled "Conversation" holding, in order, an
            // optional load-failure block, then either an empty state or the messages followed by
            // the live streaming reply.
            __builder.OpenElement(413, "div");
            __builder.AddAttribute(414, "class", "b3chat-messages");
            __builder.AddAttribute(415, "id", _messagesID);
            __builder.AddAttribute(416, "role", "region");
            __builder.AddAttribute(417, "aria-label", "Conversation");
            __builder.AddAttribute(418, "tabindex", "0");
            // The property pattern tests LoadFailure for null and binds it to loadBlock in one
            // step. The block shows only outside FullPage, and it comes before the empty-state
            // check, so a failed load can sit above the empty state or above the messages. It gets
            // RetryLoadCallback and sits outside the cascading retry flag set up below.
            if (LoadFailure is { } loadBlock && Mode != ChatPanelMode.FullPage)
            {
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatErrorBlock>(419);
                __builder.AddComponentParameter(420, "Title", loadBlock.Title);
                __builder.AddComponentParameter(421, "Text", loadBlock.Text);
                __builder.AddComponentParameter(422, "IsAlert", true);
                __builder.AddComponentParameter(423, "OnRetry", RetryLoadCallback);
                __builder.CloseComponent();
            }
            // The empty state needs no display messages and no reply streaming. While a first
            // reply streams the count is still zero, but IsStreaming is true, so control goes to
            // the else branch, which runs an empty message loop and then renders the streaming
            // bubble.
            if (ActiveChat.DisplayMessages.Count == 0 && !ActiveChat.IsStreaming)
            {
                // Empty-state variants, first match wins: business welcome, then the FullPage
                // intro, then EmptyText under a "No messages yet" heading, then a generic prompt
                // with a Chat icon. A business panel in FullPage mode therefore gets the business
                // welcome here even though its header is the FullPage one.
                if (_isBusinessPersona)
                {
                    __builder.OpenElement(424, "div");
                    __builder.AddAttribute(425, "class", "b3chat-business-welcome");
                    // A non-empty RouteLabel appears as a chip with a Home icon above the
                    // greeting. Once messages exist, the message list repeats it as a chip with an
                    // extra class.
                    if (!string.IsNullOrEmpty(RouteLabel))
                    {
                        __builder.OpenElement(426, "div");
                        __builder.AddAttribute(427, "class", "b3chat-context-chip");
                        __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(428);
                        __builder.AddComponentParameter(429, "Name", "Home");
                        __builder.AddComponentParameter(430, "Set", IconSet);
                        __builder.AddComponentParameter(431, "UseMaterial", true);
                        __builder.CloseComponent();
                        __builder.AddMarkupContent(432, "\n                                    ");
                        __builder.OpenElement(433, "span");
                        __builder.AddContent(434, RouteLabel);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(435, "h3");
                    __builder.AddContent(436, "Hi ");
                    // The greeting uses the Username parameter and falls back to "there" when it
                    // is null or empty, so the heading then reads "Hi there — what would you like
                    // to change?".
                    __builder.AddContent(437, string.IsNullOrEmpty(Username) ? "there" : Username);
                    __builder.AddMarkupContent(438, " — what would you like to change?");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(439, "\n                            ");
                    __builder.AddMarkupContent(440, "<p class=\"b3chat-business-welcome-sub\">Pick a starting point, or just tell me in your own words.</p>\n                            ");
                    __builder.OpenElement(441, "div");
                    __builder.AddAttribute(442, "class", "b3chat-welcome-list");
                    // Each welcome action sends its StarterPrompt through SendStarter and shows
                    // its Icon and Label. All rows are disabled together by _composerDisabled, the
                    // flag that also disables the textarea, so no starter can be clicked while
                    // typing is blocked.
                    foreach (var action in _effectiveWelcome)
                    {
                        __builder.OpenElement(443, "button");
                        __builder.AddAttribute(444, "class", "b3chat-welcome-row");
                        __builder.AddAttribute(445, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SendStarter(action.StarterPrompt)));
                        __builder.AddAttribute(446, "disabled", _composerDisabled);
                        __builder.OpenElement(447, "span");
                        __builder.AddAttribute(448, "class", "b3chat-welcome-ico");
                        __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(449);
                        __builder.AddComponentParameter(450, "Material", action.Icon);
                        __builder.AddComponentParameter(451, "Set", IconSet);
                        __builder.AddComponentParameter(452, "UseMaterial", true);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(453, "\n                                        ");
                        __builder.OpenElement(454, "span");
                        __builder.AddAttribute(455, "class", "b3chat-welcome-label");
                        __builder.AddContent(456, action.Label);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(457, "\n                                        ");
                        __builder.OpenElement(458, "span");
                        __builder.AddAttribute(459, "class", "b3chat-chevron");
                        __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(460);
                        __builder.AddComponentParameter(461, "Name", "ChevronRight");
                        __builder.AddComponentParameter(462, "Set", IconSet);
                        __builder.AddComponentParameter(463, "UseMaterial", true);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    // The "Add a feature" call to action appears only when the catalog is
                    // available and opens it through OpenBlockCatalog, the same handler as the
                    // business header button.
                    if (_blockCatalogAvailable)
                    {
                        __builder.OpenElement(464, "button");
                        __builder.AddAttribute(465, "class", "b3chat-feature-cta");
                        __builder.AddAttribute(466, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenBlockCatalog));
                        __builder.AddMarkupContent(467, "<span class=\"b3chat-feature-mark\"><span class=\"b3-lego\"></span></span>\n                                    ");
                        __builder.AddMarkupContent(468, "<span class=\"b3chat-feature-body\"><span class=\"b3chat-feature-title\">Add a feature</span>\n                                        <span class=\"b3chat-feature-sub\">Browse TELTATRO Blocks — plug-in tools for your site</span></span>\n                                    ");
                        __builder.OpenElement(469, "span");
                        __builder.AddAttribute(470, "class", "b3chat-feature-arrow");
                        __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(471);
                        __builder.AddComponentParameter(472, "Name", "ArrowForward");
                        __builder.AddComponentParameter(473, "Set", IconSet);
                        __builder.AddComponentParameter(474, "UseMaterial", true);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                else if (Mode == ChatPanelMode.FullPage)
                {
                    __builder.AddMarkupContent(475, "<div class=\"b3chat-empty-state\"><h2>TELTATRO AI Chat</h2>\n                            <p>Ask TELTATRO AI to build websites, create landing pages, manage databases, or configure your server.</p></div>");
                }
                else if (!string.IsNullOrEmpty(EmptyText))
                {
                    __builder.OpenElement(476, "div");
                    __builder.AddAttribute(477, "class", "b3chat-empty-state b3chat-empty-text");
                    __builder.AddMarkupContent(478, "<h3>No messages yet</h3>\n                            ");
                    __builder.OpenElement(479, "p");
                    __builder.AddContent(480, EmptyText);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(481, "div");
                    __builder.AddAttribute(482, "class", "b3chat-empty-state");
                    __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(483);
                    __builder.AddComponentParameter(484, "Name", "Chat");
                    __builder.AddComponentParameter(485, "Set", IconSet);
                    __builder.AddComponentParameter(486, "CssClass", "b3chat-empty-icon");
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(487, "\n                            ");
                    __builder.AddMarkupContent(488, "<p>Ask anything about<br>your data or this application.</p>");
                    __builder.CloseElement();
                }
            }
            else
            {
                if (_isBusinessPersona && !string.IsNullOrEmpty(RouteLabel))
                {
                    __builder.OpenElement(489, "div");
                    __builder.AddAttribute(490, "class", "b3chat-context-chip b3chat-convo-chip");
                    __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(491);
                    __builder.AddComponentParameter(492, "Name", "Home");
                    __builder.AddComponentParameter(493, "Set", IconSet);
                    __builder.AddComponentParameter(494, "UseMaterial", true);
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(495, "\n                            ");
                    __builder.OpenElement(496, "span");
                    __builder.AddContent(497, RouteLabel);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // The message list sits inside a named CascadingValue whose value is !CanSend.
                // Descendants that declare a cascading parameter under
                // ChatErrorBlock.RetryDisabledName receive it, so retry controls inside message
                // views are told whether sending is currently possible. The streaming bubble and
                // the load-failure block are outside this cascade.
                __builder.OpenComponent<CascadingValue<bool>>(498);
                __builder.AddComponentParameter(499, "Name", ChatErrorBlock.RetryDisabledName);
                __builder.AddComponentParameter(500, "Value", !CanSend);
                __builder.AddComponentParameter(501, "ChildContent", (RenderFragment)((__builder2) => {
                    // For each display message one ChatMessageView is emitted with its role,
                    // content, attachments, sender and the parts from TrailingFor. BlocksAfter is
                    // then called separately, and a non-empty result becomes an extra assistant
                    // message carrying only Parts, placed right after its message. Both helpers
                    // run for every message on every render, so they should stay cheap.
                    foreach (var msg in ActiveChat.DisplayMessages)
                    {
                        __builder2.OpenComponent<TELTATRO.Agents.Client.Widget.ChatMessageView>(502);
                        __builder2.AddComponentParameter(503, "Role", msg.Role);
                        __builder2.AddComponentParameter(504, "Content", msg.Content);
                        __builder2.AddComponentParameter(505, "AttachedFiles", msg.AttachedFiles);
                        __builder2.AddComponentParameter(506, "From", msg.From);
                        __builder2.AddComponentParameter(507, "TrailingBlocks", TrailingFor(msg));
                        __builder2.AddComponentParameter(508, "IsTranscript", _isTranscript);
                        __builder2.AddComponentParameter(509, "Title", Title);
                        // Every message view gets the same OnRetry callback, and the
                        // ChatMessagePart it reports is passed straight to RetryFailedTurn.
                        __builder2.AddComponentParameter(510, "OnRetry", EventCallback.Factory.Create<ChatMessagePart>(this, RetryFailedTurn));
                        __builder2.CloseComponent();
                        var trailing = BlocksAfter(msg);
                        if (trailing != null && trailing.Count > 0)
                        {
                            __builder2.OpenComponent<TELTATRO.Agents.Client.Widget.ChatMessageView>(511);
                            __builder2.AddComponentParameter(512, "Role", "assistant");
                            __builder2.AddComponentParameter(513, "Parts", trailing);
                            __builder2.AddComponentParameter(514, "IsTranscript", _isTranscript);
                            __builder2.AddComponentParameter(515, "Title", Title);
                            __builder2.AddComponentParameter(516, "OnRetry", EventCallback.Factory.Create<ChatMessagePart>(this, RetryFailedTurn));
                            __builder2.CloseComponent();
                        }
                    }
                    // The pattern covers both null and empty: _orphanParts is shown only with at
                    // least one part, as one more assistant message after the whole list.
                    if (_orphanParts is { Count: > 0 })
                    {
                        __builder2.OpenComponent<TELTATRO.Agents.Client.Widget.ChatMessageView>(517);
                        __builder2.AddComponentParameter(518, "Role", "assistant");
                        __builder2.AddComponentParameter(519, "Parts", _orphanParts);
                        __builder2.AddComponentParameter(520, "IsTranscript", _isTranscript);
                        __builder2.AddComponentParameter(521, "Title", Title);
                        __builder2.AddComponentParameter(522, "OnRetry", EventCallback.Factory.Create<ChatMessagePart>(this, RetryFailedTurn));
                        __builder2.CloseComponent();
                    }
                }));
                __builder.CloseComponent();
                // The streaming bubble shows while a reply streams unless _streamDetached is set;
                // its parts come from PartsToShow(false). It receives Parts and IsStreaming but no
                // Content and no OnRetry callback.
                if (ActiveChat.IsStreaming && !_streamDetached)
                {
                    __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatMessageView>(523);
                    __builder.AddComponentParameter(524, "Role", "assistant");
                    __builder.AddComponentParameter(525, "Parts", PartsToShow(false));
                    __builder.AddComponentParameter(526, "IsStreaming", true);
                    __builder.AddComponentParameter(527, "IsTranscript", _isTranscript);
                    __builder.AddComponentParameter(528, "Title", Title);
                    __builder.CloseComponent();
                }
            }
            __builder.CloseElement();
        }

        // Input area at the bottom of the main column: an optional live region and slot, the
        // escalation and status lines, then the review card, the composer or neither, and finally
        // the post-revert and publish bars.
        __builder.OpenElement(529, "div");
        __builder.AddAttribute(530, "class", "b3chat-input-area");
        // This polite live region carries _announcement and is emitted only when HasTurnCallback
        // is false; when a turn callback is present the region is not rendered at all.
        if (!HasTurnCallback)
        {
            __builder.OpenElement(531, "span");
            __builder.AddAttribute(532, "class", "b3chat-visually-hidden");
            __builder.AddAttribute(533, "role", "status");
            __builder.AddAttribute(534, "aria-live", "polite");
            __builder.AddContent(535, _announcement);
            __builder.CloseElement();
        }
        __builder.AddContent(536, AboveComposer);
        // The escalation bar appears whenever _escalatedModelName is non-empty and names the model
        // that was switched to; clearing the field hides it.
        if (!string.IsNullOrEmpty(_escalatedModelName))
        {
            __builder.OpenElement(537, "div");
            __builder.AddAttribute(538, "class", "b3chat-model-switch-bar");
            __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(539);
            __builder.AddComponentParameter(540, "Name", "ArrowUpCircle");
            __builder.AddComponentParameter(541, "Set", IconSet);
            __builder.CloseComponent();
            __builder.AddMarkupContent(542, "\n                    ");
            __builder.OpenElement(543, "span");
            __builder.AddContent(544, "Escalated to ");
            __builder.OpenElement(545, "strong");
            __builder.AddContent(546, _escalatedModelName);
            __builder.CloseElement();
            __builder.AddMarkupContent(547, " — this task requires cloud tools");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // Any non-empty StatusText shows a spinner and the text. The Stop button calling
        // CancelStream is left out while IsStoppingPreviousNow is true, the same flag that
        // disables the new-chat buttons, so this button cannot request a stop again while one is
        // already under way.
        if (!string.IsNullOrEmpty(StatusText))
        {
            __builder.OpenElement(548, "div");
            __builder.AddAttribute(549, "class", "b3chat-status");
            __builder.AddMarkupContent(550, "<div class=\"b3chat-spinner\" aria-hidden=\"true\"></div>\n                    ");
            __builder.OpenElement(551, "span");
            __builder.AddContent(552, StatusText);
            __builder.CloseElement();
            if (!IsStoppingPreviousNow)
            {
                __builder.OpenElement(553, "button");
                __builder.AddAttribute(554, "class", "b3chat-cancel-btn");
                __builder.AddAttribute(555, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CancelStream));
                __builder.AddAttribute(556, "title", "Stop the reply");
                __builder.AddContent(557, "Stop");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // The review card replaces the composer when the business persona is in review with
        // pending changes. Otherwise non-business panels always get the composer, and business
        // panels get it only when no voice picker, catalog or history view is open; a business
        // panel with history open and no review shows neither.
        if (_isBusinessPersona && _inReview && _hasPendingChanges)
        {
            __builder.OpenElement(558, "div");
            __builder.AddAttribute(559, "class", "b3chat-review-card");
            // Review-card states, first match wins: both actions Idle gives the three-way choice,
            // then commit Confirming, Working, Done and Error, then the same four revert states.
            // Commit is tested first, so if both states were non-Idle the commit state would show.
            // If commit is Idle and revert is not, the revert branch applies.
            if (_commitState == ReviewActionState.Idle && _revertState == ReviewActionState.Idle)
            {
                __builder.AddMarkupContent(560, "<div class=\"b3chat-review-header\"><h4>How does it look?</h4>\n                            <p>You just refreshed your site. What would you like to do with the assistant's change?</p></div>\n                        ");
                __builder.OpenElement(561, "div");
                __builder.AddAttribute(562, "class", "b3chat-review-actions");
                __builder.OpenElement(563, "button");
                __builder.AddAttribute(564, "class", "b3chat-review-btn b3chat-review-commit");
                // Commit and Revert only open a confirmation step through OpenCommitConfirm and
                // OpenRevertConfirm; "Work on it" calls DoWorkOnIt directly with no confirmation.
                __builder.AddAttribute(565, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenCommitConfirm));
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(566);
                __builder.AddComponentParameter(567, "Name", "CheckCircle");
                __builder.AddComponentParameter(568, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(569, "\n                                ");
                __builder.AddMarkupContent(570, "<span class=\"b3chat-review-btn-title\">Commit</span>\n                                ");
                __builder.AddMarkupContent(571, "<span class=\"b3chat-review-btn-sub\">I like it — save it for keeps.</span>");
                __builder.CloseElement();
                __builder.AddMarkupContent(572, "\n                            ");
                __builder.OpenElement(573, "button");
                __builder.AddAttribute(574, "class", "b3chat-review-btn b3chat-review-work");
                __builder.AddAttribute(575, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DoWorkOnIt));
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(576);
                __builder.AddComponentParameter(577, "Name", "Pencil");
                __builder.AddComponentParameter(578, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(579, "\n                                ");
                __builder.AddMarkupContent(580, "<span class=\"b3chat-review-btn-title\">Work on it</span>\n                                ");
                __builder.AddMarkupContent(581, "<span class=\"b3chat-review-btn-sub\">Keep going — I want to refine it.</span>");
                __builder.CloseElement();
                __builder.AddMarkupContent(582, "\n                            ");
                __builder.OpenElement(583, "button");
                __builder.AddAttribute(584, "class", "b3chat-review-btn b3chat-review-revert");
                __builder.AddAttribute(585, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenRevertConfirm));
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(586);
                __builder.AddComponentParameter(587, "Name", "Undo");
                __builder.AddComponentParameter(588, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(589, "\n                                ");
                __builder.AddMarkupContent(590, "<span class=\"b3chat-review-btn-title\">Revert</span>\n                                ");
                __builder.AddMarkupContent(591, "<span class=\"b3chat-review-btn-sub\">Throw it away — undo everything.</span>");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_commitState == ReviewActionState.Confirming)
            {
                __builder.OpenElement(592, "div");
                __builder.AddAttribute(593, "class", "b3chat-review-confirm");
                __builder.AddMarkupContent(594, "<strong>Save these changes for good?</strong>\n                            ");
                __builder.AddMarkupContent(595, "<span>This commits your change so it stays. You can always make more edits later.</span>\n                            ");
                __builder.OpenElement(596, "div");
                __builder.AddAttribute(597, "class", "b3chat-publish-actions");
                __builder.OpenElement(598, "button");
                __builder.AddAttribute(599, "class", "b3chat-publish-go b3chat-commit-go");
                // Only this confirmation button calls DoCommit; "Not yet" goes to CancelCommit.
                __builder.AddAttribute(600, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DoCommit));
                __builder.AddContent(601, "Yes, save it");
                __builder.CloseElement();
                __builder.AddMarkupContent(602, "\n                                ");
                __builder.OpenElement(603, "button");
                __builder.AddAttribute(604, "class", "b3chat-publish-cancel");
                __builder.AddAttribute(605, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CancelCommit));
                __builder.AddContent(606, "Not yet");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_commitState == ReviewActionState.Working)
            {
                // While the commit runs the card shows only a spinner and text, with no buttons,
                // so nothing here can interrupt it.
                __builder.AddMarkupContent(607, "<div class=\"b3chat-publish-progress\"><div class=\"b3chat-spinner\"></div>\n                            <span>Saving your change…</span></div>");
            }
            else if (_commitState == ReviewActionState.Done)
            {
                __builder.OpenElement(608, "div");
                __builder.AddAttribute(609, "class", "b3chat-publish-result success");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(610);
                __builder.AddComponentParameter(611, "Name", "CheckCircle");
                __builder.AddComponentParameter(612, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(613, "\n                            ");
                __builder.OpenElement(614, "span");
                // Done and Error show the same _commitMessage field, so it carries either the
                // success text or the error text, and both dismiss through DismissCommitResult.
                __builder.AddContent(615, _commitMessage);
                __builder.CloseElement();
                __builder.AddMarkupContent(616, "\n                            ");
                __builder.OpenElement(617, "button");
                __builder.AddAttribute(618, "class", "b3chat-publish-dismiss");
                __builder.AddAttribute(619, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DismissCommitResult));
                __builder.AddContent(620, "OK");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_commitState == ReviewActionState.Error)
            {
                __builder.OpenElement(621, "div");
                __builder.AddAttribute(622, "class", "b3chat-publish-result error");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(623);
                __builder.AddComponentParameter(624, "Name", "Warning");
                __builder.AddComponentParameter(625, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(626, "\n                            ");
                __builder.OpenElement(627, "span");
                __builder.AddContent(628, _commitMessage);
                __builder.CloseElement();
                __builder.AddMarkupContent(629, "\n                            ");
                __builder.OpenElement(630, "button");
                __builder.AddAttribute(631, "class", "b3chat-publish-dismiss");
                __builder.AddAttribute(632, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DismissCommitResult));
                __builder.AddContent(633, "OK");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_revertState == ReviewActionState.Confirming)
            {
                __builder.OpenElement(634, "div");
                __builder.AddAttribute(635, "class", "b3chat-publish-confirm");
                __builder.AddMarkupContent(636, "<strong>Throw away the assistant's changes?</strong>\n                            ");
                __builder.AddMarkupContent(637, "<span>Your site will go back to how it was before. This can't be undone.</span>\n                            ");
                __builder.OpenElement(638, "div");
                __builder.AddAttribute(639, "class", "b3chat-publish-actions");
                __builder.OpenElement(640, "button");
                __builder.AddAttribute(641, "class", "b3chat-publish-go b3chat-cancel-go");
                // Only this button calls DoRevertFromReview; "Keep it" goes to
                // CancelRevertConfirm.
                __builder.AddAttribute(642, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DoRevertFromReview));
                __builder.AddContent(643, "Yes, throw it away");
                __builder.CloseElement();
                __builder.AddMarkupContent(644, "\n                                ");
                __builder.OpenElement(645, "button");
                __builder.AddAttribute(646, "class", "b3chat-publish-cancel");
                __builder.AddAttribute(647, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CancelRevertConfirm));
                __builder.AddContent(648, "Keep it");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_revertState == ReviewActionState.Working)
            {
                __builder.AddMarkupContent(649, "<div class=\"b3chat-publish-progress\"><div class=\"b3chat-spinner\"></div>\n                            <span>Reverting your site…</span></div>");
            }
            else if (_revertState == ReviewActionState.Done)
            {
                __builder.OpenElement(650, "div");
                __builder.AddAttribute(651, "class", "b3chat-publish-result success");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(652);
                __builder.AddComponentParameter(653, "Name", "CheckCircle");
                __builder.AddComponentParameter(654, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(655, "\n                            ");
                __builder.OpenElement(656, "span");
                // As with commit, both revert outcomes show _revertMessage and dismiss through
                // DismissRevertResult.
                __builder.AddContent(657, _revertMessage);
                __builder.CloseElement();
                __builder.AddMarkupContent(658, "\n                            ");
                __builder.OpenElement(659, "button");
                __builder.AddAttribute(660, "class", "b3chat-publish-dismiss");
                __builder.AddAttribute(661, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DismissRevertResult));
                __builder.AddContent(662, "OK");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_revertState == ReviewActionState.Error)
            {
                __builder.OpenElement(663, "div");
                __builder.AddAttribute(664, "class", "b3chat-publish-result error");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(665);
                __builder.AddComponentParameter(666, "Name", "Warning");
                __builder.AddComponentParameter(667, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(668, "\n                            ");
                __builder.OpenElement(669, "span");
                __builder.AddContent(670, _revertMessage);
                __builder.CloseElement();
                __builder.AddMarkupContent(671, "\n                            ");
                __builder.OpenElement(672, "button");
                __builder.AddAttribute(673, "class", "b3chat-publish-dismiss");
                __builder.AddAttribute(674, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DismissRevertResult));
                __builder.AddContent(675, "OK");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        else if (!_isBusinessPersona || (!_showVoicePicker && !_showBlockCatalog && !_showChatHistory))
        {
            // The Approve button is business-only, needs _showApproveButton, and is disabled while
            // a reply streams so ApproveLastAsk cannot run mid-reply.
            if (_isBusinessPersona && _showApproveButton)
            {
                __builder.OpenElement(676, "button");
                __builder.AddAttribute(677, "class", "b3chat-approve-btn");
                __builder.AddAttribute(678, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ApproveLastAsk));
                __builder.AddAttribute(679, "disabled", ActiveChat.IsStreaming);
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(680);
                __builder.AddComponentParameter(681, "Name", "CheckCircle");
                __builder.AddComponentParameter(682, "Set", IconSet);
                __builder.AddComponentParameter(683, "UseMaterial", true);
                __builder.CloseComponent();
                __builder.AddMarkupContent(684, " Approve This\n                    ");
                __builder.CloseElement();
            }
            // The voice chip appears only when at least one voice exists and shows
            // _currentVoiceName. Opening the picker hides the whole business composer, this chip
            // included, until the picker closes.
            if (_isBusinessPersona && _voices.Count > 0)
            {
                __builder.OpenElement(685, "button");
                __builder.AddAttribute(686, "class", "b3chat-voice-chip");
                __builder.AddAttribute(687, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenVoicePicker));
                __builder.AddAttribute(688, "title", "Choose how the assistant writes");
                __builder.OpenElement(689, "span");
                __builder.AddAttribute(690, "class", "b3chat-voice-chip-mic");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(691);
                __builder.AddComponentParameter(692, "Name", "Mic");
                __builder.AddComponentParameter(693, "Set", IconSet);
                __builder.AddComponentParameter(694, "UseMaterial", true);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.AddMarkupContent(695, "\n                        ");
                __builder.OpenElement(696, "span");
                __builder.AddAttribute(697, "class", "b3chat-voice-chip-name");
                __builder.AddContent(698, _currentVoiceName);
                __builder.CloseElement();
                __builder.AddMarkupContent(699, "\n                        ");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(700);
                __builder.AddComponentParameter(701, "Name", "ChevronDown");
                __builder.AddComponentParameter(702, "Set", IconSet);
                __builder.AddComponentParameter(703, "UseMaterial", true);
                __builder.AddComponentParameter(704, "CssClass", "b3chat-voice-chip-caret");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            // The pattern treats a null or empty QuickPrompts list alike. At most
            // QuickPromptText.MaxChips chips are shown, taken from the start of the list, so later
            // prompts are dropped.
            if (QuickPrompts is { Count: > 0 })
            {
                __builder.OpenElement(705, "div");
                __builder.AddAttribute(706, "class", "b3chat-quick-prompts");
                __builder.AddAttribute(707, "role", "group");
                __builder.AddAttribute(708, "aria-label", "Quick prompts");
                foreach (var prompt in QuickPrompts.Take(QuickPromptText.MaxChips))
                {
                    __builder.OpenElement(709, "button");
                    __builder.AddAttribute(710, "type", "button");
                    __builder.AddAttribute(711, "class", "b3chat-chip");
                    __builder.AddAttribute(712, "title", prompt);
                    __builder.AddAttribute(713, "aria-label", prompt);
                    __builder.AddAttribute(714, "disabled", _composerDisabled);
                    __builder.AddAttribute(715, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => UseQuickPrompt(prompt)));
                    // Only the visible label is shortened; the title, the aria-label and the text
                    // sent by UseQuickPrompt all keep the full prompt.
                    __builder.AddContent(716, QuickPromptText.Shorten(prompt));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // The attachment strip is emitted only when attachments are accepted and the intake
            // reports files. Staged files render first, then in-progress uploads, all as siblings
            // in one group.
            if (_acceptsAttachments && _intake.HasFiles)
            {
                __builder.OpenElement(717, "div");
                __builder.AddAttribute(718, "class", "b3chat-attachments");
                __builder.AddAttribute(719, "role", "group");
                __builder.AddAttribute(720, "aria-label", "Attached files");
                // Both loops key their chips by ID in the same parent, so a staged file and an
                // upload must never share an ID, or Blazor throws on the duplicate key.
                foreach (var file in _intake.Staged)
                {
                    __builder.OpenElement(721, "div");
                    __builder.AddAttribute(722, "class", "b3chat-attachment");
                    // The data attributes expose each chip's state ("ready" here, "adding" for
                    // uploads), its kind and, for uploads, the percentage, for styling and scripts
                    // to read.
                    __builder.AddAttribute(723, "data-state", "ready");
                    __builder.AddAttribute(724, "data-kind", file.Kind);
                    __builder.SetKey(file.ID);
                    __builder.OpenComponent<TELTATRO.Agents.Client.Widget.Attachments.AttachmentChipPreview>(725);
                    __builder.AddComponentParameter(726, "FileName", file.FileName);
                    __builder.AddComponentParameter(727, "Kind", file.Kind);
                    __builder.AddComponentParameter(728, "PreviewUrl", file.PreviewUrl);
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(729, "\n                                ");
                    __builder.OpenElement(730, "span");
                    __builder.AddAttribute(731, "class", "b3chat-attachment-name");
                    __builder.AddAttribute(732, "title", file.FileName);
                    __builder.AddContent(733, file.FileName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(734, "\n                                ");
                    __builder.OpenElement(735, "span");
                    __builder.AddAttribute(736, "class", "b3chat-attachment-size");
                    // The size text comes from AttachmentPolicy.FormatSize, so staged chips and
                    // other places using that helper show sizes alike.
                    __builder.AddContent(737, TELTATRO.Agents.Core.AttachmentPolicy.FormatSize(file.SizeBytes));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(738, "\n                                ");
                    __builder.OpenElement(739, "button");
                    __builder.AddAttribute(740, "type", "button");
                    __builder.AddAttribute(741, "class", "b3chat-attachment-remove");
                    __builder.AddAttribute(742, "id", RemoveButtonID(file.ID));
                    __builder.AddAttribute(743, "aria-label", "Remove " + file.FileName);
                    // Each remove button gets an id derived from the file ID through
                    // RemoveButtonID and calls RemoveAttachment with that same ID.
                    __builder.AddAttribute(744, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => RemoveAttachment(file.ID)));
                    __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(745);
                    __builder.AddComponentParameter(746, "Name", "Close");
                    // The close icon always uses the Inline icon set, whatever IconSet is
                    // configured; the Paperclip icon below does the same.
                    __builder.AddComponentParameter(747, "Set", ChatIconSet.Inline);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                foreach (var upload in _intake.Uploads)
                {
                    // An upload's kind is computed on every render: its media type is normalized
                    // together with the file name, then mapped through KindFor, and the result
                    // feeds both data-kind and the preview.
                    string uploadKind = TELTATRO.Agents.Core.AttachmentPolicy.KindFor(
                        TELTATRO.Agents.Core.AttachmentPolicy.NormalizeMediaType(upload.FileName, upload.MediaType));
                    __builder.OpenElement(748, "div");
                    __builder.AddAttribute(749, "class", "b3chat-attachment");
                    __builder.AddAttribute(750, "data-state", "adding");
                    __builder.AddAttribute(751, "data-kind", uploadKind);
                    __builder.AddAttribute(752, "data-percent", upload.Percent);
                    __builder.SetKey(upload.ID);
                    __builder.OpenComponent<TELTATRO.Agents.Client.Widget.Attachments.AttachmentChipPreview>(753);
                    __builder.AddComponentParameter(754, "FileName", upload.FileName);
                    __builder.AddComponentParameter(755, "Kind", uploadKind);
                    __builder.AddComponentParameter(756, "PreviewUrl", upload.PreviewUrl);
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(757, "\n                                ");
                    __builder.OpenElement(758, "span");
                    __builder.AddAttribute(759, "class", "b3chat-attachment-name");
                    __builder.AddAttribute(760, "title", upload.FileName);
                    __builder.AddContent(761, upload.FileName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(762, "\n                                ");
                    __builder.OpenElement(763, "span");
                    __builder.AddAttribute(764, "class", "b3chat-attachment-size");
                    // The size slot shows progress instead of a size; for example, Percent 42
                    // reads "Adding… 42%".
                    __builder.AddMarkupContent(765, "Adding… ");
                    __builder.AddContent(766, upload.Percent);
                    __builder.AddContent(767, "%");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(768, "\n                                ");
                    __builder.OpenElement(769, "button");
                    __builder.AddAttribute(770, "type", "button");
                    __builder.AddAttribute(771, "class", "b3chat-attachment-remove");
                    __builder.AddAttribute(772, "id", RemoveUploadButtonID(upload.ID));
                    __builder.AddAttribute(773, "aria-label", "Stop adding " + upload.FileName);
                    // An upload's button stops it through RemoveUpload, and its label says "Stop
                    // adding" rather than "Remove".
                    __builder.AddAttribute(774, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => RemoveUpload(upload.ID)));
                    __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(775);
                    __builder.AddComponentParameter(776, "Name", "Close");
                    __builder.AddComponentParameter(777, "Set", ChatIconSet.Inline);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // Intake problems are listed whenever attachments are accepted, even when no chip is
            // shown. Each is its own alert paragraph with its refusal value in a data attribute.
            if (_acceptsAttachments)
            {
                foreach (var problem in _intake.Problems)
                {
                    __builder.OpenElement(778, "p");
                    __builder.AddAttribute(779, "class", "b3chat-attachment-error");
                    __builder.AddAttribute(780, "role", "alert");
                    __builder.AddAttribute(781, "data-refusal", problem.Refusal);
                    __builder.AddContent(782, problem.Text);
                    __builder.CloseElement();
                }
            }
            __builder.OpenElement(783, "div");
            // _isComposerFillingRow adds a modifier class to the row; the same flag also changes
            // the textarea's rows and data-min-lines below.
            __builder.AddAttribute(784, "class", "b3chat-input-row" + (_isComposerFillingRow ? " b3chat-input-row-fill" : ""));
            if (_acceptsAttachments)
            {
                // The attach button opens the file picker through OpenFilePicker and is disabled
                // with the rest of the composer.
                __builder.OpenElement(785, "button");
                __builder.AddAttribute(786, "type", "button");
                __builder.AddAttribute(787, "class", "b3chat-attach-btn");
                __builder.AddAttribute(788, "id", _attachButtonID);
                __builder.AddAttribute(789, "aria-label", "Attach files");
                __builder.AddAttribute(790, "title", "Attach files");
                __builder.AddAttribute(791, "disabled", _composerDisabled);
                __builder.AddAttribute(792, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenFilePicker));
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(793);
                __builder.AddComponentParameter(794, "Name", "Paperclip");
                __builder.AddComponentParameter(795, "Set", ChatIconSet.Inline);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            // The visually hidden label names the textarea through a for attribute that matches
            // _inputID, so screen readers read MessageLabel even though it is not shown.
            __builder.OpenElement(796, "label");
            __builder.AddAttribute(797, "for", _inputID);
            __builder.AddAttribute(798, "class", "b3chat-visually-hidden");
            __builder.AddContent(799, MessageLabel);
            __builder.CloseElement();
            __builder.AddMarkupContent(800, "\n                    ");
            __builder.OpenElement(801, "textarea");
            __builder.AddAttribute(802, "class", "b3chat-input");
            __builder.AddAttribute(803, "id", _inputID);
            // Rows are ComposerMinLines when the composer fills the row, otherwise 3 in FullPage
            // and 2 elsewhere; for example, a FullPage panel not filling its row starts at 3 rows.
            __builder.AddAttribute(804, "rows", _isComposerFillingRow ? ComposerMinLines
                         : Mode == ChatPanelMode.FullPage ? 3 : 2);
            // data-min-lines is set only when filling; the nullable int is null otherwise, and
            // Blazor then omits the attribute.
            __builder.AddAttribute(805, "data-min-lines", _isComposerFillingRow ? ComposerMinLines : (int?)null);
            // A non-null Placeholder always wins; without it the text depends on persona first and
            // mode second, so a business panel in FullPage mode gets the business wording.
            __builder.AddAttribute(806, "placeholder", Placeholder ?? (_isBusinessPersona ? "Tell me what you want to change..."
                                   : Mode == ChatPanelMode.FullPage ? "Ask TELTATRO AI to build something..." : "Ask AI..."));
            // aria-describedby points at _hintID only when ComposerHint is non-empty, the same
            // condition under which the hint paragraph with that id is emitted below, so the
            // reference never points at a missing element.
            __builder.AddAttribute(807, "aria-describedby", string.IsNullOrEmpty(ComposerHint) ? null : _hintID);
            __builder.AddAttribute(808, "disabled", _composerDisabled);
            __builder.CloseElement();
            __builder.AddMarkupContent(809, "\n                    ");
            __builder.OpenElement(810, "button");
            __builder.AddAttribute(811, "class", "b3chat-send-btn" + (_isInline ? " has-text" : ""));
            // Send is disabled when the composer is disabled or while any upload is in progress,
            // so a message cannot be sent with a half-added file. The aria-label is dropped in
            // FullPage and inline layouts because both show visible "Send" text.
            __builder.AddAttribute(812, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SendViaButton));
            __builder.AddAttribute(813, "aria-label", Mode == ChatPanelMode.FullPage || _isInline ? null : "Send");
            __builder.AddAttribute(814, "disabled", _composerDisabled || _intake.IsUploading);
            if (Mode == ChatPanelMode.FullPage)
            {
                __builder.AddMarkupContent(815, "<span>Send</span>");
            }
            else if (_isInline)
            {
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(816);
                __builder.AddComponentParameter(817, "Name", "Send");
                __builder.AddComponentParameter(818, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(819, "<span class=\"b3chat-btn-text\">Send</span>");
            }
            else
            {
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(820);
                __builder.AddComponentParameter(821, "Name", "Send");
                __builder.AddComponentParameter(822, "Set", IconSet);
                // Outside FullPage and inline layouts the button is icon-only, and the business
                // persona switches it to the Material icon style.
                __builder.AddComponentParameter(823, "UseMaterial", _isBusinessPersona);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            if (!string.IsNullOrEmpty(ComposerHint))
            {
                __builder.OpenElement(824, "p");
                __builder.AddAttribute(825, "class", "b3chat-hint");
                __builder.AddAttribute(826, "id", _hintID);
                __builder.AddContent(827, ComposerHint);
                __builder.CloseElement();
            }
            __builder.OpenElement(828, "div");
            __builder.AddAttribute(829, "class", "b3chat-meta-row");
            // The discard button appears for business panels with pending changes only outside
            // review mode; in review the card's Revert choice takes its place.
            if (_isBusinessPersona && _hasPendingChanges && !_inReview)
            {
                __builder.OpenElement(830, "button");
                __builder.AddAttribute(831, "class", "b3chat-discard-btn");
                __builder.AddAttribute(832, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenCancelConfirm));
                __builder.AddAttribute(833, "title", "Discard the changes the assistant made");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(834);
                __builder.AddComponentParameter(835, "Name", "Undo");
                __builder.AddComponentParameter(836, "Set", IconSet);
                __builder.AddComponentParameter(837, "UseMaterial", true);
                __builder.CloseComponent();
                __builder.AddMarkupContent(838, " Discard changes\n                        ");
                __builder.CloseElement();
            }
            __builder.OpenElement(839, "button");
            // _copyJustDone adds the "copied" class and swaps the icon to Check; the hidden live
            // region after the button announces the copy from the same flag.
            __builder.AddAttribute(840, "class", "b3chat-copy-btn " + (_copyJustDone ? "copied" : ""));
            __builder.AddAttribute(841, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CopyChatToClipboard));
            __builder.AddAttribute(842, "title", "Copy chat history to clipboard");
            __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(843);
            __builder.AddComponentParameter(844, "Name", _copyJustDone ? "Check" : "Clipboard");
            __builder.AddComponentParameter(845, "Set", IconSet);
            __builder.AddComponentParameter(846, "UseMaterial", _isBusinessPersona);
            __builder.CloseComponent();
            __builder.AddContent(847, " ");
            __builder.AddMarkupContent(848, "<span>Copy chat history</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(849, "\n                    ");
            __builder.OpenElement(850, "span");
            __builder.AddAttribute(851, "class", "b3chat-visually-hidden");
            __builder.AddAttribute(852, "role", "status");
            __builder.AddAttribute(853, "aria-live", "polite");
            __builder.AddContent(854, _copyJustDone ? "Chat history copied" : "");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // The post-revert bar is business-only, needs _postRevert, and hides while a reply
        // streams. It follows the review/composer choice, so it can show next to either.
        // _lastRequiredAction "publish" offers Publish through PostRevertPublish; any other value
        // offers Refresh Page.
        if (_isBusinessPersona && _postRevert && !ActiveChat.IsStreaming)
        {
            __builder.OpenElement(855, "div");
            __builder.AddAttribute(856, "class", "b3chat-publish-bar b3chat-postrevert-bar");
            if (_lastRequiredAction == "publish")
            {
                __builder.OpenElement(857, "button");
                __builder.AddAttribute(858, "class", "b3chat-publish-btn b3chat-publish-action");
                __builder.AddAttribute(859, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PostRevertPublish));
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(860);
                __builder.AddComponentParameter(861, "Name", "Rocket");
                __builder.AddComponentParameter(862, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(863, " Publish\n                        ");
                __builder.CloseElement();
                __builder.AddMarkupContent(864, "\n                        ");
                __builder.AddMarkupContent(865, "<span class=\"b3chat-publish-hint\">Your changes were undone — publish to see your site restored.</span>");
            }
            else
            {
                __builder.OpenElement(866, "button");
                __builder.AddAttribute(867, "class", "b3chat-publish-btn");
                __builder.AddAttribute(868, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RefreshPage));
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(869);
                __builder.AddComponentParameter(870, "Name", "Refresh");
                __builder.AddComponentParameter(871, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(872, " Refresh Page\n                        ");
                __builder.CloseElement();
                __builder.AddMarkupContent(873, "\n                        ");
                __builder.AddMarkupContent(874, "<span class=\"b3chat-publish-hint\">Your changes were undone — refresh to see your site restored.</span>");
            }
            __builder.OpenElement(875, "button");
            __builder.AddAttribute(876, "class", "b3chat-publish-dismiss");
            __builder.AddAttribute(877, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DismissPostRevert));
            __builder.AddContent(878, "Dismiss");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // The publish bar needs publishing enabled, a non-empty HostApp, no review and no
        // streaming, plus at least one of: pending changes, an active poll, or a cancel or publish
        // flow not Idle. For example, with no changes, no poll and both flows Idle the bar is
        // hidden.
        if (_publishActionsEnabled && !string.IsNullOrEmpty(HostApp) && !_inReview && !ActiveChat.IsStreaming && (_hasPendingChanges || _pollActive || _cancelState != CancelState.Idle || _publishState != PublishState.Idle))
        {
            __builder.OpenElement(879, "div");
            __builder.AddAttribute(880, "class", "b3chat-publish-bar");
            // Bar content, first match wins: the hot-reload check while polling with no reload
            // status and publish Idle; then publish states; then cancel states; then the
            // "hot_reload" and "restarted" reload statuses; then the publish action; otherwise
            // Refresh Page. So a Confirming publish hides a "hot_reload" result until it is
            // settled.
            if (_pollActive && string.IsNullOrEmpty(_autoReloadStatus) && _publishState == PublishState.Idle)
            {
                __builder.AddMarkupContent(881, "<div class=\"b3chat-publish-progress\"><div class=\"b3chat-spinner\"></div>\n                            <span>Checking if hot-reloaded…</span></div>");
            }
            else if (_publishState == PublishState.Confirming)
            {
                __builder.OpenElement(882, "div");
                __builder.AddAttribute(883, "class", "b3chat-publish-confirm");
                __builder.AddMarkupContent(884, "<strong>Publish your changes?</strong>\n                            ");
                __builder.AddMarkupContent(885, "<span>This rebuilds your site so the new content goes live. Takes about 15 seconds, then your page will reload automatically.</span>\n                            ");
                __builder.OpenElement(886, "div");
                __builder.AddAttribute(887, "class", "b3chat-publish-actions");
                __builder.OpenElement(888, "button");
                __builder.AddAttribute(889, "class", "b3chat-publish-go");
                __builder.AddAttribute(890, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DoPublish));
                __builder.AddContent(891, "Yes, publish");
                __builder.CloseElement();
                __builder.AddMarkupContent(892, "\n                                ");
                __builder.OpenElement(893, "button");
                __builder.AddAttribute(894, "class", "b3chat-publish-cancel");
                __builder.AddAttribute(895, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CancelPublish));
                __builder.AddContent(896, "Not yet");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_publishState == PublishState.Publishing)
            {
                __builder.AddMarkupContent(897, "<div class=\"b3chat-publish-progress\"><div class=\"b3chat-spinner\"></div>\n                            <span>Publishing your changes…</span></div>");
            }
            else if (_publishState == PublishState.Deployed)
            {
                __builder.OpenElement(898, "div");
                __builder.AddAttribute(899, "class", "b3chat-publish-result success");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(900);
                __builder.AddComponentParameter(901, "Name", "CheckCircle");
                __builder.AddComponentParameter(902, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(903, "\n                            ");
                __builder.OpenElement(904, "span");
                __builder.AddContent(905, _publishMessage);
                // The deployed message is followed by a fixed suffix inside the same span, so
                // _publishMessage should not repeat it.
                __builder.AddMarkupContent(906, " Container restarting — check your site in ~30s.");
                __builder.CloseElement();
                __builder.AddMarkupContent(907, "\n                            ");
                __builder.OpenElement(908, "div");
                __builder.AddAttribute(909, "class", "b3chat-publish-actions");
                __builder.OpenElement(910, "button");
                __builder.AddAttribute(911, "class", "b3chat-publish-go");
                __builder.AddAttribute(912, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DismissPublish));
                __builder.AddMarkupContent(913, "Looks good ✓");
                __builder.CloseElement();
                __builder.AddMarkupContent(914, "\n                                ");
                __builder.OpenElement(915, "button");
                __builder.AddAttribute(916, "class", "b3chat-publish-cancel");
                __builder.AddAttribute(917, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RetryPublish));
                __builder.AddMarkupContent(918, "Retry ↻");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_publishState == PublishState.Error)
            {
                __builder.OpenElement(919, "div");
                __builder.AddAttribute(920, "class", "b3chat-publish-result error");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(921);
                __builder.AddComponentParameter(922, "Name", "Warning");
                __builder.AddComponentParameter(923, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(924, "\n                            ");
                __builder.OpenElement(925, "span");
                __builder.AddContent(926, _publishMessage);
                __builder.CloseElement();
                __builder.AddMarkupContent(927, "\n                            ");
                __builder.OpenElement(928, "button");
                __builder.AddAttribute(929, "class", "b3chat-publish-dismiss");
                // The publish error's OK button calls CancelPublish, the same handler as "Not yet"
                // in the confirmation, not DismissPublish.
                __builder.AddAttribute(930, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CancelPublish));
                __builder.AddContent(931, "OK");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_cancelState == CancelState.Confirming)
            {
                __builder.OpenElement(932, "div");
                __builder.AddAttribute(933, "class", "b3chat-publish-confirm");
                __builder.AddMarkupContent(934, "<strong>Discard the changes the assistant made?</strong>\n                            ");
                __builder.AddMarkupContent(935, "<span>Your site will revert to the previous version. This can't be undone.</span>\n                            ");
                __builder.OpenElement(936, "div");
                __builder.AddAttribute(937, "class", "b3chat-publish-actions");
                __builder.OpenElement(938, "button");
                __builder.AddAttribute(939, "class", "b3chat-publish-go b3chat-cancel-go");
                __builder.AddAttribute(940, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DoCancel));
                // Only "Yes, discard" calls DoCancel; "Keep changes" goes to CancelCancel, and
                // both outcomes dismiss through DismissCancel.
                __builder.AddContent(941, "Yes, discard");
                __builder.CloseElement();
                __builder.AddMarkupContent(942, "\n                                ");
                __builder.OpenElement(943, "button");
                __builder.AddAttribute(944, "class", "b3chat-publish-cancel");
                __builder.AddAttribute(945, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CancelCancel));
                __builder.AddContent(946, "Keep changes");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_cancelState == CancelState.Cancelling)
            {
                __builder.AddMarkupContent(947, "<div class=\"b3chat-publish-progress\"><div class=\"b3chat-spinner\"></div>\n                            <span>Reverting your site…</span></div>");
            }
            else if (_cancelState == CancelState.Done)
            {
                __builder.OpenElement(948, "div");
                __builder.AddAttribute(949, "class", "b3chat-publish-result success");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(950);
                __builder.AddComponentParameter(951, "Name", "CheckCircle");
                __builder.AddComponentParameter(952, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(953, "\n                            ");
                __builder.OpenElement(954, "span");
                __builder.AddContent(955, _cancelMessage);
                __builder.CloseElement();
                __builder.AddMarkupContent(956, "\n                            ");
                __builder.OpenElement(957, "button");
                __builder.AddAttribute(958, "class", "b3chat-publish-dismiss");
                __builder.AddAttribute(959, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DismissCancel));
                __builder.AddContent(960, "OK");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_cancelState == CancelState.Error)
            {
                __builder.OpenElement(961, "div");
                __builder.AddAttribute(962, "class", "b3chat-publish-result error");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(963);
                __builder.AddComponentParameter(964, "Name", "Warning");
                __builder.AddComponentParameter(965, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(966, "\n                            ");
                __builder.OpenElement(967, "span");
                __builder.AddContent(968, _cancelMessage);
                __builder.CloseElement();
                __builder.AddMarkupContent(969, "\n                            ");
                __builder.OpenElement(970, "button");
                __builder.AddAttribute(971, "class", "b3chat-publish-dismiss");
                __builder.AddAttribute(972, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DismissCancel));
                __builder.AddContent(973, "OK");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_autoReloadStatus == "hot_reload")
            {
                __builder.OpenElement(974, "div");
                __builder.AddAttribute(975, "class", "b3chat-publish-result success");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(976);
                __builder.AddComponentParameter(977, "Name", "Bolt");
                __builder.AddComponentParameter(978, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(979, "\n                            ");
                __builder.AddMarkupContent(980, "<span>Hot-reloaded — change is already live in your browser.</span>\n                            ");
                __builder.OpenElement(981, "div");
                __builder.AddAttribute(982, "class", "b3chat-publish-actions");
                __builder.OpenElement(983, "button");
                __builder.AddAttribute(984, "class", "b3chat-publish-go");
                __builder.AddAttribute(985, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DismissPublish));
                __builder.AddMarkupContent(986, "Looks good ✓");
                __builder.CloseElement();
                __builder.AddMarkupContent(987, "\n                                ");
                __builder.OpenElement(988, "button");
                __builder.AddAttribute(989, "class", "b3chat-publish-cancel");
                // After a hot reload or watch restart, "Force restart" reopens the publish
                // confirmation, so a forced rebuild still goes through DoPublish.
                __builder.AddAttribute(990, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenPublishConfirm));
                __builder.AddContent(991, "Force restart");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_autoReloadStatus == "restarted")
            {
                __builder.OpenElement(992, "div");
                __builder.AddAttribute(993, "class", "b3chat-publish-result success");
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(994);
                __builder.AddComponentParameter(995, "Name", "Repeat");
                __builder.AddComponentParameter(996, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(997, "\n                            ");
                __builder.AddMarkupContent(998, "<span>Auto-restarted by watch — change should be live.</span>\n                            ");
                __builder.OpenElement(999, "div");
                __builder.AddAttribute(1000, "class", "b3chat-publish-actions");
                __builder.OpenElement(1001, "button");
                __builder.AddAttribute(1002, "class", "b3chat-publish-go");
                __builder.AddAttribute(1003, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DismissPublish));
                __builder.AddMarkupContent(1004, "Looks good ✓");
                __builder.CloseElement();
                __builder.AddMarkupContent(1005, "\n                                ");
                __builder.OpenElement(1006, "button");
                __builder.AddAttribute(1007, "class", "b3chat-publish-cancel");
                __builder.AddAttribute(1008, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenPublishConfirm));
                __builder.AddContent(1009, "Force restart");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_requiredAction == "publish")
            {
                __builder.OpenElement(1010, "button");
                __builder.AddAttribute(1011, "class", "b3chat-publish-btn b3chat-publish-action");
                __builder.AddAttribute(1012, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenPublishConfirm));
                __builder.AddAttribute(1013, "disabled", ActiveChat.IsStreaming);
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(1014);
                __builder.AddComponentParameter(1015, "Name", "Rocket");
                __builder.AddComponentParameter(1016, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(1017, " Publish\n                        ");
                __builder.CloseElement();
                __builder.AddMarkupContent(1018, "\n                        ");
                __builder.AddMarkupContent(1019, "<span class=\"b3chat-publish-hint\">Your change needs a quick rebuild before it goes live.</span>");
            }
            else
            {
                __builder.OpenElement(1020, "button");
                __builder.AddAttribute(1021, "class", "b3chat-publish-btn");
                __builder.AddAttribute(1022, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RefreshPage));
                __builder.AddAttribute(1023, "disabled", ActiveChat.IsStreaming);
                __builder.OpenComponent<TELTATRO.Agents.Client.Widget.ChatIcon>(1024);
                __builder.AddComponentParameter(1025, "Name", "Refresh");
                __builder.AddComponentParameter(1026, "Set", IconSet);
                __builder.CloseComponent();
                __builder.AddMarkupContent(1027, " Refresh Page\n                        ");
                __builder.CloseElement();
                __builder.AddMarkupContent(1028, "\n                        ");
                __builder.AddMarkupContent(1029, "<span class=\"b3chat-publish-hint\">Click to see your change.</span>");
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(1030, "\n\n        ");
        // Hidden multiple-file input, kept out of the tab order and the accessibility tree; its
        // reference goes to _fileInputRef, and the visible attach button is the control users
        // interact with.
        __builder.OpenElement(1031, "input");
        __builder.AddAttribute(1032, "type", "file");
        __builder.AddAttribute(1033, "multiple");
        __builder.AddAttribute(1034, "class", "b3chat-file-input");
        __builder.AddAttribute(1035, "tabindex", "-1");
        __builder.AddAttribute(1036, "aria-hidden", "true");
        __builder.AddElementReferenceCapture(1037, (__value) => {
            _fileInputRef = __value;
        }
        );
        __builder.CloseElement();
        // The drop overlay shows only while dragging over the panel with attachments accepted and
        // the composer enabled, so it never invites a drop that the composer would not take.
        if (_isDragHover && _acceptsAttachments && !_composerDisabled)
        {
            __builder.AddMarkupContent(1038, "<div class=\"b3chat-drop-overlay\" aria-hidden=\"true\"><span class=\"b3chat-drop-text\">Drop files to attach</span></div>");
        }
        __builder.CloseElement();
        // FullPage settings panel, emitted inside the root after the main column; _rightPanelOpen
        // only adds the "open" class. It holds the model select, the skills list and the activity
        // log.
        if (Mode == ChatPanelMode.FullPage)
        {
            __builder.OpenElement(1039, "div");
            __builder.AddAttribute(1040, "class", "b3chat-right-panel " + (_rightPanelOpen ? "open" : ""));
            __builder.AddAttribute(1041, "id", _rightPanelID);
            __builder.OpenElement(1042, "div");
            __builder.AddAttribute(1043, "class", "b3chat-panel-mobile-header");
            __builder.AddMarkupContent(1044, "<h2>Settings</h2>\n                ");
            __builder.OpenElement(1045, "button");
            __builder.AddAttribute(1046, "class", "b3chat-btn-close-panel");
            __builder.AddAttribute(1047, "aria-label", "Close settings");
            __builder.AddAttribute(1048, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseRightPanel));
            __builder.AddContent(1049, "×");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(1050, "\n\n            ");
            __builder.OpenElement(1051, "div");
            __builder.AddAttribute(1052, "class", "b3chat-panel-section");
            __builder.AddMarkupContent(1053, "<div class=\"b3chat-panel-label\">Model</div>\n                ");
            __builder.OpenElement(1054, "select");
            __builder.AddAttribute(1055, "class", "b3chat-model-select");
            // This select binds _selectedModel exactly as the inline picker does, so changing
            // either changes both.
            __builder.AddAttribute(1056, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_selectedModel, null));
            __builder.AddAttribute(1057, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _selectedModel = __value, _selectedModel, null));
            __builder.SetUpdatesAttributeName("value");
            foreach (var mdl in _models)
            {
                __builder.OpenElement(1058, "option");
                __builder.AddAttribute(1059, "value", mdl.ID);
                __builder.AddContent(1060, mdl.Name);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(1061, "\n\n            ");
            __builder.OpenElement(1062, "div");
            __builder.AddAttribute(1063, "class", "b3chat-panel-section");
            __builder.OpenElement(1064, "div");
            __builder.AddAttribute(1065, "class", "b3chat-panel-label");
            __builder.AddAttribute(1066, "style", "display:flex;align-items:center;justify-content:space-between;");
            __builder.AddMarkupContent(1067, "<span>Skills</span>\n                    ");
            __builder.OpenElement(1068, "label");
            __builder.AddAttribute(1069, "class", "b3chat-reset-label");
            __builder.AddAttribute(1070, "title", "When checked, skills reset after each message");
            __builder.OpenElement(1071, "input");
            __builder.AddAttribute(1072, "type", "checkbox");
            // The reset checkbox is two-way bound to _resetSkills, with SetUpdatesAttributeName
            // naming "checked" as the property the change event updates.
            __builder.AddAttribute(1073, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_resetSkills, null));
            __builder.AddAttribute(1074, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _resetSkills = __value, _resetSkills, null));
            __builder.SetUpdatesAttributeName("checked");
            __builder.CloseElement();
            __builder.AddMarkupContent(1075, "\n                        Reset Skills\n                    ");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(1076, "\n                ");
            __builder.OpenElement(1077, "div");
            __builder.AddAttribute(1078, "class", "b3chat-skills-list");
            foreach (var skill in _skills)
            {
                __builder.OpenElement(1079, "label");
                __builder.AddAttribute(1080, "class", "b3chat-skill-item");
                __builder.OpenElement(1081, "input");
                __builder.AddAttribute(1082, "type", "checkbox");
                // Each skill checkbox is one-way: checked reflects whether _selectedSkills
                // contains the skill ID, and the change handler reports the new state to
                // ToggleSkill.
                __builder.AddAttribute(1083, "checked", _selectedSkills.Contains(skill.ID));
                // For a checkbox, ChangeEventArgs.Value holds a bool; a null value is treated as
                // unchecked before the cast, so ToggleSkill always receives true or false.
                __builder.AddAttribute(1084, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (ChangeEventArgs e) => ToggleSkill(skill.ID, (bool)(e.Value ?? false))));
                __builder.CloseElement();
                __builder.AddMarkupContent(1085, "\n                            ");
                __builder.OpenElement(1086, "div");
                __builder.OpenElement(1087, "div");
                __builder.AddAttribute(1088, "class", "b3chat-skill-name");
                __builder.AddContent(1089, skill.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(1090, "\n                                ");
                __builder.OpenElement(1091, "div");
                __builder.AddAttribute(1092, "class", "b3chat-skill-desc");
                __builder.AddContent(1093, skill.Description);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(1094, "\n\n            ");
            __builder.OpenElement(1095, "div");
            __builder.AddAttribute(1096, "class", "b3chat-tool-log-wrap");
            __builder.AddMarkupContent(1097, "<div class=\"b3chat-panel-label\">Activity</div>");
            // The spinner line shows only while ActiveChat.CurrentStatus is non-empty; the log
            // below is rendered either way.
            if (!string.IsNullOrEmpty(ActiveChat.CurrentStatus))
            {
                __builder.OpenElement(1098, "div");
                __builder.AddAttribute(1099, "class", "b3chat-status-indicator active");
                __builder.AddMarkupContent(1100, "<div class=\"b3chat-spinner\"></div>\n                        ");
                __builder.OpenElement(1101, "span");
                __builder.AddContent(1102, ActiveChat.CurrentStatus);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(1103, "div");
            __builder.AddAttribute(1104, "class", "b3chat-tool-log");
            __builder.AddAttribute(1105, "id", _toolLogID);
            // A zero-length tool log shows "No activity yet"; otherwise each entry renders its
            // icon and text.
            if (_toolLog.Count == 0)
            {
                __builder.AddMarkupContent(1106, "<div class=\"b3chat-empty-log\">No activity yet</div>");
            }
            else
            {
                foreach (var log in _toolLog)
                {
                    __builder.OpenElement(1107, "div");
                    // Each entry's Type is appended to the class list, so the log type controls
                    // its styling; a null Type leaves only the base class and a trailing space.
                    __builder.AddAttribute(1108, "class", "b3chat-tool-entry " + log.Type);
                    __builder.OpenElement(1109, "span");
                    __builder.AddAttribute(1110, "class", "icon");
                    __builder.AddContent(1111, log.Icon);
                    __builder.CloseElement();
                    __builder.AddContent(1112, " ");
                    __builder.AddContent(1113, log.Text);
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // Closes the root. The restart modal and toasts that follow are top-level siblings of the
        // root, not inside it, so they are not affected by the root's theme and layout classes.
        __builder.CloseElement();
        // The restart modal is FullPage-only and shows title, status and a progress bar from
        // _restartTitle, _restartStatus and _restartProgress.
        if (Mode == ChatPanelMode.FullPage && _showRestartModal)
        {
            __builder.OpenElement(1114, "div");
            __builder.AddAttribute(1115, "class", "b3chat-restart-modal");
            __builder.OpenElement(1116, "div");
            __builder.AddAttribute(1117, "class", "b3chat-restart-content");
            __builder.AddMarkupContent(1118, "<div style=\"font-size:2rem;margin-bottom:1rem;\">🔄</div>\n            ");
            __builder.OpenElement(1119, "div");
            __builder.AddAttribute(1120, "class", "b3chat-restart-title");
            __builder.AddContent(1121, _restartTitle);
            __builder.CloseElement();
            __builder.AddMarkupContent(1122, "\n            ");
            __builder.OpenElement(1123, "div");
            __builder.AddAttribute(1124, "class", "b3chat-restart-status");
            __builder.AddContent(1125, _restartStatus);
            __builder.CloseElement();
            __builder.AddMarkupContent(1126, "\n            ");
            __builder.OpenElement(1127, "div");
            __builder.AddAttribute(1128, "class", "b3chat-restart-bar-wrap");
            __builder.OpenElement(1129, "div");
            __builder.AddAttribute(1130, "class", "b3chat-restart-bar");
            // The bar width is _restartProgress as a percentage; for example, 40 gives
            // "width:40%".
            __builder.AddAttribute(1131, "style", "width:" + _restartProgress + "%");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // The toast container is emitted only with at least one toast, in list order.
        if (_toasts.Count > 0)
        {
            __builder.OpenElement(1132, "div");
            __builder.AddAttribute(1133, "class", "b3chat-toast-container");
            foreach (var toast in _toasts)
            {
                __builder.OpenElement(1134, "div");
                __builder.AddAttribute(1135, "class", "b3chat-toast");
                // Each toast's Color becomes its left border colour through an inline style, so it
                // must be a valid CSS colour value to take effect.
                __builder.AddAttribute(1136, "style", "border-left-color:" + (toast.Color));
                __builder.OpenElement(1137, "span");
                __builder.AddContent(1138, toast.Icon);
                __builder.CloseElement();
                __builder.AddContent(1139, " ");
                __builder.OpenElement(1140, "span");
                __builder.AddContent(1141, toast.Text);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
