using System;
using System.Collections.Generic;

namespace TELTATRO.Agents.Client.Widget.Models;

/// <summary>
/// One message of a conversation as shown in the chat panel.
/// </summary>
public class ChatMessage
{
	/// <summary>Optional provenance line; null on most messages.</summary>
	public ChatMessageFrom From {get; set;}

	/// <summary>Who wrote the message, e.g. the user or the assistant.</summary>
	public string Role {get; set;} = "";

	/// <summary>The message body.</summary>
	public string Content {get; set;} = "";

	/// <summary>Names of the files attached to the message.</summary>
	public IReadOnlyList<string> AttachedFiles {get; set;} = Array.Empty<string>();
}
