/*
 * Plays animations requested by the nearest BaseAI on this object or above it on this object's
 * Spine skeleton. Start finds that AI and subscribes to its onPlayAnim event, and OnDestroy
 * unsubscribes.
 */
using UnityEngine;

using Spine;

namespace Bellanor
{
	public class AnimatedPart : MonoBehaviour {
		private BaseAI _ai;
		private SkeletonAnimation _skeleton;
		
		private void Start()
		{
			_skeleton = GetComponent<SkeletonAnimation>();
			_ai = FindAiInParent(transform);
			if (_ai != null) {
				_ai.onPlayAnim += OnPlayAnim;
			}
		}

		/// <summary>
		/// Checks root itself before its parents, so a BaseAI on this object wins. Returns null
		/// once it walks past the top of the hierarchy.
		/// </summary>
		private BaseAI FindAiInParent(Transform root) {
			if (root == null) {
				return null;
			}

			BaseAI ai = root.GetComponent<BaseAI>();
			if (ai != null) {
				return ai;
			}
			
			return FindAiInParent(root.parent);
		}
		
		private void OnPlayAnim(string animName) {
			
			// Names missing from the skeleton data are ignored, so the current animation keeps
			// playing. Otherwise track 0 restarts the named one looping from time 0.
			if (_skeleton.skeleton.Data.FindAnimation(animName) != null) {
				TrackEntry te = _skeleton.state.SetAnimation(0, animName, true);
				te.time = 0;		
			}

		}
		
		private void OnDestroy()
		{
			if (_ai != null) {
				_ai.onPlayAnim -= OnPlayAnim;
			}
		}

	}
}
