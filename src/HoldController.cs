/*
 * Turns pointer presses into hold events: Update counts the time held after a press and fires true
 * once at the threshold. Lifting the pointer, leaving the object or disabling it fires false, but
 * only when a hold was started.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Bellanor {
	/// <summary>
	/// Reports a press held longer than holdThreshold (true) and its release (false).
	/// </summary>
	public class HoldController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler {
		public float holdThreshold = 0.3f;

		public event Action<bool> onHoldChange;

		bool _pressed;
		bool _holding;
		float _pressedTime;

		public void OnPointerDown(PointerEventData eventData) {
			_pressed = true;
			_pressedTime = 0f;
		}

		public void OnPointerUp(PointerEventData eventData) {
			Release();
		}

		public void OnPointerExit(PointerEventData eventData) {
			Release();
		}

		void Update() {
			if (!_pressed || _holding) {
				return;
			}

			_pressedTime += Time.deltaTime;
			// _holding stops the count, so true fires only once per press.
			if (_pressedTime >= holdThreshold) {
				_holding = true;
				Fire(true);
			}
		}

		void OnDisable() {
			// Disabling mid-hold still fires false, so listeners never stay in the hold state.
			Release();
		}

		void Release() {
			_pressed = false;

			if (_holding) {
				_holding = false;
				Fire(false);
			}
		}

		void Fire(bool hold) {
			if (onHoldChange != null) {
				onHoldChange(hold);
			}
		}
	}
}
