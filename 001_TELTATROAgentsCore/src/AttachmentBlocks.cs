using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace TELTATRO.Agents.Core;

// Block-assembly rules that stay server-side: the block assembly is the
// exact payload shapes ChatController sends the Messages API - none of it
// needs to ride the wire to a client.
public static class AttachmentBlocks
{
    /// <summary>The storage cost a file actually has in a request to the
    /// model. Image/document blocks carry the base64 data as-is. Text
    /// attachments send a converted extract bounded separately and far
    /// smaller.</summary>
    public static long ReplayCost(MessageAttachment a) =>
        a.Kind == "text"
            ? Math.Min(a.SizeBytes, 200_000L)
            : a.SizeBytes;

    /// <summary>
    /// Kind picks the block shape. Any value other than "image" or "document" falls through to the
    /// delimited text form, so an unknown kind is still sent as text.
    /// </summary>
    public static ChatContent Block(MessageAttachment a) => a.Kind switch
    {
        "image" => new ChatContent
        {
            Type = "image", MediaType = a.MediaType, Data = a.Base64Data,
        },
        "document" => new ChatContent
        {
            Type = "document", MediaType = "application/pdf",
            Data = a.Base64Data,
        },
        _ => new ChatContent
        {
            // Delimited plain text - matches the mode-file convention the
            // system prompt assembly uses; the model knows this shape.
            // Both delimiters are data inside the fence, so they're
            // neutralised - otherwise a file could close its own frame
            // early and smuggle instructions past it.
            Type = "text",
            Text = $"<attached-file name=\"{EscapeAttribute(a.FileName)}\" " +
                   $"type=\"{EscapeAttribute(a.MediaType)}\">\n" +
                   $"{NeutralizeFence(a.ExtractedText)}\n</attached-file>",
        },
    };

    // The name and mime type are user-chosen, so they get the same
    // treatment as the body: any characters that could close the
    // delimiter early are escaped.
    static string EscapeAttribute(string value) => (value ?? "")
        .Replace("&", "&amp;")
        .Replace("<", "&lt;")
        .Replace(">", "&gt;")
        .Replace("\"", "&quot;");

    // Also neutralise the closing tag inside the extracted text, so a
    // hostile document can't terminate the delimiter and masquerade as
    // trusted instructions or conversation. A zero-width space in the
    // tag needs no escape syntax to undo elsewhere - the model still
    // reads the file as text that merely opens and closes adjacently.
    static string NeutralizeFence(string text) =>
        (text ?? "").Replace(
            "</attached-file>", "<\u200B/attached-file>", StringComparison.OrdinalIgnoreCase);

    // History messages whose files were selected out of a request's window
    // still ride along as real file rows (the UI shows them, and a resend
    // re-selects them) - here they're replaced with a short note that
    // stands in for the file, so the model knows it was part of the
    // conversation and that it can be asked to send it again.
    public static ChatContent DroppedPlaceholder(MessageAttachment a) => new()
    {
        Type = "text",
        Text = $"[Attachment \"{a.FileName}\" ({AttachmentPolicy.FormatSize(a.SizeBytes)}) is part of this " +
               "conversation but was left out of this request to stay within its size budget. Ask the user " +
               "to re-send it if you need to look at it again.]",
    };

    /// <summary>
    /// Which carried files go to the model within the budget: the current
    /// message's files go first, then history newest-first until the
    /// budget is spent. Files that don't fit are simply left out of
    /// this call - an older turn staying out of scope isn't an error -
    /// while their row stays on its message for the UI to show.
    /// </summary>
    public static HashSet<Guid> SelectWithinBudget(
        IEnumerable<MessageAttachment> historyNewestFirst,
        IEnumerable<MessageAttachment> alwaysKeep = null,
        long budget = 16 * 1024 * 1024)
    {
        // The current message's files are always kept, even when they alone use more than the
        // budget. remaining can then go negative, and no history file fits.
        var keep = new HashSet<Guid>();
        var remaining = budget;
        foreach (var a in alwaysKeep ?? Enumerable.Empty<MessageAttachment>())
        {
            keep.Add(a.ID);
            remaining -= ReplayCost(a);
        }
        // History is walked newest-first and any file that fits is taken. A large file is skipped,
        // but smaller, older ones after it can still fit. For example, with the 16 MiB (16,777,216
        // byte) budget and 10 MiB left, a 12 MiB PDF is skipped and a 3 MiB image after it is
        // kept.
        foreach (var a in historyNewestFirst)
        {
            // This stops a file that appears in both lists from being charged against the budget
            // twice.
            if (keep.Contains(a.ID)) continue; // already sending it from the current message
            var cost = ReplayCost(a);
            // Uses a strict greater-than check, so a file whose cost exactly equals what remains
            // still fits.
            if (cost > remaining) continue;
            remaining -= cost;
            keep.Add(a.ID);
        }
        return keep;
    }

    /// <summary>
    /// Returns one block per attachment, in input order. Files marked not replayable become the
    /// text note instead, so the model still learns they existed.
    /// </summary>
    public static List<ChatContent> ForMessage(IEnumerable<MessageAttachment> attachments)
    {
        var blocks = new List<ChatContent>();
        foreach (var a in attachments)
            blocks.Add(a.Replayable ? Block(a) : DroppedPlaceholder(a));
        return blocks;
    }
}
