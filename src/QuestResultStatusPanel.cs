/*
 * Moves a quester result from the XP view to the status panel. It hides the XP widgets and, unless
 * the roll reward was already shown, plays the reward pop-in. It leaves on its first Update.
 */
using UnityEngine;

namespace Bellanor
{
	public class QuestResultStatusPanel : QuesterResultState
	{
		public QuestResultStatusPanel(){}

		protected override void TransitionIn(State previous)
		{
			base.TransitionIn(previous);

			Machine.Context.xpSlider.gameObject.SetActive (false);

			Machine.Context.shieldLevel.gameObject.SetActive (false);

			Machine.Context.maxLevelText.gameObject.SetActive (false);

			Machine.Context.statusPanel.gameObject.SetActive (true);

			if (!Machine.Context.hasShownRollReward) {
				Machine.Context.canAnimLoot = true;
				Machine.Context.anim [Machine.Context.rewardPopIn.name].speed = Machine.animationSpeed;
				// StopAll ends any running clip before this one starts.
				Machine.Context.anim.Play (Machine.Context.rewardPopIn.name, PlayMode.StopAll);

				if (Machine.Context.skipAllAnims) {
					// Setting time to the clip length makes the pop-in finish at once when all
					// animations are skipped.
					Machine.Context.anim [Machine.Context.rewardPopIn.name].time = Machine.Context.anim [Machine.Context.rewardPopIn.name].length;
				}
			}
		}

		protected override State.Result Update ()
		{
			// Leaves right away without waiting for the pop-in, which keeps playing.
			return State.Result.TransitionTo<QuesterResultIdle> ();
		}
	}
}
