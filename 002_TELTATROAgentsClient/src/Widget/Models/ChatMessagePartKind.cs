namespace TELTATRO.Agents.Client.Widget.Models
{
    /// <summary>The kind of a rendered part of a chat message.</summary>
    public enum ChatMessagePartKind
    {
        /// <summary>
        /// Text is value 0, so a default-initialized part kind reads as Text.
        /// </summary>
        Text,
        Error,
        ToolFailure
    }
}
