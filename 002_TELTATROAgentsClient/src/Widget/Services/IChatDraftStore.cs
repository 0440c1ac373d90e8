namespace TELTATRO.Agents.Client.Widget.Services
{
    /// <summary>
    /// Seam for remembering an unsent composer draft per conversation.
    /// </summary>
    public interface IChatDraftStore
    {
        /// <summary>The remembered draft for this conversation, or null when there is none.</summary>
        string? Get(string draftKey);

        /// <summary>Remembers the draft typed so far.</summary>
        void Set(string draftKey, string text);
    }
}
