using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using TELTATRO.Agents.Client.Widget.Models;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Wraps the stream pump's write channel so pump output stops flowing to the
/// UI the moment the chat screen is no longer on screen. Writes made while
/// off screen are accepted and dropped rather than forwarded; waiting and
/// completion are always passed through to the inner writer.
/// </summary>
internal sealed class ScreenBoundChannelWriter : ChannelWriter<ChatStreamEvent>
{
	public ScreenBoundChannelWriter(
			ChannelWriter<ChatStreamEvent> inner,
			Func<bool>                     isOnScreen)
	{
		_inner = inner;
		_isOnScreen = isOnScreen;
	}

	private readonly ChannelWriter<ChatStreamEvent> _inner;
	private readonly Func<bool>                     _isOnScreen;

	/// <summary>Latched on the first Error-type write, on screen or off — RunTurn's backstop check reads this instead of the channel's own (screen-gated) reader.</summary>
	public bool SawError
	{
		get;
		private set;
	}

	/// <inheritdoc />
	public override bool TryWrite(ChatStreamEvent item)
	{
		// The error is noted before the screen check, so SawError latches even when the write
		// itself is dropped.
		NoteError(item);
		// Off screen this returns true, so the pump treats a dropped event as written and keeps
		// going rather than seeing a full channel. On screen, the inner writer's result passes
		// through unchanged.
		return !_isOnScreen() || _inner.TryWrite(item);
	}

	/// <inheritdoc />
	public override ValueTask<bool> WaitToWriteAsync(CancellationToken cancellationToken = default)
		=> _inner.WaitToWriteAsync(cancellationToken);

	/// <inheritdoc />
	public override ValueTask WriteAsync(ChatStreamEvent item, CancellationToken cancellationToken = default)
	{
		NoteError(item);
		// Off screen the write completes at once and never waits for channel capacity.
		return _isOnScreen() ? _inner.WriteAsync(item, cancellationToken) : ValueTask.CompletedTask;
	}

	/// <inheritdoc />
	public override bool TryComplete(Exception? error = null)
		=> _inner.TryComplete(error);

	private void NoteError(ChatStreamEvent item)
	{
		// Only ever set to true, never cleared.
		if (item.Type == ChatStreamEventType.Error) SawError = true;
	}
}
