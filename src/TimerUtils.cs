using System;
using System.Collections;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Delays: a coroutine that calls back after some seconds, and a state that waits, then moves
	/// its machine on.
	/// </summary>
	public static class TimerUtils
	{
		/// <summary>
		/// For StartCoroutine: waits the delay, then calls the callback.
		/// </summary>
		public static IEnumerator CallbackIn(float delay, Action callback)
		{
			yield return new WaitForSeconds(delay);
			Utils.Fire(callback);
		}

		/// <summary>
		/// Waits the delay (game time), then moves the machine to the next state.
		/// </summary>
		public class CallbackInState : State
		{
			float _delay;
			float _elapsed;
			State _next;

			public CallbackInState(float delay, State next)
			{
				_delay = delay;
				_next = next;
			}

			protected override void TransitionIn(State previous)
			{
				_elapsed = 0f;
			}

			protected override Result Update()
			{
				_elapsed += Time.deltaTime;
				if (_elapsed < _delay)
					return Result.Continue;
				return Result.TransitionTo(_next);
			}
		}
	}
}
