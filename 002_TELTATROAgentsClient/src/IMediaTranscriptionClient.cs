using TELTATRO.Agents.Core;

namespace TELTATRO.Agents.Client;

/// The panel's view of the transcript service: starting a job, checking on it and cancelling it.
public interface IMediaTranscriptionClient
{
    /// <summary>
    /// The returned job's ID is what GetTranscript and CancelTranscript take.
    /// </summary>
    Task<MediaTranscript> StartTranscript(Stream media, string fileName, string mediaType,
        CancellationToken ct = default);

    Task<MediaTranscript> GetTranscript(string jobID, CancellationToken ct = default);

    Task CancelTranscript(string jobID, CancellationToken ct = default);
}
