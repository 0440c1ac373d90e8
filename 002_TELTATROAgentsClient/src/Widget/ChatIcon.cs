/*
 * Holds a fixed catalog of chat icons, each pairing a stable PascalCase name with a Bootstrap
 * Icons class, a Material Symbols ligature and inline SVG child markup. Two case-insensitive
 * lookup dictionaries are built from the catalog array once, when the static class is first used.
 * After that, lookups are single dictionary hits that return null for a null or unknown key
 * instead of throwing. The ChatIcon component tries ByName first and ByMaterialName second to pick
 * a definition, then draws its SVG, Bootstrap class or ligature. All hands out the catalog array
 * itself, in declaration order.
 */
using Microsoft.AspNetCore.Components;

namespace TELTATRO.Agents.Client.Widget;

/// <summary>
/// A semantic icon name with its Bootstrap Icons and Material Symbols rendering
/// metadata. Icon renderers look up this table by PascalCase name first.
/// </summary>
/// <param name="Name">Stable PascalCase icon name.</param>
/// <param name="BootstrapClass">Bootstrap Icons class (without the <c>bi</c> base class).</param>
/// <param name="MaterialName">Material Symbols (Rounded) ligature name.</param>
/// <param name="SvgContent">Inline SVG path content without the outer <c>&lt;svg&gt;</c> element.</param>
public sealed record ChatIconDefinition(
    string Name,
    string BootstrapClass,
    string MaterialName,
    string SvgContent);

/// <summary>
/// Single source of truth for chat icon metadata. Icon names are stable; the
/// rendering class names (bootstrap/material) stay encapsulated here and in
/// <see cref="ChatIcon"/> instead of being scattered through markup.
/// </summary>
public static class ChatIcons
{
    /// <summary>
    /// Declaration order matters for two reasons: it is the order All returns, and it decides which
    /// entry wins when two icons share a ligature. ChatIcon inserts each SvgContent string as raw
    /// markup inside an svg element that has a 0 0 24 24 viewBox, no fill and round currentColor
    /// strokes. So each entry holds only child shapes drawn for that 24-unit box. A new entry needs
    /// a Name that no other entry uses, even ignoring case.
    /// </summary>
    private static readonly ChatIconDefinition[] _all =
    [
        new("Send", "bi-send-fill", "send", "<path d=\"M22 2 11 13\"/><path d=\"M22 2 15 22l-4-9-9-4 20-7z\"/>"),
        new("History", "bi-clock-history", "history", "<path d=\"M3 12a9 9 0 1 0 3-6.7\"/><path d=\"M3 4v5h5\"/><path d=\"M12 7v5l3 2\"/>"),
        new("Plus", "bi-plus-lg", "add", "<path d=\"M12 5v14M5 12h14\"/>"),
        new("PlusSquare", "bi-plus-square", "add_box", "<rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\"/><path d=\"M12 8v8M8 12h8\"/>"),
        new("Stars", "bi-stars", "auto_awesome", "<path d=\"M12 3l1.9 5.1L19 10l-5.1 1.9L12 17l-1.9-5.1L5 10l5.1-1.9L12 3z\"/><path d=\"M19 15l.8 2.2L22 18l-2.2.8L19 21l-.8-2.2L16 18l2.2-.8L19 15z\"/>"),
        new("Lock", "bi-lock-fill", "lock", "<rect x=\"5\" y=\"11\" width=\"14\" height=\"10\" rx=\"2\"/><path d=\"M8 11V7a4 4 0 0 1 8 0v4\"/>"),
        new("Unlock", "bi-unlock", "lock_open", "<rect x=\"5\" y=\"11\" width=\"14\" height=\"10\" rx=\"2\"/><path d=\"M8 11V7a4 4 0 0 1 7.5-2\"/>"),
        new("Chat", "bi-chat-dots", "chat_bubble", "<path d=\"M21 12a8 8 0 0 1-11.6 7.1L4 20l1-4.6A8 8 0 1 1 21 12z\"/><path d=\"M8.5 12h.01M12 12h.01M15.5 12h.01\"/>"),
        new("Box", "bi-box-seam", "deployed_code", "<path d=\"M21 8l-9-5-9 5 9 5 9-5z\"/><path d=\"M3 8v8l9 5 9-5V8\"/><path d=\"M12 13v8\"/>"),
        new("ArrowUpCircle", "bi-arrow-up-circle", "arrow_circle_up", "<circle cx=\"12\" cy=\"12\" r=\"9\"/><path d=\"M12 16V8M8.5 11.5 12 8l3.5 3.5\"/>"),
        new("CheckCircle", "bi-check-circle-fill", "check_circle", "<circle cx=\"12\" cy=\"12\" r=\"9\"/><path d=\"M8 12.5l2.5 2.5L16 9.5\"/>"),
        new("Pencil", "bi-pencil", "edit", "<path d=\"M4 20l1-4L16.5 4.5a2.1 2.1 0 0 1 3 3L8 19l-4 1z\"/>"),
        new("Undo", "bi-arrow-counterclockwise", "undo", "<path d=\"M3 12a9 9 0 1 0 3-6.7\"/><path d=\"M3 4v5h5\"/>"),
        new("Warning", "bi-exclamation-triangle-fill", "warning", "<path d=\"M12 3L2 20h20L12 3z\"/><path d=\"M12 10v4M12 17h.01\"/>"),
        new("Bolt", "bi-lightning-charge-fill", "bolt", "<path d=\"M13 2L4 14h7l-1 8 9-12h-7l1-8z\"/>"),
        new("Repeat", "bi-arrow-repeat", "autorenew", "<path d=\"M17 2l3 3-3 3\"/><path d=\"M4 11V9a4 4 0 0 1 4-4h12\"/><path d=\"M7 22l-3-3 3-3\"/><path d=\"M20 13v2a4 4 0 0 1-4 4H4\"/>"),
        new("Rocket", "bi-rocket-takeoff", "rocket_launch", "<path d=\"M5 15c-1.5 1.3-2 5-2 5s3.7-.5 5-2c.7-.8.7-2.1-.1-2.9-.8-.7-2.1-.8-2.9-.1z\"/><path d=\"M12 15l-3-3a22 22 0 0 1 2-4 12 12 0 0 1 11-6c0 3-1 8-6 11a22 22 0 0 1-4 2z\"/>"),
        new("Refresh", "bi-arrow-clockwise", "refresh", "<path d=\"M21 12a9 9 0 1 1-3-6.7\"/><path d=\"M21 4v5h-5\"/>"),
        new("Check", "bi-check2", "check", "<path d=\"M5 12.5l4.5 4.5L19 7\"/>"),
        new("Clipboard", "bi-clipboard", "content_copy", "<rect x=\"8\" y=\"2\" width=\"8\" height=\"4\" rx=\"1\"/><path d=\"M16 4h2a2 2 0 0 1 2 2v14a2 2 0 0 1-2 2H6a2 2 0 0 1-2-2V6a2 2 0 0 1 2-2h2\"/>"),
        new("Copy", "bi-copy", "content_copy", "<rect x=\"9\" y=\"9\" width=\"12\" height=\"12\" rx=\"2\"/><path d=\"M5 15H4a2 2 0 0 1-2-2V4a2 2 0 0 1 2-2h9a2 2 0 0 1 2 2v1\"/>"),
        new("ArrowBack", "bi-arrow-left", "arrow_back", "<path d=\"M19 12H5M11 6l-6 6 6 6\"/>"),
        new("ArrowForward", "bi-arrow-right", "arrow_forward", "<path d=\"M5 12h14M13 6l6 6-6 6\"/>"),
        new("Mic", "bi-mic-fill", "mic", "<rect x=\"9\" y=\"2\" width=\"6\" height=\"12\" rx=\"3\"/><path d=\"M5 11a7 7 0 0 0 14 0M12 18v4\"/>"),
        new("ChevronDown", "bi-chevron-down", "expand_more", "<path d=\"M6 9l6 6 6-6\"/>"),
        new("ChevronRight", "bi-chevron-right", "chevron_right", "<path d=\"M9 6l6 6-6 6\"/>"),
        new("Home", "bi-house", "home", "<path d=\"M3 11l9-8 9 8\"/><path d=\"M5 10v10h14V10\"/>"),
        new("Image", "bi-image", "image", "<rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\"/><circle cx=\"9\" cy=\"9\" r=\"1.5\"/><path d=\"M21 16l-5-5L5 21\"/>"),
        new("Call", "bi-telephone", "call", "<path d=\"M5 3h4l2 5-2.5 1.5a11 11 0 0 0 6 6L16 13l5 2v4a2 2 0 0 1-2 2A16 16 0 0 1 3 5a2 2 0 0 1 2-2z\"/>"),
        new("Palette", "bi-palette", "palette", "<circle cx=\"12\" cy=\"12\" r=\"9\"/><circle cx=\"8\" cy=\"10\" r=\"1\"/><circle cx=\"12\" cy=\"7.5\" r=\"1\"/><circle cx=\"16\" cy=\"10\" r=\"1\"/><path d=\"M12 21a2.5 2.5 0 0 1 0-5h1.5a2 2 0 0 0 0-4\"/>"),
        new("Wallpaper", "bi-card-image", "wallpaper", "<rect x=\"3\" y=\"5\" width=\"18\" height=\"14\" rx=\"2\"/><path d=\"M3 15l5-4 5 4 3-2 5 4\"/>"),
        new("Database", "bi-database", "database", "<ellipse cx=\"12\" cy=\"5\" rx=\"8\" ry=\"3\"/><path d=\"M4 5v14c0 1.7 3.6 3 8 3s8-1.3 8-3V5\"/><path d=\"M4 12c0 1.7 3.6 3 8 3s8-1.3 8-3\"/>"),
        new("Trending", "bi-graph-up-arrow", "trending_up", "<path d=\"M3 17l6-6 4 4 8-8\"/><path d=\"M15 7h6v6\"/>"),
        new("Mail", "bi-envelope", "mail", "<rect x=\"3\" y=\"5\" width=\"18\" height=\"14\" rx=\"2\"/><path d=\"M3 7l9 6 9-6\"/>"),
        new("Calendar", "bi-calendar", "calendar_month", "<rect x=\"3\" y=\"4\" width=\"18\" height=\"18\" rx=\"2\"/><path d=\"M16 2v4M8 2v4M3 10h18\"/>"),
        new("Paperclip", "bi-paperclip", "attach_file", "<path d=\"M21 11.5l-8.6 8.6a5.5 5.5 0 0 1-7.8-7.8l8.6-8.6a3.7 3.7 0 0 1 5.2 5.2l-8.6 8.6a1.8 1.8 0 0 1-2.6-2.6l7.9-7.9\"/>"),
        new("Document", "bi-file-earmark-text", "description", "<path d=\"M14 3H6a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V9l-6-6z\"/><path d=\"M14 3v6h6\"/><path d=\"M8 13h8M8 17h5\"/>"),
        new("Close", "bi-x-lg", "close", "<path d=\"M6 6l12 12M18 6 6 18\"/>"),
    ];

    /// <summary>
    /// Keys are compared ignoring case, so "send", "SEND" and "Send" all find the same entry.
    /// ToDictionary throws on a duplicate key, so two names that differ only by case would make the
    /// static initializer fail. Every later use of ChatIcons would then throw
    /// TypeInitializationException. Static field initializers run in textual order, so _all must
    /// stay declared above this field or it would still be null here.
    /// </summary>
    private static readonly Dictionary<string, ChatIconDefinition> _byName =
        _all.ToDictionary(icon => icon.Name, StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Ligature names are not unique: Clipboard and Copy both use content_copy. The entries are
    /// therefore grouped by ligature, ignoring case, and each group keeps its first member in
    /// catalog order instead of throwing on the duplicate. GroupBy keeps source order within a
    /// group, so ByMaterialName("content_copy") returns the Clipboard definition. Moving Copy above
    /// Clipboard in the array would change that result, and with it the Bootstrap class and SVG
    /// drawn for that ligature.
    /// </summary>
    private static readonly Dictionary<string, ChatIconDefinition> _byMaterialName =
        _all
            .GroupBy(icon => icon.MaterialName, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

    /// <summary>Every icon definition in catalog order.</summary>
    public static IReadOnlyList<ChatIconDefinition> All => _all;

    /// <summary>Looks up a definition by PascalCase icon name, or <c>null</c> when unknown.</summary>
    public static ChatIconDefinition? ByName(string? name)
        => name is not null && _byName.TryGetValue(name, out var definition) ? definition : null;

    /// <summary>Looks up a definition by Material Symbols ligature name, or <c>null</c> when unknown.</summary>
    public static ChatIconDefinition? ByMaterialName(string? materialName)
        => materialName is not null && _byMaterialName.TryGetValue(materialName, out var definition)
            ? definition
            : null;
}
