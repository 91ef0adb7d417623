namespace Bellanor
{
	/// <summary>
	/// Idles while the game is disconnected and moves to the keep-alive-on state as soon as any
	/// other disconnect mode is set.
	/// </summary>
	public class StateServerKeepAliveOff : State
	{
		protected override Result Update()
		{
			if(Game.instance.disconnectMode == Game.ServerDisconnectMode.DISCONNECTED)
			{
				return Result.Continue;	
			}
			return Result.TransitionTo<StateServerKeepAliveOn>();
		}
	}
}
