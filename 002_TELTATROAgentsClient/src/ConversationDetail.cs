/*
 * Pairs one Conversation with its Messages, which start as an empty list.
 */
using System.Collections.Generic;
using TELTATRO.Agents.Core;

namespace TELTATRO.Agents.Client
{
	public class ConversationDetail
	{
		public Conversation Conversation { get; set; } = null!;
		public List<Message> Messages { get; set; } = new List<Message>();
	}
}
