namespace TELTATRO.Agents.Client.Widget.Models;

/// <summary>
/// One inline piece of an assistant message, rendered in order: a prose
/// markdown segment or a status bullet. A message is an ordered list of
/// these.
/// </summary>
public sealed class ChatMessagePart
{
	/// <summary>
	/// Kind has no setter, so a part that needs a different kind is replaced, not edited. IsLive
	/// and IsRetryable are init-only and fixed at creation. Text and IsRecovered stay settable
	/// afterwards.
	/// </summary>
	public ChatMessagePart(ChatMessagePartKind kind, string text)
	{
		Kind = kind;
		Text = text;
	}

	/// <summary>
	/// What this part is — markdown prose or a status bullet. Fixed at
	/// construction: a part never changes kind while it is the same part.
	/// </summary>
	public ChatMessagePartKind Kind {get;}

	/// <summary>
	/// The part's content. Mutable because a markdown part grows as stream
	/// events arrive while it is <see cref="IsLive"/>.
	/// </summary>
	public string Text {get; set;}

	/// <summary>
	/// True while the part is still receiving streamed content.
	/// </summary>
	public bool IsLive {get; init;}

	/// <summary>
	/// True when the part's content was restored after a broken stream
	/// rather than streamed live.
	/// </summary>
	public bool IsRecovered {get; set;}

	/// <summary>
	/// True when the failure this part reports can be retried.
	/// </summary>
	public bool IsRetryable {get; init;}
}
