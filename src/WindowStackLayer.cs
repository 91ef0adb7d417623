using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor {
	/// <summary>
	/// One window layer (full screen, popup or system): a canvas with its camera, a backdrop that
	/// dims what is below, and a WindowStack holding the windows. Only the top window is active.
	/// </summary>
	public class WindowStackLayer : MonoBehaviour {
		public Canvas baseCanvas;
		public Camera baseCamera;
		public WindowStack stack;
		public Button backdrop;
		public bool playAnim = true;

		[System.NonSerialized]
		public WindowStacksManager manager;

		// Parallel to the WindowStack: whether each window asked for no backdrop.
		List<bool> _ignoreBlur = new List<bool>();
		Control _closing;
		Coroutine _closingRoutine;

		public Control current {
			get { return stack != null ? stack.current : null; }
		}

		public int count {
			get {
				Prune();
				return _ignoreBlur.Count;
			}
		}

		void Awake() {
			// The windows and the backdrop live on the layer's canvas, so FindCamera finds its
			// camera from any window.
			if (baseCanvas != null) {
				if (baseCamera != null) {
					baseCanvas.worldCamera = baseCamera;
				}

				if (backdrop != null && backdrop.transform.parent != baseCanvas.transform) {
					backdrop.transform.SetParent(baseCanvas.transform, false);
				}

				if (stack != null && stack.transform.parent != baseCanvas.transform) {
					stack.transform.SetParent(baseCanvas.transform, false);
				}
			}

			if (backdrop != null) {
				backdrop.onClick.AddListener(OnBackdrop);
				backdrop.gameObject.SetActive(false);
			}
		}

		void OnDestroy() {
			if (backdrop != null) {
				backdrop.onClick.RemoveListener(OnBackdrop);
			}
		}

		public void AddWindow(Control control, bool ignoreBlur) {
			if (control == null) {
				return;
			}

			FinishClosing();
			Prune();

			stack.Push(control);
			_ignoreBlur.Add(ignoreBlur);
			UpdateBackdrop();

			if (playAnim) {
				WindowTransition transition = control.GetComponent<WindowTransition>();
				if (transition != null) {
					transition.PlayIn();
				}
			}
		}

		/// <summary>
		/// Closes the top window, after its transitionOut if it has one.
		/// </summary>
		public void RemoveWindow() {
			FinishClosing();
			Prune();

			Control top = current;
			if (top == null) {
				return;
			}

			float duration = 0f;
			if (playAnim) {
				WindowTransition transition = top.GetComponent<WindowTransition>();
				if (transition != null) {
					duration = transition.PlayOut();
				}
			}

			if (duration > 0f && isActiveAndEnabled) {
				_closing = top;
				_closingRoutine = StartCoroutine(CloseAfter(duration));
			} else {
				PopTop();
			}
		}

		public void RemoveAllWindow() {
			RemoveAllWindow(0);
		}

		/// <summary>
		/// Closes windows at once, without transitions, until only keep are left.
		/// </summary>
		public void RemoveAllWindow(int keep) {
			FinishClosing();
			Prune();

			while (_ignoreBlur.Count > keep && current != null) {
				PopTop();
			}
		}

		IEnumerator CloseAfter(float duration) {
			yield return new WaitForSeconds(duration);

			_closingRoutine = null;
			if (_closing != null && _closing == current) {
				_closing = null;
				PopTop();
			}
			_closing = null;
		}

		void FinishClosing() {
			if (_closingRoutine != null) {
				StopCoroutine(_closingRoutine);
				_closingRoutine = null;
			}

			if (_closing != null) {
				Control closing = _closing;
				_closing = null;
				if (closing == current) {
					PopTop();
				}
			}
		}

		void PopTop() {
			if (_ignoreBlur.Count > 0) {
				_ignoreBlur.RemoveAt(_ignoreBlur.Count - 1);
			}

			stack.Pop();
			UpdateBackdrop();
		}

		/// <summary>
		/// Drops the bookkeeping of windows destroyed by other means than this layer.
		/// </summary>
		void Prune() {
			if (stack == null || stack.current != null) {
				return;
			}

			_ignoreBlur.Clear();
			UpdateBackdrop();
		}

		void UpdateBackdrop() {
			if (backdrop == null) {
				return;
			}

			bool show = _ignoreBlur.Count > 0 && !_ignoreBlur[_ignoreBlur.Count - 1];
			if (manager != null && manager.disableBackground) {
				show = false;
			}

			backdrop.gameObject.SetActive(show);
			if (show) {
				// Drawn just under the top window.
				backdrop.transform.SetSiblingIndex(stack.transform.GetSiblingIndex());
			}
		}

		public void RefreshBackdrop() {
			UpdateBackdrop();
		}

		void OnBackdrop() {
			Control top = current;
			if (top == null || top == _closing) {
				return;
			}

			if (manager != null && manager.disableClose) {
				return;
			}

			// Only the top layer closes on a backdrop tap.
			if (manager != null && manager.GetTopLayer() != this) {
				return;
			}

			if (top.CanGoBack()) {
				RemoveWindow();
			}
		}
	}
}
