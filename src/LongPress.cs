using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor {
	/// <summary>
	/// Tells a tap (onClickEvent) from a press held for duration seconds (onLongPressStart, then
	/// onLongPressEnd on release). While held, the timer ring fills if every canShowTimer handler
	/// agrees. OnPointerUp(null) cancels a press. A disabled component ignores input.
	/// </summary>
	public class LongPress : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IPointerClickHandler {
		public float duration = 0.5f;
		public Image timer;

		public Action onLongPressStart;
		public Action onLongPressEnd;
		public Action<PointerEventData> onDragEvent;
		public Action onClickEvent;

		public event Func<bool> canShowTimer;

		bool _pressed;
		bool _longPressed;
		bool _showTimer;
		bool _suppressClick;
		float _time;

		void Awake() {
			ShowTimer(false, 0f);
		}

		public void OnPointerDown(PointerEventData eventData) {
			if (!enabled) {
				return;
			}

			_pressed = true;
			_longPressed = false;
			_suppressClick = false;
			_time = 0f;
			_showTimer = CanShowTimer();
		}

		public void OnPointerUp(PointerEventData eventData) {
			bool wasLong = _longPressed;

			// A cancel (null) of a press in progress also drops the click that would follow.
			if (eventData == null && _pressed) {
				_suppressClick = true;
			}

			_pressed = false;
			ShowTimer(false, 0f);

			if (wasLong) {
				_longPressed = false;
				if (onLongPressEnd != null) {
					onLongPressEnd();
				}
			}
		}

		public void OnDrag(PointerEventData eventData) {
			if (!enabled) {
				return;
			}

			if (onDragEvent != null) {
				onDragEvent(eventData);
			}
		}

		public void OnPointerClick(PointerEventData eventData) {
			if (!enabled) {
				return;
			}

			// The release of a long press is not a click.
			if (_suppressClick) {
				_suppressClick = false;
				return;
			}

			if (onClickEvent != null) {
				onClickEvent();
			}
		}

		void Update() {
			if (!_pressed || _longPressed) {
				return;
			}

			_time += Time.deltaTime;
			ShowTimer(_showTimer, Mathf.Clamp01(_time / duration));

			if (_time >= duration) {
				_longPressed = true;
				_suppressClick = true;
				ShowTimer(false, 0f);

				if (onLongPressStart != null) {
					onLongPressStart();
				}
			}
		}

		void OnDisable() {
			if (_pressed) {
				OnPointerUp(null);
			}
		}

		bool CanShowTimer() {
			if (canShowTimer == null || timer == null) {
				return false;
			}

			foreach (Func<bool> check in canShowTimer.GetInvocationList()) {
				if (!check()) {
					return false;
				}
			}

			return true;
		}

		void ShowTimer(bool show, float progress) {
			if (timer == null) {
				return;
			}

			if (timer.gameObject.activeSelf != show) {
				timer.gameObject.SetActive(show);
			}

			timer.fillAmount = progress;
		}
	}
}
