namespace TELTATRO.Agents.Client;

public interface IChatMarkdownRenderer
{
    /// <summary>
    /// Converts a markdown chat message into an HTML string for display.
    /// </summary>
    string ToHtml(string markdown);
}
