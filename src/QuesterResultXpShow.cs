/*
 * Shows a quester's XP view and then waits for its pop-in animation before going to
 * QuesterResultWaitForXp. At max level, the slider appears only if the hero has an unlock;
 * otherwise max-level text replaces it.
 */
using UnityEngine;

namespace Bellanor
{
	public class QuesterResultXpShow : QuesterResultState
	{

		public QuesterResultXpShow(){}

		protected override void TransitionIn(State previous)
		{
			base.TransitionIn(previous);

			if (Machine.Context.hero.Level == Machine.Context.hero.maxLevel) {
				if (Machine.Context.hero.unlock != null) {
					Machine.Context.xpSlider.gameObject.SetActive (true);
				} else {
					Machine.Context.maxLevelText.gameObject.SetActive (true);
				}
			} else {
				Machine.Context.xpSlider.gameObject.SetActive (true);
			}

			Machine.Context.shieldLevel.gameObject.SetActive (true);

			Machine.Context.SetBlueXpBar ();

			Machine.Context.statusPanel.gameObject.SetActive (false);

			Machine.Context.anim [Machine.Context.infoPopIn.name].speed = Machine.animationSpeed;
			Machine.Context.anim.Play (Machine.Context.infoPopIn.name, PlayMode.StopAll);

			// Jumping to the clip's end lets the first Update see no playing animation when
			// animations are skipped.
			if (Machine.Context.skipAllAnims) {
				Machine.Context.anim [Machine.Context.infoPopIn.name].time = Machine.Context.anim [Machine.Context.infoPopIn.name].length;
			}
		}

		protected override State.Result Update ()
		{
			// Checks Machine.anim, not the Context's animation that was started above.
			if (!Machine.anim.isPlaying) {
				return State.Result.TransitionTo<QuesterResultWaitForXp> ();
			} else {
				return State.Result.Continue;
			}
		}
	}
}
