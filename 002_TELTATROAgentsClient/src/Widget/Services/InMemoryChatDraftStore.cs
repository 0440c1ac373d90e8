using System;
using System.Collections.Concurrent;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Process-lifetime <see cref="IChatDraftStore"/> — the Agent Hive default unless a host
/// registers something durable. Concurrent because a turn can read the draft while the surface writes one.
/// </summary>
public sealed class InMemoryChatDraftStore : IChatDraftStore
{
    private readonly ConcurrentDictionary<string, string> _drafts = new(StringComparer.Ordinal);

    /// <inheritdoc />
    public string? Get(string draftKey) => _drafts.TryGetValue(draftKey, out var text) ? text : null;

    /// <inheritdoc />
    public void Set(string draftKey, string? text)
    {
        // A null or empty text removes the key, so Get returns null and never "". Storing "" keeps
        // no entry.
        if (string.IsNullOrEmpty(text)) _drafts.TryRemove(draftKey, out _);
        else _drafts[draftKey] = text!;
    }
}
