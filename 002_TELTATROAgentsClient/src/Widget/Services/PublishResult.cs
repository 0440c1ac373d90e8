namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Outcome of the publish, dismiss, cancel and commit calls on the site's pending changes.
/// Positional record, so two results compare equal when Success and Message match.
/// </summary>
public record PublishResult(bool Success, string Message);
