/*
 * A state that initializes the native layer on entry, then goes straight to the login state.
 */
using UnityEngine;

namespace Bellanor
{
	public class CheckPermission : State
	{
		protected override void TransitionIn(State previous)
		{
			BellanorNative.Init();
			Game.instance.gameMachine.TransitionTo<StateLogin>();
		}
	}
}
