namespace TELTATRO.Agents.Client.Widget.Models;

/// <summary>
/// Kinds of events a streamed reply can produce, including tool calls, errors and completion.
/// </summary>
public enum ChatStreamEventType
{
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
