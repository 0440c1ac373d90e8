namespace TELTATRO.Agents.Client.Widget.Models
{
    /// <summary>The kind of an event read from a streamed chat turn, including tool calls, errors
    /// and completion.</summary>
    public enum ChatStreamEventType
    {
        /// <summary>
        /// Members carry implicit values 0 to 9; reordering changes them.
        /// </summary>
        Text,
        ToolStart,
        ToolExecuting,
        ToolResult,
        Error,
        Done,
        Restart,
        ContainerAction,
        CARReportData,
        ModelSwitch
    }
}
