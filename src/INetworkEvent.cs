using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// One server event: Game sets data from the message, then calls Execute.
	/// </summary>
	public interface INetworkEvent
	{
		Dictionary<string, object> data { get; set; }

		NetworkEventExecuteResult Execute();
	}
}
