using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TELTATRO.Agents.Client.Widget.Services
{
    /// <summary>
    /// An OPTIONAL CAPABILITY of a chat-API client engine: hands attachments to the server ahead of a send, as REFERENCES
    /// for the next turn. The widget's components (pasted images, the attach button) reach this ONLY through the engine the
    /// conversation already resolves as an <see cref="IAgentChatClient"/>. Discovery is structural: an engine offers the
    /// capability by implementing this interface.
    /// </summary>
    public interface IAttachmentReceivingChatClient
    {
        /// <summary>
        /// Stores the attachments for the next turn and returns their server-minted reference ids.
        /// </summary>
        Task<IReadOnlyList<string>> StoreAttachmentsForNextTurn(StoreAttachmentsRequest request, CancellationToken token);
    }
}
