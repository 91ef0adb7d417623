/*
 * Handles a daily gems grant as a sequential event. Init lowers the user's dailyGems counter by
 * the granted amount and moves the game machine into a state that shows the daily gems popup until
 * the player closes it.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class DailyGemsEvent : SequentialNetworkEvent
	{
		[NetworkEventAttributeAlias("gems")]
		public long gems;

		public DailyGemsEvent()
		{
		}

		protected override void Init()
		{
			base.Init ();
			Game.instance.user.dailyGems.Set(Game.instance.user.dailyGems - gems);
			gameMachine.TransitionTo(new DailyGemsEventState(gems));
		}
		
		public class DailyGemsEventState : State
		{
			bool _exitPopup;
			long _gems;
			DailyGemsPopupControl pop;
			
			public DailyGemsEventState(long gems)
			{
				_gems = gems;
			}
			
			protected override void TransitionIn (State previous)
			{
				base.TransitionIn (previous);
				pop = Control.Clone(WindowManager.instance.PopupsControls.DailyGemsPopupControl);
				pop.Init(_gems, delegate {
					_exitPopup = true;
				});
				WindowManager.instance.SetPopupWindow(pop, false, false);
			}
			
			/// <summary>
			/// Update keeps returning Continue until the popup's callback sets _exitPopup, then
			/// returns Stop.
			/// </summary>
			protected override Result Update ()
			{
				if (_exitPopup)
					return Result.Stop;
				return Result.Continue;
			}
			
			protected override void TransitionOut (State next)
			{
				base.TransitionOut (next);
			}
		}
	}
}
