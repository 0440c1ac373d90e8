using TELTATRO.Agents.Core;

namespace TELTATRO.Agents.Client.Widget.Attachments;

/// <summary>
/// Holds a panel's files in two stages. Uploads are keyed by id while their bytes arrive, and
/// staged files are ready to send. Problems collect user-facing messages until something clears
/// them.
/// </summary>
public sealed class ChatAttachmentIntake
{
    public AttachmentLimits Limits { get; set; } = AttachmentLimits.ApiPanel;
    public string AgentName { get; set; } = "The assistant";

    private readonly Dictionary<string, AttachmentUpload> _uploads = [];
    private readonly List<StagedAttachment> _staged = [];
    private readonly List<AttachmentProblem> _problems = [];

    public IReadOnlyList<StagedAttachment> Staged => _staged;

    public IReadOnlyCollection<AttachmentUpload> Uploads => _uploads.Values;

    public IReadOnlyList<AttachmentProblem> Problems => _problems;

    public bool IsUploading => _uploads.Count > 0;

    /// True when anything is staged or still uploading — that is what makes an empty Send
    /// worth allowing.
    public bool HasFiles => _staged.Count > 0 || _uploads.Count > 0;

    /// Drops the problems noted so far.
    public void ClearProblems() => _problems.Clear();

    /// Accepts a file off the client side before any of its bytes arrive. <paramref name="isFolder"/>
    /// is what the browser says a dropped folder was (null where the browser will not say).
    /// Returns the upload id to chunk bytes against, or an empty string when the file was refused.
    public string Begin(string fileName, string mediaType, long sizeBytes, string? previewUrl, bool? isFolder = null)
    {
        // Files still arriving count too, or a burst of drop events can sail past the cap.
        var verdict = AttachmentCheck.Check(Limits,
            _staged
                .Select(staged => new AttachmentCandidate(staged.FileName, staged.MediaType, staged.SizeBytes))
                .Concat(_uploads.Values.Select(upload => new AttachmentCandidate(
                    upload.FileName, upload.MediaType, upload.SizeBytes)))
                .ToList(),
            new AttachmentCandidate(fileName, mediaType ?? "", sizeBytes, isFolder));

        if (!verdict.IsAccepted)
        {
            // The refusal reason is kept beside its text so callers can tell refusals apart. No
            // upload is created for a refused file.
            _problems.Add(new AttachmentProblem(verdict.Refusal,
                AttachmentProblemText.For(verdict, AgentName)));
            return "";
        }

        // The id is a fresh GUID in "N" form (32 hex digits, no hyphens), so it can never be the
        // empty string that signals a refusal.
        var uploadID = Guid.NewGuid().ToString("N");
        _uploads[uploadID] = new AttachmentUpload
        {
            ID = uploadID,
            FileName = fileName,
            MediaType = mediaType ?? "",
            SizeBytes = sizeBytes,
            PreviewUrl = previewUrl
        };
        return uploadID;
    }

    /// Adds one chunk's bytes (base64, as it rode off the browser) to an upload in progress.
    /// Counts what actually arrived, so a file that lied about its size is caught before it is staged.
    public bool Append(string uploadID, int index, string chunk)
    {
        if (!_uploads.TryGetValue(uploadID, out var upload))
        {
            return false;
        }

        byte[] bytes;
        try
        {
            bytes = Convert.FromBase64String(chunk);
        }
        catch (FormatException)
        {
            // Like every FailUpload path, this returns true so the caller repaints to show the
            // problem. The upload is gone after this.
            return FailUpload(upload, upload.FileName + " could not be read. Try attaching it again.");
        }

        var percent = upload.Percent;
        // A chunk index sent twice replaces the earlier bytes. Its length is taken back out first,
        // so BytesReceived counts each index once.
        if (upload.Chunks.TryGetValue(index, out var earlier))
        {
            upload.BytesReceived -= earlier.Length;
        }
        upload.Chunks[index] = bytes;
        upload.BytesReceived += bytes.Length;

        // A file arriving longer than its declared size is given up on.
        if (upload.BytesReceived > upload.SizeBytes)
        {
            return FailUpload(upload, upload.FileName + " did not match its declared size. Try attaching it again.");
        }

        // The bar shows whole percents, so chunks that do not move it are recorded and no
        // repaint is asked for.
        return upload.Percent != percent;
    }

    /// Turns a finished upload's chunks into one staged file, or notes a problem when chunks
    /// went missing.
    public void Complete(string uploadID, int expectedChunks)
    {
        // Removing first means a second Complete for the same id, or one after Cancel, does
        // nothing.
        if (!_uploads.Remove(uploadID, out var upload))
        {
            return;
        }

        // The count is of distinct chunk indexes, since a repeated index overwrites. A shortfall
        // discards every byte received.
        if (upload.Chunks.Count != expectedChunks)
        {
            Fail($"Part of {upload.FileName} went missing on the way. Try attaching it again.");
            return;
        }

        // Append keeps BytesReceived equal to the sum of the chunk lengths, so the copies fill
        // this array exactly. Chunks of 3 and 2 bytes give a 5-byte array.
        var bytes = new byte[upload.BytesReceived];
        var offset = 0;
        foreach (var chunk in upload.Chunks.Values)
        {
            chunk.CopyTo(bytes, offset);
            offset += chunk.Length;
        }

        var mediaType = AttachmentPolicy.NormalizeMediaType(upload.FileName, upload.MediaType);
        _staged.Add(new StagedAttachment(
            Guid.NewGuid(),
            upload.FileName,
            mediaType,
            AttachmentPolicy.KindFor(mediaType),
            bytes,
            upload.PreviewUrl));
    }

    /// Whether the file behind this id is still on its way.
    public bool IsArriving(string uploadID) => _uploads.ContainsKey(uploadID);

    public AttachmentUpload? Upload(string uploadID) => _uploads.GetValueOrDefault(uploadID);

    /// Records how far along a file's bytes are. Returns whether the bar moved by a whole percent.
    public bool Progress(string uploadID, long bytesReceived)
    {
        if (!_uploads.TryGetValue(uploadID, out var upload))
        {
            return false;
        }

        var percent = upload.Percent;
        // Clamped to the size declared in Begin, so a report past the end never counts more bytes
        // than the file claimed.
        upload.BytesReceived = Math.Min(bytesReceived, upload.SizeBytes);
        return upload.Percent != percent;
    }

    /// Moves an upload along once its bytes have arrived, so the bar can say something different
    /// while those bytes are being transcribed.
    public bool Working(string uploadID, string status)
    {
        // An unknown id or an unchanged status returns false, so a repeated poll message asks for
        // no repaint.
        if (!_uploads.TryGetValue(uploadID, out var upload) || upload.Status == status)
        {
            return false;
        }
        upload.Status = status;
        return true;
    }

    /// Stages the files a finished upload turned into, as far as the file cap allows; each file
    /// over the cap is noted as a problem.
    public bool CompleteWith(string uploadID, IReadOnlyList<(string FileName, string MediaType, byte[] Bytes)> files)
    {
        if (!_uploads.Remove(uploadID, out var upload))
        {
            return false;
        }

        foreach (var (fileName, claimedType, bytes) in files)
        {
            // Other in-flight uploads still count against the cap, as in Begin. The upload being
            // completed was already removed, so it does not count against its own outputs. With
            // MaxFiles 5, 3 staged and 1 other upload, the transcript is staged (4 < 5) and the
            // frames image is refused (5 >= 5).
            if (_staged.Count + _uploads.Count >= Limits.MaxFiles)
            {
                Fail($"{fileName} was not attached: a message can carry at most {Limits.MaxFiles} files.");
            }
            else
            {
                var mediaType = AttachmentPolicy.NormalizeMediaType(fileName, claimedType);
                _staged.Add(new StagedAttachment(Guid.NewGuid(), fileName, mediaType, AttachmentPolicy.KindFor(mediaType), bytes, null));
            }
        }

        // The job finished, so its cancellation source is disposed rather than cancelled.
        upload.Stop.Dispose();
        return true;
    }

    /// Drops an upload partway through — the user pulled the file off before it finished — and
    /// cuts off its transfer worker.
    public void Cancel(string uploadID, string? message)
    {
        if (_uploads.Remove(uploadID, out var upload))
        {
            Stop(upload);
        }

        // A null message clears every problem, not only this file's. A message is recorded as a
        // new problem.
        if (message is null)
        {
            _problems.Clear();
        }
        else
        {
            Fail(message);
        }
    }

    /// A problem found after a file was accepted: the bytes turned out to be too many, or not to
    /// match what the browser declared.
    public void Fail(string message) => _problems.Add(new AttachmentProblem(default, message));

    /// Returns the index the file was staged at, or -1 if it was not staged.
    public int Remove(Guid id)
    {
        var index = _staged.FindIndex(staged => staged.ID == id);
        if (index < 0)
        {
            return -1;
        }

        // Every problem is cleared, since a count refusal may no longer hold once a file is gone.
        _staged.RemoveAt(index);
        _problems.Clear();
        return index;
    }

    /// Hands over what is staged and empties the panel; <see cref="Restore"/> puts it back.
    public IReadOnlyList<StagedAttachment> TakeStaged()
    {
        // Copied before clearing, so the returned list is not emptied along with the panel.
        var taken = _staged.ToList();
        _staged.Clear();
        _problems.Clear();
        return taken;
    }

    /// Puts back what a Send took, at the front, skipping any file that is already staged.
    public void Restore(IReadOnlyList<StagedAttachment> taken) =>
        _staged.InsertRange(0, taken.Where(file => _staged.All(existing => existing.ID != file.ID)).ToList());

    /// Clears staged and in-flight files and returns every preview URL the panel knew about —
    /// the caller owns revoking them, which needs a JS call this class can't make.
    public IReadOnlyList<string> Clear()
    {
        // Gathered before anything is cleared. OfType<string>() drops the uploads and files that
        // had no preview.
        var urls = _staged.Select(staged => staged.PreviewUrl)
            .Concat(_uploads.Values.Select(upload => upload.PreviewUrl))
            .OfType<string>()
            .ToList();

        _staged.Clear();
        foreach (var upload in _uploads.Values)
        {
            // Each in-flight worker is cancelled before the dictionary is emptied. Otherwise it
            // would keep running with no upload left to report to.
            Stop(upload);
        }
        _uploads.Clear();
        _problems.Clear();
        return urls;
    }

    private static void Stop(AttachmentUpload upload)
    {
        // The source may already be disposed by the time the panel is cleared; cancelling it
        // then throws, and there is nothing to do about that but not let it escape.
        try
        {
            upload.Stop.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// Gives up on an upload mid-flight: its bytes, its transfer worker, and nothing staged.
    private bool FailUpload(AttachmentUpload upload, string message)
    {
        _uploads.Remove(upload.ID);
        Stop(upload);
        Fail(message);
        return true;
    }
}
