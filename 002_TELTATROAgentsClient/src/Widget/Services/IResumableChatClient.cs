using System.Threading.Channels;
using TELTATRO.Agents.Client.Widget.Models;

namespace TELTATRO.Agents.Client.Widget.Services
{
    /// <summary>
    /// A chat engine that can hand the widget an ALREADY-RUNNING turn to resume. The widget's conversation layer
    /// binds its stream consumer to the returned reader, behind the SAME control the embedder already holds — the
    /// sender and every composer button act on the turn exactly as if the send had started it here. Null when no
    /// turn is running; a take is once: the slot empties as the turn is handed off.
    /// </summary>
    public interface IResumableChatClient
    {
        /// <summary>The running turn's event reader (takes it — the slot empties), or null when no turn is running.</summary>
        ChannelReader<ChatStreamEvent>? TakeRunningTurn();
    }
}
