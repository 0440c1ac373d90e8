namespace TELTATRO.Agents.Core.PromptBlocks;

/// <summary>
/// A prompt block with its effective text: the custom layer where one exists, else stock.
/// </summary>
public class PromptBlock
{
	public string Code { get; set; } = "";
	public string Text { get; set; } = "";
	/// <summary>"stock" | "custom".</summary>
	public string Source { get; set; } = "stock";
	/// <summary>"active" | "disabled".</summary>
	public string Status { get; set; } = "active";
}
