using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TELTATRO.Agents.Core;

/// <summary>
/// Provider definitions live in SQL rather than config because the set is
/// open-ended (the "any provider is code and no retraining" commitment)
/// and has admin-managed secrets to go with it. Boardroom only - the shared
/// DB has no provider table until Chat-db-platform adopts the pattern.
/// </summary>
public class ModelProvider
{
    /// <summary>
    /// Internal key. Clients see FriendlyID serialized as "code".
    /// </summary>
    public Guid ID { get; set; }
    [JsonPropertyName("code")]
    public string FriendlyID { get; set; } = "";
    public string DisplayName { get; set; } = "";
    [JsonPropertyName("baseUrl")]
    public string BaseURL { get; set; } = "";
    /// <summary>Stored encrypted at rest (DP API key encryption) - never a
    /// faithful copy of what the admin typed, and always stripped before a
    /// provider record leaves the admin context.</summary>
    public string APIKeyEncrypted { get; set; } = "";
    /// <summary>
    /// The model used when a request names none, or when an alias resolves to this provider's
    /// default.
    /// </summary>
    public string DefaultModel { get; set; } = "";
    /// <summary>
    /// Stored as free text; "active" is the starting state.
    /// </summary>
    public string Status { get; set; } = "active";
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Moves forward on any edit, including changes to the key.
    /// </summary>
    public DateTime UpdatedAt { get; set; }
}

/// <summary>
/// Per-model capabilities and pricing - the model registry. Keyed on
/// (ProviderID, ModelCode): the same model id can mean different things
/// or cost different amounts under different providers. IModelProvider
/// clients stay stateless - callers (the resolver, the recorders) pass
/// the relevant ProviderModel row down, and a missing row means native
/// defaults / no cost.
/// </summary>
public class ProviderModel
{
    /// <summary>
    /// Cost numbers follow the picker table: a whole number of dollars per million tokens, charged
    /// separately for input and output.
    /// </summary>
    public Guid ID { get; set; }
    public Guid ProviderID { get; set; }
    public string ModelCode { get; set; } = "";
    public string DisplayName { get; set; } = "";
    /// <summary>
    /// For example, at 5 per million input and 25 per million output, a call using 2,000 input and
    /// 1,000 output tokens costs 0.01 + 0.025 = 0.035 dollars.
    /// </summary>
    public int InputCostPerMillion { get; set; }
    public int OutputCostPerMillion { get; set; }
    public bool SupportsStreaming { get; set; } = true;
    public bool SupportsTools { get; set; } = true;
    /// <summary>
    /// Measured in tokens. A value of 0 means no window has been recorded.
    /// </summary>
    public int ContextWindow { get; set; }
}
/// <summary>
/// Per-message tool invocation context - threaded through to every ITool
/// call. Tools that need conversation context (recall_context, remember,
/// forget) use ConversationID. Tools that read/write per-user state
/// (the personas in Assistence, say) use UserIdentity. AgentCode lets
/// one credential writeback tool serve multiple agent endpoints by
/// routing the key to the right per-agent secret env var.
/// </summary>
public class ToolInvocationContext
{
    /// <summary>
    /// Always set, because every invocation runs inside a conversation.
    /// </summary>
    public Guid ConversationID { get; set; }
    public string? UserIdentity { get; set; }
    /// <summary>The agent serving this conversation -
    /// credential provision tools route the key to that agent's
    /// own secret env var.</summary>
    public string AgentCode { get; set; } = "";
    /// <summary>
    /// The raw tool arguments from the model. Each tool validates them against its own InputSchema.
    /// </summary>
    public JsonElement Input { get; set; }
    /// <summary>How deep this invocation sits in the ask-agent
    /// chain - the root user turn is 0, each nested reply one more. The
    /// orchestrator raises it only on a reply turn started by ask-agent.
    /// </summary>
    public int AskAgentDepth { get; set; }
    /// <summary>Host-supplied JSON blob - the embedding app's
    /// context for this turn, parsed from the request envelope and treated
    /// as opaque. Null when the surface supplied nothing. Tools that act on
    /// the host's account work (the business scope tools) read
    /// their scoping from here rather than from session state.</summary>
    public string? HostApp { get; set; }
    /// <summary>The business picked in the host app, carried on the host
    /// context. Pre-resolved so the business cloud tool routes to the right
    /// management server without its own lookup (Boardroom owns the
    /// installation registry, so the host never resolves installation data).
    /// Null whenever the conversation isn't scoped to one business.</summary>
    public Guid? SelectedBusinessID { get; set; }
}

/// <summary>
/// The error flag travels alongside the JSON, so the model sees both the failure and its details.
/// </summary>
public class ToolResult
{
    /// <summary>
    /// Always valid JSON, even for errors, which are wrapped as an object with a single "error"
    /// field.
    /// </summary>
    public string ResultJson { get; set; } = "{}";      // always a JSON string - Claude's tool-result protocol
    public bool IsError { get; set; }

    /// <summary>
    /// Serializes the payload with default JsonSerializer options, so property names keep their C#
    /// casing.
    /// </summary>
    public static ToolResult Ok(object payload) =>
        new ToolResult { ResultJson = JsonSerializer.Serialize(payload) };
    public static ToolResult Error(string message) =>
        new ToolResult { ResultJson = JsonSerializer.Serialize(new { error = message }), IsError = true };
}
