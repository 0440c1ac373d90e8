namespace TELTATRO.Agents.Client.Widget
{
    /// <summary>
    /// How a <see cref="ChatPanelView"/> lays itself out.
    ///  - Panel    : a floating bubble that toggles a chat panel (fixed size relative to the
    ///               embedding host page) — the original widget layout; the constrained,
    ///               collapsible side panel and the default rendering.
    ///  - FullPage : fills its container entirely (e.g. a full-page workbench layout) — no
    ///               separate floating bubble, so the container choice alone decides the
    ///               widget size; a standalone full-page view.
    ///
    /// The selection lives in host-agnostic [Parameter] state (not a [CascadingParameter]);
    /// it is a widget-view concern. The default is Panel so existing embeddings are
    /// unaffected until they opt in.
    /// </summary>
    public enum ChatPanelMode
    {
        /// <summary>
        /// Panel must stay first: as value 0 it is what an unset field holds, keeping existing
        /// embeddings on the floating layout.
        /// </summary>
        Panel,
        FullPage
    }
}
