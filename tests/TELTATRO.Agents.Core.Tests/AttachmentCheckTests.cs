/*
 * Tests the attachment gate and the AttachmentPolicy helpers against the ApiPanel limits.
 * AttachmentCheck.Check takes the limits, the candidates already accepted and a new candidate, and
 * returns an AttachmentVerdict. Verdicts are compared whole, so the refusal kind, name, size,
 * limit and file cap must all match. The helpers format byte counts, normalise media types from a
 * name and a declared type, and map a type to an attachment kind.
 */
using TELTATRO.Agents.Core;

namespace TELTATRO.Agents.Core.Tests;

public class AttachmentCheckTests
{
	const long MiB = 1024 * 1024;

	[Fact]
	public void GateAcceptsAPictureWithinTheLimits()
	{
		var candidate = new AttachmentCandidate("photo.png", "image/png", 2 * MiB, IsFolder: false);

		var verdict = AttachmentCheck.Check(AttachmentLimits.ApiPanel, Array.Empty<AttachmentCandidate>(), candidate);

		Assert.True(verdict.IsAccepted);
		// An accepted verdict carries refusal None, the name and the size, with zero limits.
		Assert.Equal(new AttachmentVerdict(AttachmentRefusalKind.None, "photo.png", 2 * MiB), verdict);
		Assert.Equal("image", AttachmentPolicy.KindFor(AttachmentPolicy.NormalizeMediaType(candidate.FileName, candidate.MediaType)));
	}

	/// <summary>
	/// UnsupportedType is reached both from a bare .mp4 extension and from a mixed-case video type
	/// with parameters. Only the row that trips a limit fills in that limit.
	/// </summary>
	[Theory]
	// refusal, files already accepted (4 MiB each), name, type, size, folder, verdict SizeBytes, LimitBytes, MaxFiles
	[InlineData(AttachmentRefusalKind.IsDirectory, 0, "docs", "", 0L, true, 0L, 0L, 0)]
	[InlineData(AttachmentRefusalKind.UnsupportedType, 0, "clip.mp4", "", MiB, null, 0L, 0L, 0)]
	[InlineData(AttachmentRefusalKind.UnsupportedType, 0, "clip", "Video/WebM; codecs=vp9", MiB, null, 0L, 0L, 0)]
	[InlineData(AttachmentRefusalKind.TooManyFiles, 5, "a.txt", "text/plain", 1L, null, 0L, 0L, 5)]
	[InlineData(AttachmentRefusalKind.FileTooLarge, 0, "big.pdf", "application/pdf", 10 * MiB + 1, null, 10 * MiB + 1, 10 * MiB, 0)]
	[InlineData(AttachmentRefusalKind.MessageTooLarge, 4, "more.pdf", "application/pdf", 1L, null, 16 * MiB + 1, 16 * MiB, 0)]
	public void GateRefusals(AttachmentRefusalKind refusal, int accepted, string name, string type, long size, bool? folder,
		long verdictSize, long limit, int maxFiles)
	{
		// Every prior file is 4 MiB. With four of them, one more byte gives 16 MiB + 1 against the
		// 16 MiB message limit, and five of them reach the five-file cap.
		var already = Enumerable.Range(0, accepted).Select(i => new AttachmentCandidate($"{i}.png", "image/png", 4 * MiB)).ToList();

		var verdict = AttachmentCheck.Check(AttachmentLimits.ApiPanel, already, new AttachmentCandidate(name, type, size, folder));

		Assert.False(verdict.IsAccepted);
		Assert.Equal(new AttachmentVerdict(refusal, name, verdictSize, limit, maxFiles), verdict);
	}

	/// <summary>
	/// 1536 / 1024 gives 1.5 KB, while an exact 10 MiB prints with no decimal.
	/// </summary>
	[Theory]
	[InlineData(512L, "512 B")]
	[InlineData(1536L, "1.5 KB")]
	[InlineData(10 * MiB, "10 MB")]
	public void FormatSize(long bytes, string expected)
		=> Assert.Equal(expected, AttachmentPolicy.FormatSize(bytes));

	/// <summary>
	/// Parameters are dropped and the type is lowercased. A generic or missing type falls back to
	/// the extension, and an unknown extension gives application/octet-stream.
	/// </summary>
	[Theory]
	[InlineData("a.bin", "Text/CSV; charset=utf-8", "text/csv")]
	[InlineData("a.PDF", "application/octet-stream", "application/pdf")]
	[InlineData("a.jpeg", null, "image/jpeg")]
	[InlineData("a.xyz", "", "application/octet-stream")]
	public void NormalizeMediaType(string name, string? type, string expected)
		=> Assert.Equal(expected, AttachmentPolicy.NormalizeMediaType(name, type));

	/// <summary>
	/// SVG counts as text, not as an image.
	/// </summary>
	[Theory]
	[InlineData("image/webp", "image")]
	[InlineData("application/pdf", "document")]
	[InlineData("image/svg+xml", "text")]
	public void KindFor(string type, string kind)
		=> Assert.Equal(kind, AttachmentPolicy.KindFor(type));
}
