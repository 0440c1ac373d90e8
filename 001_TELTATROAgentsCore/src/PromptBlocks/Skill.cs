using System.Collections.Generic;

namespace TELTATRO.Agents.Core.PromptBlocks;

/// <summary>
/// A skill with its effective text and the triggers that select it for a message.
/// </summary>
public class Skill
{
	public string Code { get; set; } = "";
	public string Text { get; set; } = "";
	public List<string> Triggers { get; set; } = new();
	/// <summary>"stock" | "custom".</summary>
	public string Source { get; set; } = "stock";
	/// <summary>"active" | "disabled".</summary>
	public string Status { get; set; } = "active";
}
