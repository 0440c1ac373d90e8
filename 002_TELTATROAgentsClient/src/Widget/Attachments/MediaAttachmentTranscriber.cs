using TELTATRO.Agents.Core;

namespace TELTATRO.Agents.Client.Widget.Attachments;

/// Sends an uploaded media file to the transcript service, watches the job, and stages the
/// files it makes in its place.
public sealed class MediaAttachmentTranscriber
{
    private readonly ChatAttachmentIntake _intake;
    private readonly IMediaTranscriptionClient _client;
    /// <summary>
    /// The intake keeps plain lists and dictionaries, so every change to it is posted through this
    /// dispatcher rather than made from the background loop.
    /// </summary>
    private readonly Func<Action, Task> _onDispatcher;
    private readonly TimeSpan _pollEvery;

    public MediaAttachmentTranscriber(ChatAttachmentIntake intake, IMediaTranscriptionClient client,
        Func<Action, Task> onDispatcher, TimeSpan? pollEvery = null)
    {
        _intake = intake;
        _client = client;
        _onDispatcher = onDispatcher;
        _pollEvery = pollEvery ?? TimeSpan.FromSeconds(2);
    }

    /// Spools and sends one uploaded file. Returns the job id once the service has started on it,
    /// or null when the file was given up on.
    public async Task<string?> Upload(string uploadID, Stream source, Action changed)
    {
        var upload = _intake.Upload(uploadID);
        if (upload is null)
        {
            return null;
        }

        var stop = upload.Stop.Token;
        // The upload id makes the name unique per upload. CreateNew makes a leftover file of the
        // same name fail the copy with an IOException rather than be overwritten.
        var temporary = Path.Combine(Path.GetTempPath(), "b3agents-" + uploadID + ".upload");

        try
        {
            // The file is copied to disk rather than read into memory; the bytes are only
            // needed once, to be streamed back out at the service.
            await using (var file = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write,
                FileShare.None, bufferSize: 65536, options: FileOptions.Asynchronous))
            {
                var buffer = new byte[65536];
                long received = 0;
                long reportedAt = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, stop)) > 0)
                {
                    await file.WriteAsync(buffer.AsMemory(0, read), stop);
                    received += read;

                    // A repaint per chunk would be far too many; whole megabytes are plenty
                    // for a bar.
                    if (received - reportedAt >= 1L << 20)
                    {
                        // 1L << 20 is 1,048,576 bytes, so a 10 MiB file posts about ten progress
                        // updates.
                        reportedAt = received;
                        // Copied to a local so the posted action reports this value, not whatever
                        // received has grown to by the time it runs.
                        var soFar = received;
                        await _onDispatcher(() =>
                        {
                            if (_intake.Progress(uploadID, soFar))
                            {
                                changed();
                            }
                        });
                    }
                }
            }

            await _onDispatcher(() =>
            {
                if (_intake.Working(uploadID, "Sending for a transcript…"))
                {
                    changed();
                }
            });

            // Reopened for reading only after the writer is disposed, so every byte is on disk
            // before the service reads it.
            await using var media = new FileStream(temporary, FileMode.Open, FileAccess.Read,
                FileShare.Read, bufferSize: 65536, options: FileOptions.Asynchronous);
            var job = await _client.StartTranscript(media, upload.FileName, upload.MediaType, stop);

            await _onDispatcher(() =>
            {
                if (_intake.Working(uploadID, "Making a transcript…"))
                {
                    changed();
                }
            });

            return job.ID;
        }
        catch (OperationCanceledException) when (stop.IsCancellationRequested)
        {
            return null;
        }
        catch (Exception exception) when (exception is InvalidOperationException or HttpRequestException
            or IOException or TaskCanceledException)
        {
            // An InvalidOperationException's message is shown to the user as it stands. Other
            // errors get a generic reason.
            await Fail(uploadID, upload.FileName, exception is InvalidOperationException
                ? exception.Message
                : "it could not be sent to the transcript service", changed);
            return null;
        }
        finally
        {
            // The temp file is deleted on every path. A failed delete is swallowed so it cannot
            // replace the result being returned.
            try
            {
                File.Delete(temporary);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    /// Polls the service at the configured interval until the job succeeds, fails, or the upload
    /// is cancelled.
    public async Task WaitForTranscript(string uploadID, string jobID, Action changed)
    {
        var upload = _intake.Upload(uploadID);
        if (upload is null)
        {
            return;
        }

        var stop = upload.Stop.Token;
        while (true)
        {
            try
            {
                // The delay comes first, so the first check happens one interval after the job
                // started.
                await Task.Delay(_pollEvery, stop);
                var job = await _client.GetTranscript(jobID, stop);

                if (job.Status == MediaTranscriptStatus.Succeeded)
                {
                    // The files are built before posting, so the dispatcher only has to stage
                    // them.
                    var files = FilesFor(upload.FileName, job);
                    await _onDispatcher(() =>
                    {
                        if (_intake.CompleteWith(uploadID, files))
                        {
                            changed();
                        }
                    });
                    return;
                }

                if (job.Status == MediaTranscriptStatus.Failed)
                {
                    await Fail(uploadID, upload.FileName, "the transcript service could not finish it", changed);
                    return;
                }

                // Only repaint when there is something new to say — this fires as often as the
                // service is polled.
                await _onDispatcher(() =>
                {
                    if (_intake.Working(uploadID,
                        string.IsNullOrWhiteSpace(job.Progress) ? "Making a transcript…" : job.Progress + "…"))
                    {
                        changed();
                    }
                });
            }
            catch (OperationCanceledException) when (stop.IsCancellationRequested)
            {
                // Cancelling the file cancels the job; this caller says nothing — Cancel already
                // owns what the user sees.
                await CancelQuietly(jobID);
                return;
            }
            catch (Exception exception) when (exception is InvalidOperationException or HttpRequestException
                or IOException or TaskCanceledException)
            {
                // A poll that cannot be made yet is not a failed job; the next one may reach the
                // service. Only a failure the service reported ends the wait.
            }
        }
    }

    /// The files a finished job turns the media file into: a markdown transcript and, when the
    /// job returned one, a JPEG of frames.
    public static List<(string FileName, string MediaType, byte[] Bytes)> FilesFor(
        string mediaFileName, MediaTranscript job)
    {
        var files = new List<(string FileName, string MediaType, byte[] Bytes)>
        {
            (
                MediaTranscript.TranscriptFileName(mediaFileName),
                "text/markdown",
                System.Text.Encoding.UTF8.GetBytes(job.Transcript ?? "")
            )
        };

        if (!string.IsNullOrEmpty(job.FramesJpegBase64))
        {
            files.Add((
                MediaTranscript.FramesFileName(mediaFileName),
                "image/jpeg",
                Convert.FromBase64String(job.FramesJpegBase64)
            ));
        }

        return files;
    }

    private Task Fail(string uploadID, string fileName, string reason, Action changed) =>
        _onDispatcher(() =>
        {
            // If Cancel or Clear already removed the upload, nothing is added. A file the user
            // pulled off gets no failure message.
            if (!_intake.IsArriving(uploadID))
            {
                return;
            }
            _intake.Cancel(uploadID, $"{fileName} couldn't be turned into a transcript: {reason}.");
            changed();
        });

    private async Task CancelQuietly(string jobID)
    {
        try
        {
            // No token is passed, because the upload's own token is already cancelled by the time
            // this runs.
            await _client.CancelTranscript(jobID);
        }
        catch (Exception)
        {
            // Nobody is left to ask.
        }
    }
}
