/*
 * Applies the player's new xp and level. When levelDelta is positive, it logs analytics and moves
 * the game machine into LevelUpState. That state plays the achievement sound, shows the level-up
 * popup full screen and stops once the popup's callback fires.
 */
using System;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class XpChangeEvent : SequentialNetworkEvent
	{
		/** Auto-added by Codegen - START **/
		[NetworkEventAttributeAlias("xp")]
		public long xp;
		[NetworkEventAttributeAlias("level")]
		public long level;
		[NetworkEventAttributeAlias("levelDelta")]
		public long levelDelta;
		/** Auto-added by Codegen - END **/

		public XpChangeEvent()
		{
		}

		protected override void Init ()
		{
			base.Init ();
			Game.instance.user.Xp.Set(this.xp);
			Game.instance.user.Level.Set(this.level);

			// A zero or negative levelDelta only sets the values, with no popup.
			if (levelDelta > 0)
			{
				// level Up!
				Analytics.LogEvent(String.Format("Player:LevelUp:{0}", this.level));
				gameMachine.TransitionTo<LevelUpState>();
			}
		}

		public class LevelUpState : State
		{
			private bool _exitPopup;

			public LevelUpState()
			{
			}
			
			protected override void TransitionIn(State previous)
			{
				base.TransitionIn(previous);
				PlayerLevelUpPopupControl playerLvl = Control.Clone<PlayerLevelUpPopupControl> (WindowManager.instance.PopupsControls.playerLevelUpPopupControl);
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_AchievementUnlock);
				// The handler is added with +=, so the popup's other callbacks stay in place.
				playerLvl.callback += () => { _exitPopup = true; };
				WindowManager.instance.SetFullScreenWindow (playerLvl, false);
			}
			
			/// <summary>
			/// Polled by the game machine. It continues until the popup callback sets _exitPopup.
			/// </summary>
			protected override Result Update()
			{
				if (_exitPopup)
				{
					return Result.Stop;
				} 
				return Result.Continue;
			}
		}
	}
}
