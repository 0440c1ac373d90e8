using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TELTATRO.Agents.Core;

/// <summary>
/// Outcome of one job run. Success defaults to true, so Fail is the only factory that yields a
/// failure.
/// </summary>
public class JobResult
{
    /// <summary>
    /// Defaults to true, so a bare new JobResult() reads as success; failures go through Fail.
    /// </summary>
    public bool Success { get; set; } = true;
    public string? Message { get; set; }
    public string? OutputJson { get; set; }          // optional structured JSON string for downstream consumers

    /// <summary>
    /// Both message and output are optional, so a bare Ok() returns success with no text.
    /// </summary>
    public static JobResult Ok(string? message = null, string? outputJson = null) =>
        new JobResult { Success = true, Message = message, OutputJson = outputJson };
    /// <summary>
    /// Always needs a message, so every failure carries an explanation. A failure never carries
    /// OutputJson.
    /// </summary>
    public static JobResult Fail(string message) =>
        new JobResult { Success = false, Message = message };
}

// One execution of one job - the history kept when the table
// fills in (last N runs per job, manual triggers included).
public class JobRunRecord
{
    /// <summary>
    /// One row per run, so several runs of the same job share a JobName.
    /// </summary>
    public Guid ID { get; set; }
    public string JobName { get; set; } = "";
    public DateTime StartedAt { get; set; }
    /// <summary>
    /// Null while the run is in progress, which is when Status reads "running".
    /// </summary>
    public DateTime? CompletedAt { get; set; }
    public string Status { get; set; } = "running";     // running | succeeded | failed
    public string? Message { get; set; }
    public string? OutputJson { get; set; }
    /// <summary>
    /// Milliseconds stored as an int, which holds runs up to about 24 days.
    /// </summary>
    public int DurationMs { get; set; }
    /// <summary>
    /// Distinguishes scheduled runs from manual ones, so both kinds appear in the run history.
    /// </summary>
    public string TriggeredBy { get; set; } = "schedule"; // schedule | run-now
}
// No BusinessID on Message. The business-key plumbing was retired
// when multi-business landed: a
// Boardroom conversation has no business namespace to scope by, and
// the column would only ever be null. Adding it back later is a
// one-line nullable column with no migration cost. ToolUseID moves
// here from the Claude-wire ChatContent so a tool_result row can be
// matched back to its tool_use row on history reload.
public class Message
{
    /// <summary>
    /// A message's attachments and its tool rows link back through this Guid.
    /// </summary>
    public Guid ID { get; set; }
    [JsonPropertyName("conversationId")]
    public Guid ConversationID { get; set; }
    /// <summary>"user" | "assistant" | "tool-call" | "tool-result" | any
    /// registered custom type. The bare "tool" role was retired - TELTATRO.HR's
    /// chat.v9 already took it. Boardroom sees its own chat.v9 history via
    /// the B3HR plugin; an app on an older pack upgrades when its agent
    /// code next runs, which the chat.v9 pin makes happen up front.</summary>
    public string Role { get; set; } = "";
    /// <summary>
    /// Always holds a string, defaulting to empty, even on tool rows whose data sits in the JSON
    /// fields below.
    /// </summary>
    public string Content { get; set; } = "";
    [JsonPropertyName("toolUseId")]
    public string? ToolUseID { get; set; }          // only on tool-call / tool-result rows
    public string? ToolName { get; set; }           // only on tool-call rows
    public string? ToolInputJson { get; set; }      // tool-call rows
    public string? ToolResultJson { get; set; }     // tool-result rows
    /// <summary>Files attached to this message - populated by the loader
    /// for UI rehydration and only the newest few messages' attachments
    /// get re-sent to the model. Always empty on tool-result rows: the
    /// tool call is the attachment's message, so a back-and-forth with
    /// the agent about one file doesn't replay it on every turn.</summary>
    public List<MessageAttachment> Attachments { get; set; } = new();
    /// <summary>Claude's signature on this message's thinking block -
    /// what lets adaptive mode carry reasoning across tool rounds with
    /// prompt caching intact. Captured at db6 and persisted here
    /// (no migration - message history isn't
    /// part of the declared-prefix ceremony).</summary>
    public string? ThinkingSignature { get; set; }
    /// <summary>
    /// The model, provider, latency, token and cost fields describe the model call that produced
    /// the row. They stay at their defaults when no model call was made.
    /// </summary>
    public string? ModelUsed { get; set; }
    public string? ProviderUsed { get; set; }
    public int LatencyMs { get; set; }
    public int TokensIn { get; set; }
    public int TokensOut { get; set; }
    /// <summary>
    /// Cost is stored in millionths of a US dollar as an int. For example, 1,500 means $0.0015. An
    /// int caps one message at about $2,147.
    /// </summary>
    public int CostEstimateMicroUsd { get; set; }
    public DateTime CreatedAt { get; set; }
}

// A file carried on a chat message. Originals are never stored - each
// file's derived content rides with its message, and that's what every
// request assembles from - so the body never crosses the chat wire
// except for its metadata above and any extracted text below:
// images and PDFs carry their original base64 on the
// Base64Data field (server-side only - it deliberately never rides
// the wire to the browser); text documents only carry the
// extracted text they were converted to.
public class MessageAttachment
{
    /// <summary>
    /// Attachments are matched against budget selections by this ID, so it must be unique across
    /// the history that is passed in.
    /// </summary>
    public Guid ID { get; set; }
    [JsonPropertyName("conversationId")]
    public Guid ConversationID { get; set; }
    [JsonPropertyName("messageId")]
    public Guid MessageID { get; set; }
    public string FileName { get; set; } = "";
    public string MediaType { get; set; } = "";
    /// <summary>"image" | "document" | "text" - how the content is
    /// assembled into the message, not a claim about the file type.</summary>
    public string Kind { get; set; } = "text";
    /// <summary>
    /// Size of the stored payload. ReplayCost reads it directly for images and documents, and caps
    /// it at 200,000 for text.
    /// </summary>
    public long SizeBytes { get; set; }
    /// <summary>Extracted text for document/text attachments - the
    /// converted file is all we keep, so this is what gets re-sent
    /// on later turns too. Backend-only: excluded from the chat wire.</summary>
    [JsonIgnore]
    public string? ExtractedText { get; set; }
    /// <summary>Server-side only: the original file content base64'd, for
    /// image/document kinds. Kept off the wire (chat serialization never
    /// sends it) and out of conversation listings - it rides along only on
    /// explicit message loads, and only the newest few messages' get
    /// re-sent to the model. Text kinds carry ExtractedText
    /// instead; persisted as bytea.</summary>
    [JsonIgnore]
    public string Base64Data { get; set; } = "";
    /// <summary>False when the file can no longer be sent back to the
    /// model as-is (it was too large to be worth replaying past the
    /// first couple of turns) - the UI keeps the attachment row and
    /// shows it's not a loaded file anymore. Backend-only.</summary>
    [JsonIgnore]
    public bool Replayable { get; set; } = true;
    /// <summary>
    /// Selection for the model does not read this; it relies on the order the caller passes in.
    /// </summary>
    public DateTime CreatedAt { get; set; }
}
