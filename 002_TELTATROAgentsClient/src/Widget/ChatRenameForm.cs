namespace TELTATRO.Agents.Client.Widget;

using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

/// <summary>
/// The inline rename for one chat: a single-line name input with Save/Cancel,
/// and on the manual-named chat a third action to put the automatic title back.
///
/// The name is a PLAIN input, never a render bound to an output: a name is
/// text the USER typed, and it goes back exactly as typed (trimmed).
/// </summary>
public class ChatRenameForm : ComponentBase
{
    /// <summary>
    /// The longest name the input accepts.
    /// </summary>
    public const int NameMaxLength = 80;

    [Parameter] public string ChosenName { get; set; }
    [Parameter] public string Problem { get; set; }
    [Parameter] public EventCallback<string> OnSave { get; set; }
    /// <summary>Put the automatic title back.</summary>
    [Parameter] public EventCallback OnRestore { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Restore only makes sense on a chat with a NAME — on an automatic-titled
    /// chat there is nothing to take back.
    /// </summary>
    private bool CanRestore => ChosenName != null;

    private string _name = "";
    private ElementReference _input;
    private bool _isBlank;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "b3chat-rename");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", "Rename chat");
        // Escape is handled on the group so it cancels from the input or any button. Keydown from
        // the input bubbles up to here as well.
        builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, CancelOnEscape));
        // Stopping propagation keeps Enter and Escape inside the form, so handlers further up the
        // page never see keys meant for the rename.
        builder.AddEventStopPropagationAttribute(5, "onkeydown", true);

        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "class", "b3chat-rename-input");
        builder.AddAttribute(8, "aria-label", "Chat name");
        // A null value leaves aria-invalid off the element entirely.
        builder.AddAttribute(9, "aria-invalid", _isBlank ? "true" : null);
        builder.AddAttribute(10, "maxlength", NameMaxLength);
        builder.AddAttribute(11, "value", _name);
        // This keeps _name in step with every keystroke, so a re-render writes back the current
        // text instead of an older value.
        builder.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Typed));
        builder.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, SaveOnEnter));
        builder.AddElementReferenceCapture(14, reference => _input = reference);
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n    ");

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "b3chat-rename-btn b3chat-rename-save");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddContent(20, "Save");
        builder.CloseElement();

        if (CanRestore)
        {
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "b3chat-rename-btn b3chat-rename-restore");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRestore));
            builder.AddContent(25, "Use automatic title");
            builder.CloseElement();
        }

        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "type", "button");
        builder.AddAttribute(28, "class", "b3chat-rename-btn b3chat-rename-cancel");
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddContent(30, "Cancel");
        builder.CloseElement();

        // The blank error takes the place of Problem while both apply.
        if (_isBlank || !string.IsNullOrEmpty(Problem))
        {
            builder.OpenElement(31, "p");
            builder.AddAttribute(32, "class", "b3chat-rename-problem");
            builder.AddAttribute(33, "role", "alert");
            builder.AddContent(34, _isBlank ? "Type a name first." : Problem);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// This runs once, so a later change to ChosenName never overwrites what the user has typed. A
    /// null name starts the input empty.
    /// </summary>
    protected override void OnInitialized() => _name = ChosenName ?? "";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The input is focused only on the first render, so later re-renders never take focus
        // back.
        if (!firstRender)
            return;

        // Focus lands in the NAME, not the Rename button — the text is the
        // thing being chosen, and a keyboard user can Enter it straight away.
        try { await _input.FocusAsync(); }
        catch (Exception ex) when (ex is JSException or JSDisconnectedException or InvalidOperationException)
        { }
    }

    private void Typed(ChangeEventArgs args)
    {
        _name = args.Value?.ToString() ?? "";
        // Typing clears the blank error, so the alert goes away as soon as the user edits.
        _isBlank = false;
    }

    private Task SaveOnEnter(KeyboardEventArgs args) => args.Key == "Enter" ? Save() : Task.CompletedTask;

    private Task CancelOnEscape(KeyboardEventArgs args) => args.Key == "Escape" ? OnCancel.InvokeAsync() : Task.CompletedTask;

    private Task Save()
    {
        // A name of only spaces counts as blank. A valid name is trimmed before it is sent: "
        // Plans " goes out as "Plans".
        _isBlank = string.IsNullOrWhiteSpace(_name);
        return _isBlank ? Task.CompletedTask : OnSave.InvokeAsync(_name.Trim());
    }
}
