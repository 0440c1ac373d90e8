using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TELTATRO.Agents.Core;

// Type is int in the C# models. Cast explicitly wherever a wire-format int
// needs to land in a strongly-typed property.
public enum ChatChunkType
{
    /// <summary>
    /// The order is significant: casting a wire-format int to this enum relies on each member
    /// keeping its position. Add new members at the end only.
    /// </summary>
    MessageStart,
    TextDelta,
    ToolUseStart,
    ToolInputDelta,
    ToolUseStop,
    ThinkingStart,
    ThinkingStop,
    RedactedThinking,
    Heartbeat,
    MessageStop,
}

/// <summary>
/// One streamed event. Which fields are set depends on Type; the others stay null or zero.
/// </summary>
public class ChatChunk
{
    /// <summary>
    /// Init-only, so a chunk cannot change once built.
    /// </summary>
    public ChatChunkType Type { get; init; }
    public string? TextDelta { get; init; }               // incremental text
    public string? ToolUseID { get; init; }
    public string? ToolName { get; init; }
    public string? InputJson { get; init; }               // for tool_use input deltas
    public string? ThinkingText { get; init; }            // thinking block content
    public string? ThinkingSignature { get; init; }       // thinking block signature
    public string? StopReason { get; init; }              // on MessageStop
    public string? Model { get; init; }
    /// <summary>
    /// Token counts only carry values on the chunks that report usage; elsewhere they are zero.
    /// </summary>
    public int TokensIn { get; init; }
    public int TokensOut { get; init; }
}
