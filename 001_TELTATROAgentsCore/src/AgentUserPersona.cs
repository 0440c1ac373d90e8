/*
 * Style preferences for one user identity with one agent code, plus when they last changed.
 */
using System;

namespace TELTATRO.Agents.Core;

public class AgentUserPersona
{
    public string UserIdentity { get; set; } = "";
    public string AgentCode { get; set; } = "";
    /// <summary>
    /// Directness and Verbosity both start at 3; no range is enforced here.
    /// </summary>
    public int Directness { get; set; } = 3;
    public int Verbosity { get; set; } = 3;
    public bool EncouragementClose { get; set; } = true;
    public DateTime UpdatedAt { get; set; }
}
