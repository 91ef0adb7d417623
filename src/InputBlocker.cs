using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor {
	/// <summary>
	/// The overlay of the tutorial and of busy moments: BlockAll dims and blocks everything; Focus
	/// dims everything but a hole over the target (a UI rect or a world object), optionally with
	/// the pointer on it; UnLock takes it away. The pointer is used by the tutorial on its own, so
	/// it lives beside the blocker, not under it.
	/// </summary>
	public class InputBlocker : MonoBehaviour {
		public Image background;
		public RectTransform hole;
		public GameObject pointer;
		public TextMeshProUGUI pointerHoldText;
		public Animation pointerAnimation;
		public float defaultAlpha = 0.6f;

		public GameObject focusTarget { get; private set; }

		void Awake() {
			if (pointer != null && pointer.transform.IsChildOf(transform) && transform.parent != null) {
				pointer.transform.SetParent(transform.parent, false);
				pointer.SetActive(false);
			}

			if (hole != null) {
				hole.gameObject.SetActive(false);
			}
		}

		public void BlockAll(float alpha = -1f) {
			Show(alpha < 0f ? defaultAlpha : alpha, true);

			focusTarget = null;
			if (hole != null) {
				hole.gameObject.SetActive(false);
			}
			if (pointer != null) {
				pointer.SetActive(false);
			}
		}

		public void UnLock() {
			focusTarget = null;

			if (hole != null) {
				hole.gameObject.SetActive(false);
			}
			if (pointer != null) {
				pointer.SetActive(false);
			}

			gameObject.SetActive(false);
		}

		public bool IsVisible() {
			return gameObject.activeInHierarchy;
		}

		public void ResetBackgroundOpacity() {
			SetAlpha(defaultAlpha);
		}

		/// <summary>
		/// Opens the hole over a UI rect seen by cam.
		/// </summary>
		public void Focus(RectTransform target, Camera cam, bool blockAll, bool showPointer) {
			if (target == null) {
				return;
			}

			Vector3[] corners = new Vector3[4];
			target.GetWorldCorners(corners);

			Vector3 min = ToBlockerSpace(corners[0], cam);
			Vector3 max = ToBlockerSpace(corners[2], cam);

			FocusAt(target.gameObject, (min + max) * 0.5f, new Vector2(Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y)), blockAll, showPointer);
		}

		/// <summary>
		/// Opens the hole over a world object seen by cam.
		/// </summary>
		public void Focus(GameObject target, Camera cam, bool blockAll, bool showPointer) {
			if (target == null) {
				return;
			}

			Vector2 size = hole != null ? hole.sizeDelta : Vector2.zero;
			FocusAt(target, ToBlockerSpace(target.transform.position, cam), size, blockAll, showPointer);
		}

		void FocusAt(GameObject target, Vector3 center, Vector2 size, bool blockAll, bool showPointer) {
			focusTarget = target;

			// Without blockAll the dim shows but taps go through.
			Show(defaultAlpha, blockAll);

			if (hole != null) {
				hole.gameObject.SetActive(true);
				hole.position = new Vector3(center.x, center.y, hole.position.z);
				if (size.x > 0f && size.y > 0f) {
					hole.sizeDelta = size;
				}
			}

			if (pointer != null) {
				pointer.SetActive(showPointer);
				if (showPointer) {
					pointer.transform.position = new Vector3(center.x, center.y, pointer.transform.position.z);
				}
			}
		}

		/// <summary>
		/// A world point seen by cam, as a world point of the blocker's own canvas.
		/// </summary>
		Vector3 ToBlockerSpace(Vector3 world, Camera cam) {
			if (cam == null) {
				return world;
			}

			Vector3 screen = cam.WorldToScreenPoint(world);
			Camera own = WindowManager.FindCamera(transform);
			if (own == null) {
				return screen;
			}

			screen.z = Mathf.Abs(own.transform.position.z - transform.position.z);
			return own.ScreenToWorldPoint(screen);
		}

		void Show(float alpha, bool blockRaycasts) {
			if (!gameObject.activeSelf) {
				gameObject.SetActive(true);
			}

			SetAlpha(alpha);

			if (background != null) {
				background.raycastTarget = blockRaycasts;
			}
		}

		void SetAlpha(float alpha) {
			if (background != null) {
				Color c = background.color;
				c.a = alpha;
				background.color = c;
			}
		}
	}
}
