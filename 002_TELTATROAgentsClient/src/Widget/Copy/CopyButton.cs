/*
 * Renders a button that copies a string to the clipboard through the B3Chat.copyToClipboard script
 * call. The label is swapped for "Copied" or "Copy failed", and the outcome is announced in a
 * polite live region. After each attempt a timer restores the label, and the _revert field holds
 * that pending timer so a later click or Dispose can cancel it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace TELTATRO.Agents.Client.Widget.Copy;

public class CopyButton : ComponentBase, IDisposable
{
/// <summary>
/// This is a delegate, so the copied string is read at the moment of the click.
/// </summary>
[Parameter, EditorRequired] public Func<string> Text { get; set; } = () => "";
[Parameter] public string Label { get; set; } = "Copy";
[Parameter, EditorRequired] public string AccessibleName { get; set; } = "";

/// <summary>
/// Used only to look up an optional TimeProvider; without one the system clock drives the timer.
/// </summary>
[Inject] IServiceProvider Provider { get; set; } = null!;
[Inject] IJSRuntime JS { get; set; } = null!;

static readonly TimeSpan CopiedDuration = TimeSpan.FromSeconds(2);
static readonly TimeSpan FailedDuration = TimeSpan.FromSeconds(4);

enum CopyState { Ready = 0, Copied = 1, Failed = 2 }

CopyState _state = CopyState.Ready;
string _announcement = "";
/// <summary>
/// Null when no revert is pending. It is cancelled and replaced on every click and cancelled on
/// Dispose.
/// </summary>
CancellationTokenSource? _revert;
/// <summary>
/// Stops a click whose clipboard await finishes after disposal from starting a new timer.
/// </summary>
bool _disposed;

protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
{
__builder.OpenElement(0, "button");
__builder.AddAttribute(1, "type", "button");
__builder.AddAttribute(2, "class", "b3chat-copy-action");
__builder.AddAttribute(3, "aria-label", AccessibleName);
__builder.AddAttribute(4, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, Click));
__builder.OpenComponent<ChatIcon>(5);
__builder.AddComponentParameter(6, "Name", "Copy");
__builder.AddComponentParameter(7, "Set", ChatIconSet.Inline);
__builder.AddComponentParameter(8, "CssClass", "b3chat-copy-icon");
__builder.CloseComponent();
if (_state == CopyState.Copied)
{
__builder.AddMarkupContent(9, "<span class=\"b3chat-copy-ok\">Copied</span>");
}
else if (_state == CopyState.Failed)
{
__builder.AddMarkupContent(10, "<span class=\"b3chat-copy-failed\">Copy failed</span>");
}
else
{
__builder.AddContent(11, Label);
}
__builder.CloseElement();
__builder.AddMarkupContent(12, "\n");
__builder.OpenElement(13, "span");
__builder.AddAttribute(14, "class", "b3chat-visually-hidden");
__builder.AddAttribute(15, "role", "status");
__builder.AddAttribute(16, "aria-live", "polite");
__builder.AddContent(17, _announcement);
__builder.CloseElement();
}

async Task Click()
{
// Clicking again while the confirmation shows restarts it rather than reverting early.
CancelRevert();
try
{
var ok = await JS.InvokeAsync<bool>("B3Chat.copyToClipboard", Text());
// No StateHasChanged call is needed here, because the event callback re-renders once Click
// completes. A false result and a thrown exception both show "Copy failed" for four seconds,
// against two for success.
_state = ok ? CopyState.Copied : CopyState.Failed;
_announcement = ok ? "Copied" : "Copy failed";
}
catch (Exception)
{
_state = CopyState.Failed;
_announcement = "Copy failed";
}
// A click made while this one awaited the clipboard may have started its revert already.
CancelRevert();
if (_disposed) return;
// A failed attempt needs longer: the person has just learned the copy did not work.
_ = RevertAfter(_state == CopyState.Copied ? CopiedDuration : FailedDuration, (_revert = new()).Token);
}

async Task RevertAfter(TimeSpan duration, CancellationToken token)
{
// Time through the injected provider rather than the static TimeProvider.System,
// so tests can drive the timeout deterministically.
var time = Provider.GetService(typeof(TimeProvider)) as TimeProvider ?? TimeProvider.System;
// Cancellation from a click or Dispose returns without resetting state. ObjectDisposedException is
// caught because CancelRevert disposes the source right after cancelling it.
try { await Task.Delay(duration, time, token); }
catch (OperationCanceledException) { return; }
catch (ObjectDisposedException) { return; }

_state = CopyState.Ready;
_announcement = "";
// The delay may resume off the renderer's context, so the re-render is marshalled through
// InvokeAsync.
await InvokeAsync(StateHasChanged);
}

void CancelRevert() { _revert?.Cancel(); _revert?.Dispose(); _revert = null; }
public void Dispose() { _disposed = true; CancelRevert(); }
}
