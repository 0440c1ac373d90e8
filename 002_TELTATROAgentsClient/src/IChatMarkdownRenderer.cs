namespace TELTATRO.Agents.Client;

public interface IChatMarkdownRenderer
{
    /// <summary>
    /// Converts a piece of chat markdown into an HTML string for display.
    /// </summary>
    string ToHtml(string markdown);
}
