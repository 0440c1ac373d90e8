using System.Threading;
using System.Threading.Tasks;

namespace TELTATRO.Agents.Client.Widget.Services
{
    /// <summary>
    /// Host-neutral seam for the site-assistant capability: lets a page-native chat assistant publish, inspect,
    /// dismiss, cancel and commit the site changes a conversation staged for a host app.
    /// </summary>
    public interface ISiteAssistantClient
    {
        /// <summary>
        /// Asks to apply the session's staged changes for the host app now.
        /// </summary>
        Task<PublishResult> PublishSite(string hostApp, string? conversationID = null, CancellationToken ct = default);
        /// <summary>
        /// The session's site state for the conversation, or null when the host has nothing to report.
        /// </summary>
        Task<SiteStatus?> GetSiteStatus(string conversationID, string? hostApp = null, CancellationToken ct = default);
        /// <summary>
        /// Rolls back the conversation's changes for the host app.
        /// </summary>
        Task<PublishResult> DismissChanges(string hostApp, string conversationID, CancellationToken ct = default);
        /// <summary>
        /// The host's reload status since the given counter value.
        /// </summary>
        Task<string?> GetReloadStatus(string hostApp, long since, CancellationToken ct = default);
        /// <summary>
        /// Cancels a pending submission of the conversation's changes for the host app.
        /// </summary>
        Task<PublishResult> CancelChanges(string hostApp, string conversationID, CancellationToken ct = default);
        /// <summary>
        /// Commits the conversation's staged changes for the host app.
        /// </summary>
        Task<PublishResult> CommitChanges(string hostApp, string conversationID, CancellationToken ct = default);
    }
}
