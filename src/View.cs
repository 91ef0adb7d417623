using System;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// Base of every view. ViewManager creates it (OnViewInit); the creator sets its properties
	/// and calls ViewShow (OnViewShow). ViewClose hides it (OnViewHide) and, unless the view is
	/// pooled, shuts it down (OnViewShutdown), destroys it and fires onDispose. Close may be
	/// called again from inside the shutdown; it then does nothing.
	/// </summary>
	public class View : MonoBehaviour {
		bool _initialized;
		bool _visible;
		bool _closing;

		public event Action onDispose;

		/// <summary>
		/// A pooled view is kept, hidden, when closed or when its layout unloads, and re-used by
		/// the next request for its type.
		/// </summary>
		public virtual bool poolView {
			get { return false; }
		}

		/// <summary>
		/// Whether taps on the world this view shows are handled.
		/// </summary>
		public virtual bool canClick {
			get { return true; }
		}

		public bool visible {
			get { return _visible; }
		}

		public bool initialized {
			get { return _initialized; }
		}

		public bool closing {
			get { return _closing; }
		}

		protected virtual void OnViewInit() {
		}

		protected virtual void OnViewShutdown() {
		}

		protected virtual void OnViewShow() {
		}

		protected virtual void OnViewHide() {
		}

		public void ViewShow() {
			if (_visible || _closing) {
				return;
			}

			if (!gameObject.activeSelf) {
				gameObject.SetActive(true);
			}

			_visible = true;
			OnViewShow();
		}

		public void ViewClose() {
			if (_closing || this == null) {
				return;
			}

			_closing = true;

			if (ViewManager.instance != null) {
				ViewManager.instance.OnViewClose(this);
			} else {
				ViewHideInternal();
				ViewShutdownInternal();
				Game.Destroy(gameObject);
			}
		}

		internal void ViewInitInternal() {
			if (_initialized) {
				return;
			}

			_initialized = true;
			_closing = false;
			OnViewInit();
		}

		/// <summary>
		/// Makes a closed pooled view usable again.
		/// </summary>
		internal void ViewReuseInternal() {
			_closing = false;
		}

		internal void ViewHideInternal() {
			if (!_visible) {
				return;
			}

			_visible = false;
			OnViewHide();
		}

		internal void ViewShutdownInternal() {
			_closing = true;

			if (!_initialized) {
				return;
			}

			_initialized = false;
			OnViewShutdown();

			if (onDispose != null) {
				Action dispose = onDispose;
				onDispose = null;
				dispose();
			}
		}
	}
}
