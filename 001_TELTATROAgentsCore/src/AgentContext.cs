using System;

namespace TELTATRO.Agents.Core;

// The one editable snapshot of Boardroom's brain: the per-company context
// and the agent's standing memory. Everything the agent learns lives
// here - no plugin teaches it to remember anything, every plugin simply
// lets the agent read and write this store. One model for every
// application; the applications differ in who is behind the agent,
// not in what the agent knows about.
// Deployment identity - the singleton companyInformation /
// agentMemory document. Human-readable provenance of the latest
// change rides alongside each editable field.
public class AgentContext
{
    /// <summary>
    /// Defaults to 1 because this is a singleton row, so every new instance points at the one
    /// stored document.
    /// </summary>
    public int ID { get; set; } = 1;
    /// <summary>
    /// Both text fields start empty, not null, so callers can concatenate or show them without null
    /// checks.
    /// </summary>
    public string CompanyInformation { get; set; } = "";
    public string AgentMemory { get; set; } = "";
    public DateTime UpdatedAt { get; set; }
    /// <summary>
    /// Null when no change has been recorded; UpdatedAt is then left at its default value.
    /// </summary>
    public string? UpdatedBy { get; set; }
}
