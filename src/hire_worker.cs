/*
 * Time-delayed hiring tutorial that clears every window from the fullscreen stack when it
 * finishes.
 */
using UnityEngine;

namespace Bellanor
{ 
	public class hire_worker : TimeDelayTutorial
	{
		public hire_worker()
		{
			_tutorialName = "TutorialHireWorker";
		}

		protected override void OnFinishTutorial()
		{
			WindowManager.instance.stacksManager.fullscreenStack.RemoveAllWindow();
		}
	}
}
