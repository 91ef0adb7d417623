namespace Bellanor
{
	/// <summary>
	/// What an event's Execute asks of the receive loop: Continue keeps a sequential event at the
	/// head of the queue for the next frame, Stop finishes it.
	/// </summary>
	public enum NetworkEventExecuteResult
	{
		Continue,
		Stop
	}
}
