using System;
using System.Collections.Generic;
using System.Threading;

namespace TELTATRO.Agents.Client.Widget.Attachments;

// One file being staged for the next message. Its received chunks are kept in memory,
// ordered by index.
public sealed class AttachmentUpload
{
public required string ID { get; init; }
public required string FileName { get; init; }
public required string MediaType { get; init; }
public required long SizeBytes { get; init; }
public string? PreviewUrl { get; init; }

public long BytesReceived { get; set; }
/// <summary>
/// Integer division, capped at 100: 1,500 of 4,000 bytes gives 37. A zero-byte file counts as
/// complete.
/// </summary>
public int Percent => SizeBytes > 0 ? (int)Math.Min(100, BytesReceived * 100 / SizeBytes) : 100;
public string? Status { get; set; }

/// <summary>
/// Keyed by chunk index, so enumeration follows index order whatever order chunks arrive in.
/// </summary>
public SortedDictionary<int, byte[]> Chunks { get; } = [];
public CancellationTokenSource Stop { get; } = new();
}
