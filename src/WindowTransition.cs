using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// On a window prefab: the clips the window stacks play when the window is added and removed.
	/// The window is destroyed once transitionOut has played.
	/// </summary>
	public class WindowTransition : MonoBehaviour {
		public AnimationClip transitionIn;
		public AnimationClip transitionOut;

		/// <summary>
		/// Plays transitionIn; returns its length (0 when there is none).
		/// </summary>
		public float PlayIn() {
			return Play(transitionIn);
		}

		/// <summary>
		/// Plays transitionOut; returns its length (0 when there is none).
		/// </summary>
		public float PlayOut() {
			return Play(transitionOut);
		}

		float Play(AnimationClip clip) {
			if (clip == null || !gameObject.activeInHierarchy) {
				return 0f;
			}

			Animation anim = GetComponent<Animation>();
			if (anim == null) {
				anim = gameObject.AddComponent<Animation>();
			}

			if (anim.GetClip(clip.name) == null) {
				anim.AddClip(clip, clip.name);
			}

			anim.Play(clip.name);

			return clip.length;
		}
	}
}
