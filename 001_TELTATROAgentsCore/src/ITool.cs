/*
 * Contract for a tool: ID, description and JSON input schema, invoked with a per-call context to
 * produce a ToolResult.
 */
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace TELTATRO.Agents.Core;

public interface ITool
{
    string FriendlyID { get; }
    string Description { get; }
    JsonElement InputSchema { get; }
    Task<ToolResult> Invoke(ToolInvocationContext ctx, CancellationToken ct);
}
