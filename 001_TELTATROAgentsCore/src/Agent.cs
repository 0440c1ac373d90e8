using System;
using System.Text.Json.Serialization;

namespace TELTATRO.Agents.Core;

/// <summary>
/// An agent the server hosts, as <c>api/agents</c> lists it.
/// </summary>
public class Agent
{
	public Guid ID { get; set; }
	/// <summary>The agent's code, serialized as "code".</summary>
	[JsonPropertyName("code")]
	public string FriendlyID { get; set; } = "";
	public string Name { get; set; } = "";
	/// <summary>"active" by default; inactive agents are listed only on request.</summary>
	public string Status { get; set; } = "active";
}
