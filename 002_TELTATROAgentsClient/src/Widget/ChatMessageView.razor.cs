/*
 * Renders one chat message as a Blazor component by building its render tree by hand.
 * BuildRenderTree picks the layout from Role, From and IsTranscript. Stored error roles become a
 * single error block. User rows show raw text with an optional byline and a list of attachments.
 * Every other role is drawn as assistant output through Body, which walks EffectiveParts: text
 * parts go to Prose for Markdown rendering, split around ::: copy fences, and other parts become
 * error blocks, followed by TrailingBlocks and a streaming caret.
 */
using TELTATRO.Agents.Client.Widget.Copy;
using TELTATRO.Agents.Client.Widget.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TELTATRO.Agents.Client.Widget;

public class ChatMessageView : ComponentBase
{
    /// <summary>
    /// IsStoredError treats this role and "error" alike, and both skip every user and assistant
    /// layout.
    /// </summary>
    private const string StoredErrorRole = "system";

    /// <summary>
    /// Any role other than "user", "system" or "error" falls through to the assistant layout,
    /// including this default.
    /// </summary>
    [Parameter]
    public string Role { get; set; } = "assistant";

    [Parameter]
    public string Content { get; set; } = "";

    /// <summary>Files the user attached with this message. Rendered under the text by their bare names.</summary>
    [Parameter]
    public IReadOnlyList<string>? AttachedFiles { get; set; }

    /// <summary>The user row's sender, shown as a byline above the text.</summary>
    [Parameter]
    public ChatMessageFrom? From { get; set; }

    /// <summary>The sender markup: a link when the sender has one, plain text otherwise.</summary>
    private RenderFragment SenderLabel => builder =>
    {
        // With no sender, the fragment emits nothing.
        if (From is null)
        {
            return;
        }

        // A blank link gives plain speaker text. Otherwise the speaker is wrapped in an anchor,
        // and each branch uses its own sequence numbers.
        if (string.IsNullOrWhiteSpace(From.Link))
        {
            builder.AddContent(0, From.Speaker);
            return;
        }

        builder.OpenElement(1, "a");
        builder.AddAttribute(2, "class", "b3chat-from-link");
        builder.AddAttribute(3, "href", From.Link);
        builder.AddContent(4, From.Speaker);
        builder.CloseElement();
    };

    /// <summary>Output already split upstream into text and error parts. When present, it drives the
    /// body instead of Content.</summary>
    [Parameter]
    public IReadOnlyList<ChatMessagePart>? Parts { get; set; }

    /// <summary>Error blocks rendered after the body.</summary>
    [Parameter]
    public IReadOnlyList<ChatMessagePart>? TrailingBlocks { get; set; }

    /// <summary>Shows a typing caret at the end of the body while the reply is still arriving.</summary>
    [Parameter]
    public bool IsStreaming { get; set; }

    /// <summary>Invoked when the user retries a retryable error block.</summary>
    [Parameter]
    public EventCallback<ChatMessagePart> OnRetry { get; set; }

    /// <summary>
    /// The callback is real only for a part of kind Error that is retryable, and only when the
    /// parent bound OnRetry. Every other part, ToolFailure included, gets the default empty
    /// callback.
    /// </summary>
    private EventCallback RetryFor(ChatMessagePart part) =>
        part is { Kind: ChatMessagePartKind.Error, IsRetryable: true } && OnRetry.HasDelegate
            ? EventCallback.Factory.Create(this, () => OnRetry.InvokeAsync(part))
            : default;

    /// <summary>Transcript layout: the speaker above the text. When false, the message renders as a bubble.</summary>
    [Parameter]
    public bool IsTranscript { get; set; }

    /// <summary>Whose voice the assistant block is drawn in. Null or blank renders as "Assistant".</summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>Whether the role marks a stored error message.</summary>
    private bool IsStoredError => Role is StoredErrorRole or "error";

    /// <summary>Speaker label above the message.</summary>
    private string Speaker => string.IsNullOrWhiteSpace(Title) ? "Assistant" : Title.Trim();

    /// <summary>
    /// A Title of " Helper " yields "Helper stopped with an error". A blank Title yields "The
    /// assistant stopped with an error".
    /// </summary>
    private string ErrorTitle =>
        (string.IsNullOrWhiteSpace(Title) ? "The assistant" : Title.Trim()) + " stopped with an error";

    /// <summary>
    /// ToolFailure gets a fixed heading, and every other non-text kind gets ErrorTitle.
    /// </summary>
    private string BlockTitle(ChatMessagePart part) =>
        part.Kind == ChatMessagePartKind.ToolFailure ? "A tool call failed" : ErrorTitle;

    /// <summary>
    /// A supplied Parts list wins even when it is empty, which leaves the body blank and ignores
    /// Content. With no list, Content is wrapped as one text part.
    /// </summary>
    private IReadOnlyList<ChatMessagePart> EffectiveParts =>
        Parts ?? [new ChatMessagePart(ChatMessagePartKind.Text, Content)];

    /// <summary>Renders Markdown to HTML.</summary>
    [Inject]
    private IChatMarkdownRenderer Renderer { get; set; } = null!;

    /// <summary>Rendered beneath the text, listing the attached file names.</summary>
    private RenderFragment Attached => builder =>
    {
        // A null or empty list renders nothing.
        if (AttachedFiles is not { Count: > 0 })
        {
            return;
        }

        // The visible line shows bare names, while the title attribute keeps the paths as given.
        // For example, "docs/a.txt" and "b.pdf" give "Attached: a.txt, b.pdf".
        var names = string.Join(", ", AttachedFiles.Select(file => Path.GetFileName(file)));
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "b3chat-attached");
        builder.AddAttribute(2, "title", string.Join(", ", AttachedFiles));
        builder.AddContent(3, $"Attached: {names}");
        builder.CloseElement();
    };

    private RenderFragment Body => builder =>
    {
        // Parts render in list order, so text and error blocks can interleave.
        foreach (var part in EffectiveParts)
        {
            if (part.Kind == ChatMessagePartKind.Text)
            {
                builder.AddContent(0, Prose(part.Text));
                continue;
            }

            // Only live failures are shown as alerts.
            builder.OpenComponent<ChatErrorBlock>(1);
            builder.AddComponentParameter(2, "Title", BlockTitle(part));
            builder.AddComponentParameter(3, "Text", part.Text);
            builder.AddComponentParameter(4, "IsAlert", part.IsLive);
            builder.AddComponentParameter(5, "OnRetry", RetryFor(part));
            builder.CloseComponent();
        }

        // Trailing blocks always follow every part, and a null list counts as empty.
        foreach (var part in TrailingBlocks ?? [])
        {
            builder.OpenComponent<ChatErrorBlock>(1);
            builder.AddComponentParameter(2, "Title", BlockTitle(part));
            builder.AddComponentParameter(3, "Text", part.Text);
            builder.AddComponentParameter(4, "IsAlert", part.IsLive);
            builder.AddComponentParameter(5, "OnRetry", RetryFor(part));
            builder.CloseComponent();
        }

        // The caret comes last, after the trailing blocks, and aria-hidden keeps it out of
        // assistive reading.
        if (IsStreaming)
        {
            builder.AddMarkupContent(6, "<span class=\"b3chat-cursor\" aria-hidden=\"true\">|</span>");
        }
    };

    private RenderFragment Prose(string text) => builder =>
    {
        // Text without a copy fence skips the splitter and renders as plain Markdown.
        if (!text.Contains(":::", StringComparison.Ordinal))
        {
            // The renderer's HTML is inserted as raw markup, not encoded text.
            builder.AddContent(0, new MarkupString(Renderer.ToHtml(text)));
            return;
        }

        // Segments render in order. Copy segments pass their raw Markdown and title to
        // CopyableBlock, and the rest go through the same Markdown renderer.
        foreach (var segment in CopyFenceParser.Parse(text))
        {
            if (segment.IsCopy)
            {
                builder.OpenComponent<CopyableBlock>(1);
                builder.AddComponentParameter(2, "Title", segment.Title);
                builder.AddComponentParameter(3, "Markdown", segment.Text);
                builder.CloseComponent();
            }
            else
            {
                builder.AddContent(4, new MarkupString(Renderer.ToHtml(segment.Text)));
            }
        }
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // This check runs first, so a stored error never reaches the other layouts. Its block gets
        // no retry callback and no IsAlert value, and Content serves as the error text.
        if (IsStoredError)
        {
            builder.OpenComponent<ChatErrorBlock>(0);
            builder.AddComponentParameter(1, "Title", ErrorTitle);
            builder.AddComponentParameter(2, "Text", Content);
            builder.CloseComponent();
            return;
        }

        // User text goes through AddContent, so it is HTML-encoded and shown literally rather than
        // rendered as Markdown as assistant text is.
        if (Role == "user")
        {
            // A sender marks the row as coming from an agent, adds the b3chat-from-agent class and
            // replaces the fixed "You" label with SenderLabel.
            if (From is not null)
            {
                if (IsTranscript)
                {
                    builder.OpenElement(3, "article");
                    builder.AddAttribute(4, "class", "b3chat-message b3chat-from-agent");
                    builder.OpenElement(5, "div");
                    builder.AddAttribute(6, "class", "b3chat-speaker");
                    builder.AddContent(7, SenderLabel);
                    builder.CloseElement();
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "b3chat-user-text");
                    builder.AddContent(10, Content);
                    builder.CloseElement();
                    builder.AddContent(11, Attached);
                    builder.CloseElement();
                    return;
                }

                // The bubble form keeps the byline but places Content directly in the bubble,
                // without the user-text wrapper.
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "b3chat-msg user b3chat-from-agent");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "b3chat-speaker");
                builder.AddContent(16, SenderLabel);
                builder.CloseElement();
                builder.AddContent(17, Content);
                builder.AddContent(18, Attached);
                builder.CloseElement();
                return;
            }

            // Without a sender, the speaker is always the literal "You".
            if (IsTranscript)
            {
                builder.OpenElement(19, "article");
                builder.AddAttribute(20, "class", "b3chat-message b3chat-from-user");
                builder.AddMarkupContent(21, "<div class=\"b3chat-speaker\">You</div>");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "b3chat-user-text");
                builder.AddContent(24, Content);
                builder.CloseElement();
                builder.AddContent(25, Attached);
                builder.CloseElement();
                return;
            }

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "b3chat-msg user");
            builder.AddContent(28, Content);
            builder.AddContent(29, Attached);
            builder.CloseElement();
            return;
        }

        // Only the assistant article carries aria-busy, which mirrors IsStreaming so the region
        // reads as busy while the reply arrives.
        if (IsTranscript)
        {
            builder.OpenElement(30, "article");
            builder.AddAttribute(31, "class", "b3chat-message b3chat-from-assistant");
            builder.AddAttribute(32, "aria-busy", IsStreaming ? "true" : "false");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "b3chat-speaker");
            builder.AddContent(35, Speaker);
            builder.CloseElement();
            builder.AddContent(36, Body);
            builder.CloseElement();
            return;
        }

        // The assistant bubble has no speaker label and contains only the body.
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "b3chat-msg assistant");
        builder.AddContent(39, Body);
        builder.CloseElement();
    }
}
