using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TELTATRO.Agents.Core;

/// <summary>
/// Adapter for one model family. A single instance can serve several provider rows.
/// </summary>
public interface IModelProvider
{
    /// <summary>
    /// Must be unique across registered providers, because lookups go by this ID.
    /// </summary>
    string FriendlyID { get; }   // "claude-api", "openai", "mock" - validator enforces the pattern at registration

    // Both methods are request-parameterized - the claude-api client derives the provider
    // from req.Model via the Agents-DB model registry, so one instance serves every adapter-claude
    // provider row. Other clients may ignore whichever parts of the request their family doesn't use.
    Task<ChatResponse> Chat(ChatRequest req, CancellationToken ct);
    /// <summary>
    /// Streams the same conversation as Chat, but one chunk at a time; the caller rebuilds the full
    /// response from the chunks.
    /// </summary>
    IAsyncEnumerable<ChatChunk> Stream(ChatRequest req, CancellationToken ct);
}
