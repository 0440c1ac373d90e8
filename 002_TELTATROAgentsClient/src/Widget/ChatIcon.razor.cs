using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TELTATRO.Agents.Client.Widget;

/// <summary>
/// Renders a semantic chat icon from one internal catalog, as inline SVG, a
/// Bootstrap Icons glyph, or a Material Symbols ligature. The icon library is
/// encapsulated here rather than scattered as literal class/ligature names
/// through the widget markup: callers use a PascalCase <see cref="Name"/>
/// (preferred) or a <see cref="Material"/> ligature and let this component
/// pick the right class. Outside inline SVG, callers can choose Material
/// Symbols per icon with <see cref="UseMaterial"/>.
/// </summary>
/// <remarks>
/// Material class contract: this component emits only
/// <c>material-symbols-rounded</c>; the host page must load the matching
/// Material Symbols Rounded font and stylesheet.
/// </remarks>
public class ChatIcon : ComponentBase
{
    /// <summary>
    /// Semantic PascalCase icon name, e.g. <c>Send</c>, <c>History</c>, <c>Plus</c>,
    /// <c>Lock</c>, <c>Chat</c>, <c>Box</c>, <c>ArrowUpCircle</c>, <c>Image</c>,
    /// <c>Calendar</c>, <c>Mic</c>, <c>Palette</c>, <c>Wallpaper</c>, <c>Database</c>,
    /// <c>Trending</c>, <c>Mail</c>, <c>Call</c>, <c>ChevronDown</c>, <c>Home</c>.
    /// Takes precedence over <see cref="Material"/>.
    /// </summary>
    [Parameter] public string? Name { get; set; }

    /// <summary>Material Symbols ligature fallback, resolved through the same catalog when <see cref="Name"/> is absent, else emitted directly.</summary>
    [Parameter] public string? Material { get; set; }

    /// <summary>
    /// Icon drawing approach; inline SVG needs no icon font in the host.
    /// </summary>
    [Parameter] public ChatIconSet Set { get; set; }

    /// <summary>
    /// Use the catalog's Material Symbols ligature for this icon instead of the
    /// Bootstrap Icons class when <see cref="Set"/> is not inline SVG.
    /// </summary>
    [Parameter] public bool UseMaterial { get; set; }

    /// <summary>Extra classes added to the emitted class list.</summary>
    [Parameter] public string? CssClass { get; set; }

    // Drawn for inline SVG when the catalog has no matching icon.
    private const string FallbackSvg = "<circle cx=\"12\" cy=\"12\" r=\"3\"/>";

    private ChatIconDefinition? _definition;

    /// <summary>
    /// Leading space so extra classes join the base class. An empty or null CssClass adds nothing.
    /// </summary>
    private string Css => string.IsNullOrEmpty(CssClass) ? "" : " " + CssClass;
    private string SvgClass => "b3chat-icon" + Css;
    private string MaterialClass => "material-symbols-rounded" + Css;
    /// <summary>
    /// With no catalog match, only "bi" plus any extra classes is emitted.
    /// </summary>
    private string BootstrapClass => "bi " + _definition?.BootstrapClass + Css;
    /// <summary>
    /// The catalog ligature wins over the Material parameter. An unmatched Material string is
    /// emitted verbatim, and the text is empty when both are absent.
    /// </summary>
    private string MaterialText => _definition?.MaterialName ?? Material ?? "";

    /// <summary>Looks up the catalog definition for <see cref="Name"/>, falling back to <see cref="Material"/>, whenever parameters change.</summary>
    protected override void OnParametersSet()
    {
        // Resolved once per parameter change rather than on every render. Name takes precedence,
        // and Material is consulted only when Name is null or unknown.
        _definition = ChatIcons.ByName(Name) ?? ChatIcons.ByMaterialName(Material);
    }

    /// <summary>Emits an inline SVG, a Material Symbols span, or a Bootstrap Icons element.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Inline mode ignores UseMaterial.
        if (Set == ChatIconSet.Inline)
        {
            // An unknown icon draws a small circle instead of an empty svg.
            var svg = _definition?.SvgContent ?? FallbackSvg;
            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "class", SvgClass);
            builder.AddAttribute(2, "aria-hidden", "true");
            builder.AddAttribute(3, "focusable", "false");
            // Draws the 24-unit viewBox at 16×16 pixels. The stroke follows the surrounding text
            // color.
            builder.AddAttribute(4, "width", "16");
            builder.AddAttribute(5, "height", "16");
            builder.AddAttribute(6, "viewBox", "0 0 24 24");
            builder.AddAttribute(7, "fill", "none");
            builder.AddAttribute(8, "stroke", "currentColor");
            builder.AddAttribute(9, "stroke-width", "2");
            builder.AddAttribute(10, "stroke-linecap", "round");
            builder.AddAttribute(11, "stroke-linejoin", "round");
            // MarkupString inserts content unencoded. Here it only ever comes from the catalog or
            // FallbackSvg, never from a parameter.
            builder.AddContent(12, new MarkupString(svg));
            builder.CloseElement();
            return;
        }

        if (UseMaterial)
        {
            // Sequence numbers continue from the svg branch so each branch keeps its own numbers.
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", MaterialClass);
            builder.AddAttribute(15, "aria-hidden", "true");
            builder.AddContent(16, MaterialText);
            builder.CloseElement();
            return;
        }

        // All three forms are aria-hidden, so any accessible label must come from the enclosing
        // element.
        builder.OpenElement(17, "i");
        builder.AddAttribute(18, "class", BootstrapClass);
        builder.AddAttribute(19, "aria-hidden", "true");
        builder.CloseElement();
    }
}
