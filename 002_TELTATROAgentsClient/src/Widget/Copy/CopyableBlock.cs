/*
 * Shows one copy block as a panel with a head holding the title and a CopyButton, and a body
 * holding the Markdown rendered to HTML by the injected renderer. The button copies the raw
 * Markdown, not the rendered HTML.
 */
using System;
using Markdig;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace TELTATRO.Agents.Client.Widget.Copy;

public class CopyableBlock : ComponentBase
{
[Parameter, EditorRequired] public string Markdown { get; set; } = "";
[Parameter] public string? Title { get; set; }
[Inject] IChatMarkdownRenderer Renderer { get; set; } = default!;

/// <summary>
/// A null or blank title falls back to "Ready to paste". Otherwise the title is trimmed, so "  SQL
/// " gives the accessible name "Copy SQL".
/// </summary>
string DisplayTitle => string.IsNullOrWhiteSpace(Title) ? "Ready to paste" : Title.Trim();

protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
{
__builder.OpenElement(0, "div");
__builder.AddAttribute(1, "class", "b3chat-copyable");
__builder.OpenElement(2, "div");
__builder.AddAttribute(3, "class", "b3chat-copyable-head");
__builder.OpenElement(4, "span");
__builder.AddAttribute(5, "class", "b3chat-copyable-title");
__builder.AddContent(6, DisplayTitle);
__builder.CloseElement();
__builder.AddMarkupContent(7, "\n        ");
__builder.OpenComponent<CopyButton>(8);
__builder.AddComponentParameter(9, "Text", (Func<string>)(() => Markdown));
__builder.AddComponentParameter(10, "AccessibleName", "Copy " + DisplayTitle);
__builder.CloseComponent();
__builder.CloseElement();
__builder.AddMarkupContent(11, "\n    ");
__builder.OpenElement(12, "div");
__builder.AddAttribute(13, "class", "b3chat-copyable-body");
// The HTML is inserted as a MarkupString, so Blazor adds it as markup without escaping.
__builder.AddContent(14, (Microsoft.AspNetCore.Components.MarkupString)(Renderer.ToHtml(Markdown)));
__builder.CloseElement();
__builder.CloseElement();
}
}
