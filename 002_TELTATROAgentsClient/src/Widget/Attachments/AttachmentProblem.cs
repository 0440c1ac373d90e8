/*
 * Builds the message shown when an attachment is refused, from the verdict's refusal kind, file
 * name and limits. It also defines a record that pairs a refusal kind with such a message.
 */
using TELTATRO.Agents.Core;

namespace TELTATRO.Agents.Client.Widget.Attachments;

/// <summary>
/// Holds a refusal kind and its user-facing sentence together. Both are fixed when the record is
/// built.
/// </summary>
public sealed record AttachmentProblem(AttachmentRefusalKind Refusal, string Text);

public static class AttachmentProblemText
{
/// <summary>
/// Sizes are formatted by AttachmentPolicy.FormatSize. Only the video text uses agentName. Any
/// refusal kind not listed gives an empty string.
/// </summary>
public static string For(AttachmentVerdict verdict, string agentName) => verdict.Refusal switch
{
AttachmentRefusalKind.FileTooLarge =>
$"{verdict.FileName} is too large to attach ({AttachmentPolicy.FormatSize(verdict.SizeBytes)}; "
+ $"the limit is {AttachmentPolicy.FormatSize(verdict.LimitBytes)}).",

AttachmentRefusalKind.MessageTooLarge =>
$"{verdict.FileName} would make this message too large ({AttachmentPolicy.FormatSize(verdict.SizeBytes)}; "
+ $"the limit is {AttachmentPolicy.FormatSize(verdict.LimitBytes)} per message).",

AttachmentRefusalKind.TooManyFiles =>
$"{verdict.FileName} was not attached: a message can carry at most {verdict.MaxFiles} files.",

AttachmentRefusalKind.UnsupportedType =>
verdict.FileName + " is a video, so it can't be attached. Save it on your computer and put its full path in your "
+ "message; " + agentName + " can open it from there.",

AttachmentRefusalKind.IsDirectory =>
"Folders can't be attached. Drop the files inside it.",

_ => ""
};
}
