using System.Threading;
using System.Threading.Tasks;

namespace TELTATRO.Agents.Client.Widget.Services
{
    /// <summary>
    /// A chat engine that can cancel its in-flight turn on the SERVER. Optional, like
    /// <see cref="IAttachmentReceivingChatClient"/> — the composer's stop button calls it
    /// only when the resolved client offers it, otherwise it cancels the stream client-side.
    /// </summary>
    public interface IStoppableChatClient
    {
        /// <summary>
        /// Returns no result, so the caller cannot learn from it whether a turn was actually
        /// running.
        /// </summary>
        Task StopCurrentTurn(CancellationToken cancellationToken = default);
    }
}
