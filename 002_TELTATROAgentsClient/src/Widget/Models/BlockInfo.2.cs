namespace TELTATRO.Agents.Client.Widget.Models;

/// <summary>
/// One Prompt Block that can be composed into an agent's instructions at
/// runtime. Mirrors a single entry from the Agents backend's
/// GET /api/prompt-blocks endpoint.
/// </summary>
public class BlockInfo
{
    /// <summary>The block's code.</summary>
    public string Name { get; set; } = "";

    /// <summary>Human-friendly label. May be empty.</summary>
    public string FriendlyID { get; set; } = "";

    /// <summary>Short description shown under the label.</summary>
    public string Description { get; set; } = "";

    /// <summary>Skill code whose full body this block expands on demand. May be empty.</summary>
    public string SkillFile { get; set; } = "";

    /// <summary>Raw price string, e.g. "$0.02 / use" or "Included".</summary>
    public string Price { get; set; } = "";

    /// <summary>
    /// The number portion of <see cref="Price"/> — e.g. "$0.02" from "$0.02 / use".
    /// Returns <see cref="Price"/> trimmed if there's no "/" separator.
    /// </summary>
    public string PriceAmount => Price.Contains('/') ? Price[..Price.IndexOf('/')].Trim() : Price.Trim();

    /// <summary>
    /// The unit portion of <see cref="Price"/> — e.g. "/ use" from "$0.02 / use".
    /// Returns an empty string if there's no "/" separator.
    /// </summary>
    public string PricePer => Price.Contains('/') ? Price[Price.IndexOf('/')..].Trim() : "";
}
