/*
 * Links an agent ID to a tool ID; enabled by default, parameters start as an empty JSON object.
 */
using System;

namespace TELTATRO.Agents.Core;

public class AgentTool
{
    public Guid AgentID { get; set; }
    public Guid ToolID { get; set; }
    public bool Enabled { get; set; } = true;
    public string ParametersJson { get; set; } = "{}";
}
