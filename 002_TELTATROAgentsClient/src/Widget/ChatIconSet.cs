namespace TELTATRO.Agents.Client.Widget
{
    /// <summary>
    /// Which icon family the widget and its built-in sub-components render their UI glyphs
    /// (the speech-bubble button, send/stop/edit/delete/etc.).
    ///  - Font   : Bootstrap Icons icon-font classes (<c>bi bi-…</c>) — the original look.
    ///  - Inline : inline SVG glyphs, no font dependency.
    ///
    /// The selection lives in host-agnostic [Parameter] state (not a [CascadingParameter]),
    /// mirroring <see cref="ChatMessageLayout"/>; it is a widget-view concern. The default is
    /// Font so existing embeddings are unchanged until they opt in.
    /// </summary>
    public enum ChatIconSet
    {
        /// <summary>
        /// Font stays first as value 0, the default; new members belong after Inline so both
        /// existing values keep their numbers.
        /// </summary>
        Font,
        Inline
    }
}
