using System;

namespace TELTATRO.Agents.Client.Widget.Models;

/// <summary>
/// Discriminator for <see cref="ChatStreamEvent"/>'s kind of event — stream
/// lifecycle markers, model response text, and tool call progress,
/// never persisted conversation history
/// (<see cref="ChatMessage"/> is the persisted-conversation counterpart).
/// </summary>
public enum ChatStreamEventType
{
	/// <summary>Stream opened — carries <see cref="ChatStreamEvent.Action"/> and <see cref="ChatStreamEvent.Container"/>.</summary>
	Start,

	/// <summary>Server-side liveness keepalive; carries nothing.</summary>
	Heartbeat,

	/// <summary>Model response text — carries <see cref="ChatStreamEvent.Content"/>.</summary>
	Content,

	/// <summary>Start of an advisory answer slice — carries <see cref="ChatStreamEvent.Content"/>; not shown in the chat bubble.</summary>
	ReasonOut,

	/// <summary>A fragment of an advisory answer slice; not shown in the chat bubble.</summary>
	ReasonStep,

	/// <summary>End of an advisory answer slice — carries <see cref="ChatStreamEvent.Content"/>; not shown in the chat bubble.</summary>
	ReasonIn,

	/// <summary>A tool call is starting — carries <see cref="ChatStreamEvent.ToolName"/>.</summary>
	ToolStart,

	/// <summary>A fragment of a tool call's arguments — carries <see cref="ChatStreamEvent.Content"/>.</summary>
	ToolArgs,

	/// <summary>A tool call has ended — carries <see cref="ChatStreamEvent.ToolName"/> and
	/// <see cref="ChatStreamEvent.Success"/>.</summary>
	ToolEnd,

	/// <summary>A fragment of a tool call's result.</summary>
	ToolResult,

	/// <summary>A tool call's result is complete — carries
	/// <see cref="ChatStreamEvent.Success"/>.</summary>
	ToolOut,

	/// <summary>Stream complete — carries optional <see cref="ChatStreamEvent.Iterations"/> total.</summary>
	Done,

	/// <summary>Stream failed — carries <see cref="ChatStreamEvent.ErrorMessage"/>, possibly empty.</summary>
	Error,

	/// <summary>
	/// Another model-request iteration is about to run — carries
	/// <see cref="ChatStreamEvent.Iterations"/>, <see cref="ChatStreamEvent.From"/>,
	/// and <see cref="ChatStreamEvent.To"/>.
	/// </summary>
	Continue,

	/// <summary>
	/// A pending advisory handoff is under way — carries
	/// <see cref="ChatStreamEvent.Reason"/>.
	/// </summary>
	Handoff,

	/// <summary>
	/// The stream is waiting for an advisory consideration — carries
	/// <see cref="ChatStreamEvent.Reason"/>.
	/// </summary>
	AwaitingAdvisoryConsideration,

	/// <summary>
	/// The stream is complete and nothing further is left to wait for.
	/// </summary>
	DoneSettle,
}

/// <summary>
/// One event from the agents chat stream — stateless: the client
/// reconstructs the displayable message itself by accumulating these in
/// arrival order. Mutable for JSON deserialization; the client treats each
/// instance as immutable once received.
/// </summary>
public class ChatStreamEvent
{
	/// <summary>
	/// What kind of event this is.
	/// </summary>
	public ChatStreamEventType		Type		{get; set;}

	/// <summary>
	/// Optional pre-formatted display label (Type == Start).
	/// </summary>
	public string	Label		{get; set;}

	/// <summary>Model text fragment (Type == Content) or tool call argument fragment (ToolArgs).</summary>
	public string	Content		{get; set;} = "";

	/// <summary>Tool that emitted this event; null or empty when not known.</summary>
	public string	ToolName	{get; set;}

	/// <summary>Tool call success/failure — present on Type == ToolEnd and Type == ToolOut.</summary>
	public System.Nullable<bool>	Success	{get; set;}

	/// <summary>Failure diagnostic (Type == Error); may be empty.</summary>
	public string	ErrorMessage	{get; set;}

	/// <summary>
	/// True when the failure represents a transient condition the client
	/// can recover from by replaying the request. Always false on
	/// non-Error events.
	/// </summary>
	public bool	IsRetryable	{get; set;}

	/// <summary>
	/// Optional container identifier (Type == Start).
	/// </summary>
	public string Container {get; set;}

	/// <summary>
	/// Optional action echo (Type == Start).
	/// </summary>
	public string	Action	{get; set;}

	/// <summary>
	/// Tool-call iteration count — present on Type == Done, Type == Error
	/// and Type == Continue.
	/// </summary>
	public System.Nullable<int>		Iterations	{get; set;}

	/// <summary>
	/// Model the upcoming iteration switches from (Type == Continue); null
	/// when not set.
	/// </summary>
	public string	From	{get; set;}

	/// <summary>
	/// Model the upcoming iteration switches to (Type == Continue); null
	/// when not set.
	/// </summary>
	public string	To	{get; set;}

	/// <summary>
	/// Optional trigger discriminator — present on Type == Continue,
	/// Type == Handoff and Type == AwaitingAdvisoryConsideration.
	/// </summary>
	public string	Reason	{get; set;}
}
