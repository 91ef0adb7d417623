/*
 * Waits each frame until Machine.transitionToStatus becomes true, then moves to
 * QuesterResultStatus.
 */
using UnityEngine;

namespace Bellanor
{
	public class QuestResultWaitForStatus : QuesterResultState 
	{
		public QuestResultWaitForStatus(){}

		protected override State.Result Update()
		{
			if (Machine.transitionToStatus) {
				return State.Result.TransitionTo<QuesterResultStatus> ();
			} else {
				return State.Result.Continue;
			}
		}
	}
}
