namespace TELTATRO.Agents.Client.Widget.Models;

/// <summary>
/// A single content block from the skill catalog: the unit the
/// launcher-header's "+" dropdown surfaces beneath a page/application
/// group (and beneath each deeper group level), and the unit clicking
/// one stages into the chat input as an @-mention the model later
/// resolves with a read_block tool call. Mirrors a single entry from the
/// Agents backend's GET /api/prompt-blocks endpoint.
/// </summary>
public class BlockInfo
{
	/// <summary>
	/// The block's code: its stable identifier, what the model later passes
	/// back to read_block.
	/// </summary>
	public string Name {get; set;} = "";

	/// <summary>
	/// Human-friendly label shown in the dropdown and on the chat-input chip.
	/// May be empty.
	/// </summary>
	public string FriendlyID {get; set;} = "";

	/// <summary>
	/// The block's description - shown to the user as both a tooltip on
	/// the dropdown item and the expandable summary paragraph under it.
	/// </summary>
	public string Description {get; set;} = "";

	/// <summary>
	/// Skill-progress key for this block's corpus slice — identifies the
	/// skill a slice belongs to; not block-specific. See
	/// <see cref="Services.BlockCatalogHttpClient"/> for its default derivation.
	/// </summary>
	public string SkillFile {get; set;} = "";

	/// <summary>
	/// The block's price text, verbatim, e.g. "$0.02 / use" or "Included";
	/// left empty when the skill never declares a per-block price.
	/// </summary>
	public string Price {get; set;} = "";

	/// <summary>
	/// The portion of <see cref="Price"/> before the first "/", trimmed -
	/// or the whole of <see cref="Price"/>, trimmed, when it contains no "/".
	/// </summary>
	public string PriceAmount =>
			Price.Contains('/')
		?   Price.Substring(0, Price.IndexOf('/')).Trim()
		:   Price.Trim();

	/// <summary>
	/// The per-month / per-year qualifier on <see cref="Price"/> - every
	/// character from the first "/" onward - or empty when there is no
	/// "/" (a one-time, non-recurring price).
	/// </summary>
	public string PricePer =>
			Price.Contains('/')
		?   Price.Substring(Price.IndexOf('/'), Price.Length - Price.IndexOf('/')).Trim()
		:   "";
}
