using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace TELTATRO.Agents.Core;

/// <summary>
/// One content block in a model message. Type decides which of the nullable fields apply.
/// </summary>
public class ChatContent
{
    /// <summary>
    /// Content-block kind, e.g. "text" | "tool_use" | "tool_result" | "image" | "thinking".
    /// </summary>
    public string Type { get; set; } = "text";
    public string? Text { get; set; }
    public string? MediaType { get; set; }
    public string? Data { get; set; }
    public string? ThinkingSignature { get; set; }
    public string? ToolUseID { get; set; }
    public string? ToolName { get; set; }
    /// <summary>
    /// Kept as a parsed JsonElement so the tool input is sent back as structured JSON, not as an
    /// escaped string.
    /// </summary>
    public JsonElement? ToolInput { get; set; }      // tool_use block
    public string? ToolResultJson { get; set; }        // tool_result block (stringified)
    public bool ToolResultIsError { get; set; }
}

public class ChatMessage
{
    public string Role { get; set; } = "user";
    public List<ChatContent> Content { get; set; } = new();

    /// <summary>
    /// Builds a user turn that holds a single text block.
    /// </summary>
    public static ChatMessage UserText(string text) =>
        new ChatMessage { Role = "user", Content = { new ChatContent { Type = "text", Text = text } } };

    /// <summary>
    /// A user turn carrying file attachments ahead of its text (media blocks,
    /// then the prompt).
    /// </summary>
    // The exact block shape Claude's Messages API expects: one or more
    // image/document blocks ahead of the text.
    public static ChatMessage UserWithAttachments(string text, IEnumerable<ChatContent> attachmentBlocks)
    {
        // The attachment blocks are added before the text, which is the order the comment above
        // requires.
        var m = new ChatMessage { Role = "user" };
        m.Content.AddRange(attachmentBlocks);
        m.Content.Add(new ChatContent { Type = "text", Text = text });
        return m;
    }

    public static ChatMessage AssistantText(string text) =>
        new ChatMessage { Role = "assistant", Content = { new ChatContent { Type = "text", Text = text } } };
}

public class ChatRequest
{
    public string Model { get; set; } = "";
    public string System { get; set; } = "";
    public List<ChatMessage> Messages { get; set; } = new();
    public List<ToolDefinition>? Tools { get; set; }
    /// <summary>
    /// The temperature default is sent only to models whose sampling controls are still accepted.
    /// </summary>
    public double Temperature { get; set; } = 0.7;
    /// <summary>
    /// This caps the length of the reply, not the length of the prompt.
    /// </summary>
    public int MaxTokens { get; set; } = 1024;
    /// <summary>
    /// Nucleus-sampling top-p. Providers that don't support top_p ignore this
    /// field. Default 1.0 = no top-p sampling.
    /// </summary>
    public double TopP { get; set; } = 1.0;          // 0 = omit from request
    /// <summary>
    /// Effort tier ("" = model default). Providers without an effort concept ignore it.
    /// </summary>
    public string Effort { get; set; } = "";         // "low" | "medium" | "high" | ""
}
public class ChatResponse
{
    public List<ChatContent> Content { get; set; } = new();
    /// <summary>
    /// Defaults to "end_turn", so a response built without a stop reason reads as a normal finish.
    /// </summary>
    public string StopReason { get; set; } = "end_turn";
    public int TokensIn { get; set; }
    public int TokensOut { get; set; }
    public string Model { get; set; } = "";

    /// <summary>
    /// Joins every text block with no separator. Thinking, tool and media blocks are dropped, and a
    /// null Text counts as empty.
    /// </summary>
    public string TextOnly =>
        string.Join("", Content.Where(c => c.Type == "text").Select(c => c.Text ?? ""));
}
