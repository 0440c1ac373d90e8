namespace TELTATRO.Agents.Client.Widget
{
    /// <summary>
    /// How each assistant turn is rendered in the widget conversation:
    ///  - Bubble    : the original chat-bubble layout (avatar + speech bubble + meta).
    ///  - Transcript: a full-width, un-bubbled transcript with message "blocks" — assistant
    ///                text runs in one document, tool calls are inline cards, tool results and
    ///                errors are hidden behind disclosure headers, and markdown fills the column.
    ///
    /// The selection lives in host-agnostic [Parameter] state (not a [CascadingParameter]);
    /// it is a widget-view concern. The default is Bubble so existing embeddings are
    /// unaffected until they opt in.
    /// </summary>
    public enum ChatMessageLayout
    {
        /// <summary>
        /// Bubble is declared first, so it is value 0: an unset field or default(ChatMessageLayout)
        /// is Bubble, and reordering changes that default.
        /// </summary>
        Bubble,
        Transcript
    }
}
