namespace TELTATRO.Agents.Client.Widget.Models
{
    /// <summary>The state of the conversation's current turn, as reported to the composer.</summary>
    public enum ChatTurnState
    {
        /// <summary>
        /// Replying is value 0, the default of an unset state field.
        /// </summary>
        Replying,
        Finished,
        Stopped,
        Failed,
        StoppingPrevious
    }
}
