using System.Text.Json;

namespace TELTATRO.Agents.Core;

/// <summary>
/// A tool as offered to the model on a <see cref="ChatRequest"/>: an <see cref="ITool"/>'s name,
/// description and input schema.
/// </summary>
public class ToolDefinition
{
	public string Name { get; set; } = "";
	public string Description { get; set; } = "";
	public JsonElement InputSchema { get; set; }
}
