/*
 * A staged attachment held in memory; its size always equals its byte count.
 */
namespace TELTATRO.Agents.Client.Widget.Attachments;

public sealed record StagedAttachment(
    Guid ID,
    string FileName,
    string MediaType,
    string Kind,
    byte[] Bytes,
    string? PreviewUrl)
{
    public long SizeBytes => Bytes.Length;
}
