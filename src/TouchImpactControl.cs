/*
 * Shows a ripple at the pointer for a fixed time. Impact places it, scales it and shows it, then
 * sets the timer. Update counts the timer down each frame and hides the ripple once it reaches
 * zero. A second Impact before then moves the ripple and restarts the full duration.
 */
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// The ripple a button shows where the finger touched it (ButtonController.OnClick): shown at
	/// the pointer, sized by the type, for duration seconds.
	/// </summary>
	public class TouchImpactControl : Control {
		public enum Type {
			Normal,
			Small,
			Big,
			None
		}

		public RectTransform ripple;
		public float duration = 0.35f;

		float _timeLeft;

		public Type lastImpact { get; private set; }

		protected override void Awake() {
			base.Awake();

			if (ripple != null) {
				ripple.gameObject.SetActive(false);
			}
		}

		public void Impact(Type type) {
			if (type == Type.None || ripple == null) {
				return;
			}

			lastImpact = type;

			Vector3 screen = Input.mousePosition;
			Camera cam = WindowManager.FindCamera(transform);
			if (cam != null) {
				// The ripple's depth is the z distance from the camera to this control, so the
				// ripple lands on the control's plane. For example, a camera at z -10 and a
				// control at z 0 give a depth of 10.
				screen.z = Mathf.Abs(cam.transform.position.z - transform.position.z);
				ripple.position = cam.ScreenToWorldPoint(screen);
			} else {
				ripple.position = screen;
			}

			float scale = type == Type.Small ? 0.5f : (type == Type.Big ? 1.5f : 1f);
			ripple.localScale = new Vector3(scale, scale, 1f);
			ripple.gameObject.SetActive(true);
			_timeLeft = duration;
		}

		void Update() {
			if (_timeLeft <= 0f) {
				return;
			}

			_timeLeft -= Time.deltaTime;
			if (_timeLeft <= 0f && ripple != null) {
				ripple.gameObject.SetActive(false);
			}
		}
	}
}
