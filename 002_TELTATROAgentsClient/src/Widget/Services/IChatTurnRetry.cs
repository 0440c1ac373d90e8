using System.Collections.Generic;
using TELTATRO.Agents.Client.Widget.Models;

namespace TELTATRO.Agents.Client.Widget.Services
{
    /// <summary>
    /// What the conversation layer needs, and nothing more, to offer the widget's
    /// retry affordance — separate from the lifecycle and control contracts: the turn-boundary concern is its own, and the retry-capable conversation layer is
    /// named by THIS seam, never by its concrete type, so no cross-component binding
    /// depends on one implementing type.
    /// </summary>
    public interface IChatTurnRetry
    {
        /// <summary>
        /// Takes a failed turn off the transcript: removes the turn's generated messages
        /// from the conversation and hands the user-typed text back to the composer.
        /// </summary>
        void TakeBackFailedTurn(IReadOnlyCollection<ChatMessage> turnMessages);
    }
}
