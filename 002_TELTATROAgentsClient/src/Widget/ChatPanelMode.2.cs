namespace TELTATRO.Agents.Client.Widget;

/// <summary>
/// How the chat panel renders within its host: as the constrained, collapsible
/// side panel (the default), or filling the entire main work area as a standalone page.
/// </summary>
public enum ChatPanelMode
{
    /// <summary>
    /// The constrained, collapsible side panel — the default rendering.
    /// </summary>
    Panel,

    /// <summary>
    /// Fill the whole work area — a standalone full-page view.
    /// </summary>
    FullPage
}
