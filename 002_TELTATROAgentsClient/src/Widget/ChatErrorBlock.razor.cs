using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TELTATRO.Agents.Client.Widget;

/// <summary>
/// A toned, icon-led error block for the chat panel: a title, optional detail,
/// and a Retry button when a retry callback is wired. Connection failures pass
/// <see cref="IsAlert"/> so the block announces itself as an alert; model and
/// server errors stay in-place inline messages without the alert role.
/// </summary>
public class ChatErrorBlock : ComponentBase
{
    /// <summary>
    /// Name of the cascading bool parameter that disables Retry buttons while a
    /// resend is pending. Supplied by the chat panel.
    /// </summary>
    public const string RetryDisabledName = "B3ChatRetryDisabled";

    /// <summary>Error headline; pre-compiled UI text, safe to render as text.</summary>
    [Parameter, EditorRequired] public string Title { get; set; } = "";

    /// <summary>Optional detail line, safe to render as text.</summary>
    [Parameter] public string? Text { get; set; }

    /// <summary>When a delegate is wired, a Retry button is rendered.</summary>
    [Parameter] public EventCallback OnRetry { get; set; }

    /// <summary>Announce the error with role="alert" (connection problems).</summary>
    [Parameter] public bool IsAlert { get; set; }

    /// <summary>True while a resend is pending; disables the Retry button so only one resend is in flight.</summary>
    [CascadingParameter(Name = RetryDisabledName)] public bool IsRetryDisabled { get; set; }

    private bool CanRetry => OnRetry.HasDelegate;

    /// <summary>Renders the block: title with a marker, optional detail, optional Retry button.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals, unique across both optional branches, so the diff
        // can match elements when Text or Retry appears or disappears. Don't compute them.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "b3chat-error-block");
        // Blazor omits an attribute whose value is null, so a non-alert block renders no role at
        // all.
        builder.AddAttribute(2, "role", IsAlert ? "alert" : null);
        // Mirrors whether a Retry button is rendered.
        builder.AddAttribute(3, "data-chat-error", CanRetry ? "retryable" : "final");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "b3chat-error-title");
        // Only this fixed literal is added as markup, while Title and Text go through AddContent
        // and are HTML-encoded. The marker is hidden from screen readers so only the title is
        // announced.
        builder.AddMarkupContent(6, "<span aria-hidden=\"true\">!</span> ");
        builder.AddContent(7, Title);
        builder.CloseElement();

        // Null and empty Text both skip the paragraph.
        if (!string.IsNullOrEmpty(Text))
        {
            builder.OpenElement(8, "p");
            builder.AddAttribute(9, "class", "b3chat-error-text");
            builder.AddContent(10, Text);
            builder.CloseElement();
        }

        if (CanRetry)
        {
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "b3chat-error-retry");
            // With no value given, this renders as a bare attribute.
            builder.AddAttribute(14, "data-chat-retry");
            // A false bool omits disabled entirely; true renders it.
            builder.AddAttribute(15, "disabled", IsRetryDisabled);
            // Wraps the parent's callback with this component as receiver; the mouse event
            // arguments are not passed on.
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetry));
            builder.AddContent(17, "Retry");
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
