using TELTATRO.Agents.Client.Widget.Models;

namespace TELTATRO.Agents.Client.Widget;

/// <summary>
/// What adding a prompt block from the block catalog sends: the user's request for the block, and
/// the block's skill body as extra system context.
/// </summary>
public static class AddBlockPromptBuilder
{
	/// <summary>
	/// "Add the {label} block." with its description; the label falls back to the block's code.
	/// </summary>
	public static string BuildUserMessage(BlockInfo block)
	{
		var label = string.IsNullOrWhiteSpace(block.FriendlyID) ? block.Name : block.FriendlyID;
		return string.IsNullOrWhiteSpace(block.Description)
			? $"Add the \"{label}\" block."
			: $"Add the \"{label}\" block: {block.Description}";
	}

	/// <summary>
	/// The skill body framed for the model, or null when there is none to send.
	/// </summary>
	public static string? BuildSystemContext(BlockInfo block, string? skillBody)
		=> string.IsNullOrWhiteSpace(skillBody)
			? null
			: $"The user added the prompt block \"{block.Name}\". Carry it out following the skill "
			  + $"\"{block.SkillFile}\":\n\n{skillBody}";
}
