using System;
using System.Collections;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Coroutines that play a legacy Animation clip and call back when it is over.
	/// </summary>
	public static class AnimationUtils
	{
		public static IEnumerator PlayWithOptions(this Animation animation, string clip, Action onComplete)
		{
			if (animation != null)
				animation.Play(clip);
			return WaitForEnd(animation, null, onComplete);
		}

		/// <summary>
		/// Plays the clip, calls onStart, waits while the animation plays (a clip that cannot
		/// play ends at once) and calls onComplete. A destroyed animation ends the wait too.
		/// </summary>
		public static IEnumerator PlayWithOptions(this Animation animation, PlayMode mode, string clip, Action onStart, Action onComplete)
		{
			if (animation != null)
				animation.Play(clip, mode);
			return WaitForEnd(animation, onStart, onComplete);
		}

		static IEnumerator WaitForEnd(Animation animation, Action onStart, Action onComplete)
		{
			Utils.Fire(onStart);
			while (animation != null && animation.isPlaying)
			{
				yield return null;
			}
			Utils.Fire(onComplete);
		}
	}
}
