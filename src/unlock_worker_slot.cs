/*
 * Allows hiring a worker while the tutorial runs. On finish it withdraws that, subtracts the fake
 * gem amount from the gems and allows paying with gems again.
 */
using UnityEngine;

namespace Bellanor
{
	public class unlock_worker_slot : TimeDelayTutorial
	{
		public unlock_worker_slot()
		{
			_tutorialName = "TutorialUnlockWorkerSlot";
		}

		protected override void OnStartTutorial()
		{
			Game.instance.user.ForceCanHireWorker = true;
		}

		protected override void OnFinishTutorial()
		{
			Game.instance.user.ForceCanHireWorker = false;
			Game.instance.user.Gems.value -= Game.instance.user.FakeGemAmount;
			Game.instance.user.ForceCannotPayWithGems = false;
		}
	}
}
