using System;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.Agents.Client.Widget.Models;

namespace TELTATRO.Agents.Client.Widget.Services
{
    /// <summary>
    /// The composer drives the conversation's turn through this seam.
    /// </summary>
    public interface IChatTurnControl
    {
        bool CanSend { get; }
        bool IsStoppingPrevious { get; }
        /// <summary>
        /// Handlers get the new state; as a multicast Action, one throwing handler stops later
        /// handlers from running.
        /// </summary>
        event Action<ChatTurnState>? TurnStateChanged;
        Task StopForNewChat(CancellationToken ct = default);
    }
}
