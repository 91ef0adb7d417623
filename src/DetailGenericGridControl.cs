/*
 * Abstract base for pressable grid cells that plays the contentDown clip on pointer press and the
 * contentUp clip on release.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Bellanor {
	public abstract class DetailGenericGridControl : Control, IPointerDownHandler, IPointerUpHandler {
		public Animation anim;
		public AnimationClip contentDown;
		public AnimationClip contentUp;
		public Button selectionButton;

		public void OnPointerDown(PointerEventData eventData) {
			// Any clip still running is stopped first, so a quick press and release switches clips
			// at once.
			if (anim.isPlaying) {
				anim.Stop();
			}

			anim.Play(contentDown.name);
		}

		public void OnPointerUp(PointerEventData eventData) {
			if (anim.isPlaying) {
				anim.Stop();
			}

			anim.Play(contentUp.name);
		}
	}
}
