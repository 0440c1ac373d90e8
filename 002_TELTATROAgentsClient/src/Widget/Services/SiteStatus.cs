namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// The agent's site status: whether a license/registration/permission is
/// pending to be pushed to the site or user directory, how many are
/// pending, and the action to take. Count is how many changes await publishing.
/// </summary>
public record SiteStatus(bool HasPending, int Count, string Action);
