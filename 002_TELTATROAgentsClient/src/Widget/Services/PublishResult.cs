namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Positional record, so two results compare equal when Success and Message match.
/// </summary>
public record PublishResult(bool Success, string Message);
