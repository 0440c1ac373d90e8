namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Pending-change summary for a conversation; Count is how many changes await publishing.
/// </summary>
public record SiteStatus(
    bool HasPending,
    int Count,
    string Action
);
