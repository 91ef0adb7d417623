/*
 * A sequential event that writes the final Elo and season number to the user. It then shows the
 * honor-changed popup at once or, while start-up is unfinished, parks itself on the start-up
 * manager. The popup state stops only once no UI layer is open.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class PvpSeasonEndEvent : SequentialNetworkEvent
    {
		#region NetworkEventAttributes
		[NetworkEventAttributeAlias("elo")]
		public long elo;

		[NetworkEventAttributeAlias("season")]
		public long season;
		#endregion

		#region Behaviour
		protected override void Init()
		{
			base.Init();
			// These writes happen in both branches, before any popup is shown.
			Game.instance.user.PvPElo.Set(elo);
			Game.instance.user.PvPSeason.Set(season);

			if (Game.instance.startUpManager.isFinished)
			{
				gameMachine.TransitionTo(new Popup(this));
			}
			else
			{
				Game.instance.startUpManager.seasonEndEvent = this;
			}
		}

		public class Popup : State
		{
			PvpSeasonEndEvent _evt;

			public Popup(PvpSeasonEndEvent evt)
			{
				_evt = evt;
			}

			protected override void TransitionIn(State previous)
			{
				base.TransitionIn(previous);

				var popup = Control.Clone(WindowManager.instance.PopupsControls.pvpHonorChangedPrefab);
				// The popup gets the event as its data so it can read elo and season.
				popup.data = _evt;
				WindowManager.instance.SetPopupWindow(popup, false, false);
			}

			protected override Result Update()
			{
				if (WindowManager.instance.currentLayer == WindowStacksManager.UILayer.None)
				{
					return Result.Stop;
				}

				return Result.Continue;
			}
		}
		#endregion
	}
}
