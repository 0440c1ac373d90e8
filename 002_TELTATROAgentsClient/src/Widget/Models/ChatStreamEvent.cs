using System;

namespace TELTATRO.Agents.Client.Widget.Models;

/// <summary>
/// One event from the agents chat stream — stateless: the client
/// reconstructs the displayable message itself by accumulating these in
/// arrival order. Mutable for JSON deserialization; the client treats each
/// instance as immutable once received. Which fields are set depends on Type.
/// </summary>
public class ChatStreamEvent
{
	/// <summary>
	/// What kind of event this is.
	/// </summary>
	public ChatStreamEventType		Type		{get; set;}

	/// <summary>
	/// Optional pre-formatted display label (Type == ToolStart and Type == ToolExecuting).
	/// </summary>
	public string	Label		{get; set;}

	/// <summary>Model text fragment (Type == Text) or report data (Type == CARReportData).</summary>
	public string	Content		{get; set;} = "";

	/// <summary>Tool that emitted this event; null or empty when not known.</summary>
	public string	ToolName	{get; set;}

	/// <summary>Tool call success/failure — present on Type == ToolResult.</summary>
	public bool?	Success	{get; set;}

	/// <summary>Failure diagnostic (Type == Error); may be empty.</summary>
	public string	ErrorMessage	{get; set;}

	/// <summary>
	/// True when the failure represents a transient condition the client
	/// can recover from by replaying the request. Always false on
	/// non-Error events.
	/// </summary>
	public bool	IsRetryable	{get; set;}

	/// <summary>
	/// Optional container identifier (Type == Restart and Type == ContainerAction).
	/// </summary>
	public string Container {get; set;}

	/// <summary>
	/// Optional action echo (Type == ContainerAction).
	/// </summary>
	public string	Action	{get; set;}

	/// <summary>
	/// Tool-call iteration count — present on Type == Done, Type == Error
	/// and Type == Continue.
	/// </summary>
	public int?		Iterations	{get; set;}

	/// <summary>
	/// Model the upcoming iteration switches from (Type == ModelSwitch); null
	/// when not set.
	/// </summary>
	public string	From	{get; set;}

	/// <summary>
	/// Model the upcoming iteration switches to (Type == ModelSwitch); null
	/// when not set.
	/// </summary>
	public string	To	{get; set;}

	/// <summary>
	/// Optional trigger discriminator — present on Type == Continue,
	/// Type == Handoff and Type == AwaitingAdvisoryConsideration.
	/// </summary>
	public string	Reason	{get; set;}
}
