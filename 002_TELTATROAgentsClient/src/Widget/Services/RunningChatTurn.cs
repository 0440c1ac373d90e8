using System.Threading;
using System.Threading.Tasks;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// A turn's cancellation, and the signal that its run has ended. The two travel together because a new
/// conversation may only start once the old one's request is draining.
/// </summary>
internal sealed class RunningChatTurn
{
    private readonly CancellationTokenSource _cancellation;
    /// <summary>
    /// Awaiters of Ended resume off the thread running End, not inline inside RunTurn's finally.
    /// </summary>
    private readonly TaskCompletionSource _ended = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public RunningChatTurn(CancellationToken callerToken)
    {
        // Linked, so cancelling the caller's token also stops the turn.
        _cancellation = CancellationTokenSource.CreateLinkedTokenSource(callerToken);
    }

    public CancellationToken Token => _cancellation.Token;
    public Task Ended => _ended.Task;
    public void Cancel()
    {
        // After End has disposed the source, a late stop is a no-op.
        try { _cancellation.Cancel(); }
        catch (System.ObjectDisposedException) { }
    }

    /// <summary>Releases the cancellation and lets any waiter through, success or failure.</summary>
    public void End()
    {
        // TrySetResult, so a repeated End does not throw.
        _ended.TrySetResult();
        _cancellation.Dispose();
    }
}
