/*
 * Draws one attachment chip: a thumbnail image when the kind is "image" and a preview URL is
 * present, otherwise a span holding a ChatIcon and the file's upper-cased extension.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TELTATRO.Agents.Client.Widget.Attachments;

public class AttachmentChipPreview : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public string FileName { get; set; } = "";

    [Parameter]
    [EditorRequired]
    public string Kind { get; set; } = "";

    [Parameter]
    public string? PreviewUrl { get; set; }

    /// <summary>
    /// For "notes.tar.gz" this gives "GZ"; a name without a dot gives an empty string, which hides
    /// the extension label.
    /// </summary>
    private string Extension => Path.GetExtension(FileName).TrimStart('.').ToUpperInvariant();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An image with a preview shows as a thumbnail; anything else as an icon and its extension.
        if (Kind == "image" && !string.IsNullOrEmpty(PreviewUrl))
        {
            // The two branches use separate fixed sequence numbers (0–3 and 4–11), which Blazor's
            // diffing relies on staying stable between renders.
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "class", "b3chat-attachment-thumb");
            builder.AddAttribute(2, "src", PreviewUrl);
            builder.AddAttribute(3, "alt", FileName);
            builder.CloseElement();
            return;
        }

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "b3chat-attachment-icon");

        builder.OpenComponent<ChatIcon>(6);
        // An image with no preview still gets the Image icon; every other kind falls back to
        // Document.
        builder.AddComponentParameter(7, "Name", Kind == "image" ? "Image" : "Document");
        builder.AddComponentParameter(8, "Set", ChatIconSet.Inline);
        builder.CloseComponent();

        if (Extension.Length > 0)
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "b3chat-attachment-ext");
            builder.AddContent(11, Extension);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
