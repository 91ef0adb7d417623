using System;

namespace Bellanor
{
	/// <summary>
	/// Sends a keep-alive every five minutes while connected, the first one five minutes after
	/// entry. On disconnection it hands over to the off state, which returns here on reconnection
	/// and so restarts the timer.
	/// </summary>
	public class StateServerKeepAliveOn : State
	{
		private DateTime _checkAt;
		
		protected override void TransitionIn(State previous)
		{
			base.TransitionIn(previous);
			SetCheckTime();
		}
		
		protected override Result Update()
		{
            if (Game.instance.disconnectMode != Game.ServerDisconnectMode.DISCONNECTED)
            {
                // Time is checked only on each Update, so a keep-alive goes out at the first
                // update after each deadline. Example: entered at time t, sends fall due at t+5
                // min, then about t+10 min.
                if (_checkAt <= DateTime.Now)
                {
                    Game.instance.KeepAlive();
                    SetCheckTime();
                }
            }
            else
            {
                return Result.TransitionTo<StateServerKeepAliveOff>();
			}
			
			return Result.Continue;
		}
		
		private void SetCheckTime()
		{
			_checkAt = DateTime.Now.AddMinutes(5);
		}
	}
}
