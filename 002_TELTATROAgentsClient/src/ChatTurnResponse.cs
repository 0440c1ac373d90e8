/*
 * Holds one chat turn's result. StreamChat yields Reply as a text chunk when it is non-empty, then
 * a final chunk with ConversationID and StopReason, which defaults to "end_turn".
 */
using System;

namespace TELTATRO.Agents.Client
{
	public class ChatTurnResponse
	{
		public Guid ConversationID { get; set; }
		public string AgentCode { get; set; } = "";
		public string AgentName { get; set; } = "";
		public string Reply { get; set; } = "";
		public string Model { get; set; } = "";
		public string Provider { get; set; } = "";
		public string StopReason { get; set; } = "end_turn";
		public int TokensIn { get; set; }
		public int TokensOut { get; set; }
		public int LatencyMs { get; set; }
		public int ToolCallCount { get; set; }
	}
}
