using System;

namespace TELTATRO.Agents.Client
{
	/// <summary>
	/// One frame of the streaming chat protocol: "text" deltas, a terminal "done" (carries the
	/// resolved conversation id), or a terminal "error".
	/// </summary>
	public sealed class ChatStreamChunk
	{
		/// <summary>
		/// One of "text", "done" or "error". Consumers should stop after a done or error frame.
		/// </summary>
		public string Type { get; set; } = "";
		public string? Text { get; set; }
		public string? ToolName { get; set; }
		public string? Message { get; set; }
		/// <summary>
		/// Set only on done frames. A new conversation learns its id here.
		/// </summary>
		public Guid? ConversationID { get; set; }
		public string? StopReason { get; set; }

		public static ChatStreamChunk TextDelta(string text) =>
			new ChatStreamChunk { Type = "text", Text = text };

		public static ChatStreamChunk Final(Guid conversationID, string? stopReason = null) =>
			new ChatStreamChunk { Type = "done", ConversationID = conversationID, StopReason = stopReason };

		public static ChatStreamChunk Failure(string message) =>
			new ChatStreamChunk { Type = "error", Message = message };
	}
}
