using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TELTATRO.Agents.Core;

/// <summary>
/// Why the composer's file gate refused a file. None (= 0) means accepted.
/// </summary>
public enum AttachmentRefusalKind
{
	None = 0,
	FileTooLarge,
	MessageTooLarge,
	TooManyFiles,
	UnsupportedType,
	IsDirectory,
}

/// <summary>
/// The caps one host puts on the files a single message can carry.
/// </summary>
public sealed record AttachmentLimits(long MaxFileBytes, long MaxMessageBytes, int MaxFiles)
{
	/// <summary>
	/// The API panel's caps: 10 MiB a file, and a message within the 16 MiB request budget
	/// <see cref="AttachmentBlocks.SelectWithinBudget"/> works to, at most 5 files.
	/// </summary>
	public static readonly AttachmentLimits ApiPanel = new(10L * 1024 * 1024, 16L * 1024 * 1024, 5);
}

/// <summary>
/// One file offered to the gate. <paramref name="IsFolder"/> is null where the browser will not say.
/// </summary>
public sealed record AttachmentCandidate(string FileName, string MediaType, long SizeBytes, bool? IsFolder = null);

/// <summary>
/// The composer's file gate: judges one more file against the files already accepted.
/// </summary>
public static class AttachmentCheck
{
	public static AttachmentVerdict Check(AttachmentLimits limits, IReadOnlyList<AttachmentCandidate> alreadyAccepted, AttachmentCandidate candidate)
	{
		if (candidate.IsFolder == true)
			return new AttachmentVerdict(AttachmentRefusalKind.IsDirectory, candidate.FileName);
		if (AttachmentPolicy.NormalizeMediaType(candidate.FileName, candidate.MediaType).StartsWith("video/"))
			return new AttachmentVerdict(AttachmentRefusalKind.UnsupportedType, candidate.FileName);
		if (alreadyAccepted.Count >= limits.MaxFiles)
			return new AttachmentVerdict(AttachmentRefusalKind.TooManyFiles, candidate.FileName, MaxFiles: limits.MaxFiles);
		if (candidate.SizeBytes > limits.MaxFileBytes)
			return new AttachmentVerdict(AttachmentRefusalKind.FileTooLarge, candidate.FileName, candidate.SizeBytes, limits.MaxFileBytes);
		var total = alreadyAccepted.Sum(a => a.SizeBytes) + candidate.SizeBytes;
		if (total > limits.MaxMessageBytes)
			return new AttachmentVerdict(AttachmentRefusalKind.MessageTooLarge, candidate.FileName, total, limits.MaxMessageBytes);
		return new AttachmentVerdict(AttachmentRefusalKind.None, candidate.FileName, candidate.SizeBytes);
	}
}

/// <summary>
/// Size text, media-type clean-up and the block kind a file is sent as.
/// </summary>
public static class AttachmentPolicy
{
	static readonly Dictionary<string, string> _byExtension = new(StringComparer.OrdinalIgnoreCase)
	{
		[".png"] = "image/png", [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".gif"] = "image/gif",
		[".webp"] = "image/webp", [".pdf"] = "application/pdf", [".txt"] = "text/plain", [".md"] = "text/markdown",
		[".csv"] = "text/csv", [".json"] = "application/json", [".html"] = "text/html",
		[".mp4"] = "video/mp4", [".mov"] = "video/quicktime", [".webm"] = "video/webm",
	};

	/// <summary>"512 B", "1.5 KB", "10 MB".</summary>
	public static string FormatSize(long bytes) => bytes switch
	{
		< 1024 => $"{bytes} B",
		< 1024 * 1024 => (bytes / 1024d).ToString("0.#", CultureInfo.InvariantCulture) + " KB",
		_ => (bytes / (1024d * 1024)).ToString("0.#", CultureInfo.InvariantCulture) + " MB",
	};

	/// <summary>
	/// Lower-cases the browser's type and drops its parameters; a missing or generic type is read
	/// off the file's extension.
	/// </summary>
	public static string NormalizeMediaType(string fileName, string? mediaType)
	{
		var type = (mediaType ?? "").Split(';')[0].Trim().ToLowerInvariant();
		if (type.Length > 0 && type != "application/octet-stream") return type;
		return _byExtension.TryGetValue(Path.GetExtension(fileName ?? ""), out var known)
			? known : "application/octet-stream";
	}

	/// <summary>"image" | "document" | "text", as <see cref="MessageAttachment.Kind"/> documents.</summary>
	public static string KindFor(string mediaType) => mediaType switch
	{
		"image/png" or "image/jpeg" or "image/gif" or "image/webp" => "image",
		"application/pdf" => "document",
		_ => "text",
	};
}
