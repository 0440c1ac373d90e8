using System.Threading;
using System.Threading.Tasks;

namespace TELTATRO.Agents.Client.Widget.Services
{
    /// <summary>
    /// Seam for letting a user rename a conversation and for reading the title the user gave it;
    /// the client sends a custom title and clears it again on restore.
    /// </summary>
    public interface IRenamingChatClient
    {
        /// <summary>
        /// Null is a valid answer, distinct from an empty title; check CanRenameConversations
        /// before calling these members.
        /// </summary>
        Task<string?> UserTitleOf(string conversationID, CancellationToken ct = default);
        Task RenameConversation(string conversationID, string name, CancellationToken ct = default);
        Task RestoreAutomaticTitle(string conversationID, CancellationToken ct = default);

        /// <summary>
        /// Whether the implementor supports user titles.
        /// </summary>
        bool CanRenameConversations { get; }
    }
}
