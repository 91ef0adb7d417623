/*
 * A sequential event that refreshes the user's daily goal from the payload. When the goal's uid
 * comes back null or empty, it enters a popup state that waits for every UI layer to close and
 * then shows the daily fragment popup once.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class DailyGoalUpdateEvent : SequentialNetworkEvent
    {
		protected override void Init()
		{
			base.Init();

			Game.instance.user.dailyGoal.UpdateFrom(data);

			if (string.IsNullOrEmpty(Game.instance.user.dailyGoal.uid))
			{
				gameMachine.TransitionTo<Popup>();
			}
		}

		private class Popup : State
		{
			protected override Result Update()
			{
				if (WindowManager.instance.currentLayer == WindowStacksManager.UILayer.None)
				{
					// The popup opens only when no layer is open, and returning Stop ends the
					// state, so it shows just once.
					PopupUtils.DailyFragmentPopup(false);
					return Result.Stop;
				}

				return Result.Continue;
			}
		}
	}
}
