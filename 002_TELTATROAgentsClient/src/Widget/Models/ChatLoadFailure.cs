namespace TELTATRO.Agents.Client.Widget.Models;

/// <summary>
/// A failed initial load: the bubble shows this friendly title and
/// markdown-formatted text instead of an exception's type name and
/// Message verbatim.
/// </summary>
/// <param name="Title">The bubble's short heading.</param>
/// <param name="Text">Markdown body explaining what failed and what to do about it.</param>
/// <param name="IsRetryable">
/// False only when retrying can never help, which hides the "Try again"
/// button entirely rather than offering a retry that can only fail again.
/// </param>
public sealed record ChatLoadFailure(string Title, string Text, bool IsRetryable);
