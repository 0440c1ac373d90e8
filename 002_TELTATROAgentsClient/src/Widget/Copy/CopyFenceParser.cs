using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTATRO.Agents.Client.Widget.Copy;

// Splits model output into copy blocks the user can paste elsewhere and normal prose.
//
// Models are told to wrap ready-to-use material in a fence the user sees and can
// copy on its own. A single opening fence can carry a short display title, but
// the title is not pasted. Parsing is deliberately strict:
//
//   - only ":::copy" opens a block;
//   - the close is a line of exactly ":::";
//   - fences already present inside normal Markdown are left alone.
//
// Any doubt is resolved toward "normal Markdown". A copy button is only offered for
// markup from the model, so its pasted bytes are its text, unchanged. This must never
// guess what the user meant.
public static class CopyFenceParser
{
const string OpenBare = ":::copy";
const string OpenWithTitle = ":::copy ";
const string Close = ":::";

// Parses one assistant message. An unclosed block runs to the end of the text, so a
// response cut off mid-stream still shows its draft rather than vanishing.
public static IReadOnlyList<CopySegment> Parse(string? text)
{
var segments = new List<CopySegment>();
if (string.IsNullOrEmpty(text))
return segments;

// CRLF is replaced before lone CR so each break yields exactly one line; in the other order a CRLF
// would become two.
var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
var prose = new List<string>();
var inFence = false;

for (var i = 0; i < lines.Length; i++)
{
var line = lines[i];
var trimmed = line.Trim();

// A copy marker inside a code fence stays verbatim. An indented fence line still
// opens or closes a code fence.
if (trimmed.StartsWith("```") || trimmed.StartsWith("~~~"))
{
inFence = !inFence;
prose.Add(line);
continue;
}

if (!inFence && IsOpenMarker(trimmed, out var title))
{
var body = new List<string>();
var j = i + 1;
var closed = false;
// This scan ignores code fences, so the first line that is exactly ":::" after trimming ends the
// block, even inside a code fence in the body.
for (; j < lines.Length; j++)
{
if (lines[j].Trim() == Close)
{
closed = true;
break;
}
body.Add(lines[j]);
}

var content = TrimBlankEdges(body);
// An empty or all-blank block is dropped with its markers. The prose on either side is not
// flushed, so it joins into one segment.
if (content.Length > 0)
{
FlushProse(segments, prose);
segments.Add(new CopySegment(true, content,
string.IsNullOrWhiteSpace(title) ? null : title.Trim()));
}
// After a close, the loop's increment steps past the ":::" line. An unclosed block consumes every
// remaining line.
i = closed ? j : lines.Length;
continue;
}

prose.Add(line);
}

FlushProse(segments, prose);
return segments;
}

// Recognised only when the fence line is exactly the marker, or the marker followed by a
// title. ":::copyright" and similar stay prose.
static bool IsOpenMarker(string trimmedLine, out string title)
{
title = "";
// Matching ignores case, so ":::COPY" also opens a block.
if (string.Equals(trimmedLine, OpenBare, StringComparison.OrdinalIgnoreCase))
return true;
if (!trimmedLine.StartsWith(OpenWithTitle, StringComparison.OrdinalIgnoreCase))
return false;
// The line is already trimmed. A title of only spaces becomes a null Title when the segment is
// built.
title = trimmedLine[OpenWithTitle.Length..];
return true;
}

static void FlushProse(List<CopySegment> segments, List<string> prose)
{
if (prose.Count == 0)
return;
// Trim drops blank lines at both ends and also the first line's leading indentation. Inner lines
// keep theirs.
var joined = string.Join("\n", prose).Trim();
prose.Clear();
if (joined.Length > 0)
segments.Add(new CopySegment(false, joined, null));
}

static string TrimBlankEdges(List<string> lines)
{
var start = 0;
var end = lines.Count;
while (start < end && string.IsNullOrWhiteSpace(lines[start])) start++;
while (end > start && string.IsNullOrWhiteSpace(lines[end - 1])) end--;
// Only blank lines at the ends go. ["", "a", " ", "b", ""] gives "a\n \nb".
return start < end ? string.Join("\n", lines.GetRange(start, end - start)) : "";
}
}

/// <summary>
/// Title is only ever non-null on copy segments.
/// </summary>
public sealed record CopySegment(bool IsCopy, string Text, string? Title);
