namespace TELTATRO.Agents.Client.Widget.Models
{
    /// <summary>How a chat turn ended.</summary>
    public enum ChatTurnOutcome
    {
        /// <summary>
        /// Succeeded is value 0, so an unset outcome reads as success.
        /// </summary>
        Succeeded,
        Failed,
        Cancelled
    }
}
