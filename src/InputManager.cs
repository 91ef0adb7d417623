using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Bellanor {
	/// <summary>
	/// Routes taps on the world to InputBehaviour. In Control mode (a window is open; WindowManager
	/// sets the mode every frame) the world gets nothing. A press is a tap when released without a
	/// drag and before longPressDuration; otherwise the release is an "up after drag". Pan and zoom
	/// stay with the camera.
	/// </summary>
	public class InputManager : MonoBehaviour {
		public enum Mode {
			World,
			Control
		}

		public float longPressDuration = 0.6f;
		public float dragThreshold = 10f;

		public static InputManager instance { get; private set; }

		public Mode mode { get; set; }

		/// <summary>
		/// A press on the world (not on a window or the HUD).
		/// </summary>
		public event Action onMouseDownNotOverUi;

		InputBehaviour _pressed;
		float _pressedTime;
		bool _dragging;
		bool _longPressed;
		InputBehaviour _releasedTarget;
		Vector2 _dragDistance;

		void Awake() {
			instance = this;
		}

		void OnDestroy() {
			if (instance == this) {
				instance = null;
			}
		}

		void Update() {
			if (_pressed == null || _dragging || _longPressed) {
				return;
			}

			_pressedTime += Time.deltaTime;
			if (_pressedTime >= longPressDuration) {
				_longPressed = true;
				if (mode == Mode.World) {
					_pressed.InputLongPress();
				}
			}
		}

		internal void PointerDown(InputBehaviour target, PointerEventData eventData) {
			if (onMouseDownNotOverUi != null) {
				onMouseDownNotOverUi();
			}

			_pressed = target;
			_pressedTime = 0f;
			_dragging = false;
			_longPressed = false;
			_releasedTarget = null;
			_dragDistance = Vector2.zero;

			if (mode == Mode.World) {
				target.InputMouseDown();
			}
		}

		internal void Drag(InputBehaviour target, PointerEventData eventData) {
			if (_pressed != target || eventData == null) {
				return;
			}

			_dragDistance += eventData.delta;
			if (_dragDistance.magnitude >= dragThreshold) {
				_dragging = true;
			}
		}

		internal void PointerUp(InputBehaviour target, PointerEventData eventData) {
			if (_pressed != target) {
				return;
			}

			bool tap = !_dragging && !_longPressed;
			_pressed = null;
			_releasedTarget = target;

			if (mode != Mode.World || target == null) {
				return;
			}

			if (tap) {
				target.InputMouseUpAsButton();
			} else {
				target.InputMouseUpAfterDrag();
			}
		}

		/// <summary>
		/// A click that came without its down and up (a tap by path) is a whole tap.
		/// </summary>
		internal void PointerClick(InputBehaviour target, PointerEventData eventData) {
			if (_releasedTarget == target || _pressed == target) {
				_releasedTarget = null;
				return;
			}

			PointerDown(target, eventData);
			PointerUp(target, eventData);
			_releasedTarget = null;
		}

		internal void PointerExit(InputBehaviour target, PointerEventData eventData) {
			if (mode == Mode.World && target != null) {
				target.InputMouseExit();
			}
		}
	}
}
