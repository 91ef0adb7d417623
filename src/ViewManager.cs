using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// Creates views and layouts from their type: a GameObject named after the type with the type
	/// added as its component, under WindowManager.UIViewContent. One layout is loaded at a time;
	/// SetLayout fades out, unloads the old layout (keeping pooled views), creates the new one,
	/// inits and shows its views, fires onLayoutCreated, fades in, then fires onViewLoaded.
	/// </summary>
	public class ViewManager : MonoBehaviour {
		public class LayoutEvent : EventArgs {
			public ViewLayout layout;
			public ViewLayout previousLayout;

			public LayoutEvent(ViewLayout layout, ViewLayout previousLayout) {
				this.layout = layout;
				this.previousLayout = previousLayout;
			}
		}

		public static ViewManager instance { get; private set; }

		/// <summary>
		/// Seconds of each half of a layout transition.
		/// </summary>
		public float fadeDuration = 0.25f;

		public event EventHandler<LayoutEvent> onLayoutCreated;
		public event Action onViewLoaded;

		List<View> _views = new List<View>();
		Dictionary<Type, View> _pooledViews = new Dictionary<Type, View>();
		ViewLayout _layout;
		ViewLayout _previousLayout;
		Type _pendingLayout;
		bool _inTransition;
		Coroutine _transition;
		View _overrideFadeInView;

		public ViewLayout layout {
			get { return _layout; }
		}

		public ViewLayout previousLayout {
			get { return _previousLayout; }
		}

		void Awake() {
			instance = this;
		}

		void OnDestroy() {
			if (instance == this) {
				instance = null;
			}
		}

		Transform viewRoot {
			get {
				WindowManager wm = WindowManager.instance;
				if (wm != null && wm.UIViewContent != null) {
					return wm.UIViewContent.transform;
				}

				return transform;
			}
		}

		public T ViewCreate<T>() where T : View {
			return ViewCreate(typeof(T)) as T;
		}

		public View ViewCreate(Type type) {
			if (type == null || !typeof(View).IsAssignableFrom(type) || type.IsAbstract) {
				Debug.LogError("ViewManager.ViewCreate: not a view type: " + type);
				return null;
			}

			View view = TakePooled(type);
			if (view != null) {
				view.transform.SetParent(viewRoot, false);
				view.ViewReuseInternal();
				view.gameObject.SetActive(true);
				_views.Add(view);
				return view;
			}

			GameObject go = new GameObject(type.Name);
			go.transform.SetParent(viewRoot, false);
			view = (View)go.AddComponent(type);
			_views.Add(view);
			view.ViewInitInternal();

			return view;
		}

		/// <summary>
		/// A live created view of type T (not a layout view), or null.
		/// </summary>
		public T GetView<T>() where T : View {
			for (int i = _views.Count - 1; i >= 0; i--) {
				View view = _views[i];
				if (view != null && !view.closing && view is T) {
					return (T)view;
				}
			}

			return null;
		}

		/// <summary>
		/// A view of the current layout assignable to T, or null.
		/// </summary>
		public T GetLayoutView<T>() where T : View {
			if (_layout == null) {
				return null;
			}

			foreach (View view in _layout.GetViews()) {
				if (view is T) {
					return (T)view;
				}
			}

			return null;
		}

		public T GetLayout<T>() where T : ViewLayout {
			return _layout as T;
		}

		public bool IsInLayout<T>() where T : ViewLayout {
			return _layout is T && _layout != null;
		}

		public bool IsInReadyLayout<T>() where T : ViewLayout {
			return IsInLayout<T>() && !IsInTransition();
		}

		public bool IsInTransition() {
			return _inTransition;
		}

		/// <summary>
		/// No layout transition running or waiting.
		/// </summary>
		public bool IsIdle() {
			return !_inTransition && _pendingLayout == null;
		}

		/// <summary>
		/// The view stays up as the cover of the next layout transition, and is disposed once the
		/// new layout has faded in.
		/// </summary>
		public void SetOverrideTransitionFadeInView(View view) {
			_overrideFadeInView = view;
		}

		public void SetLayout<T>() where T : ViewLayout {
			SetLayout(typeof(T));
		}

		public void SetLayout(Type type) {
			_pendingLayout = type;

			if (!_inTransition) {
				_inTransition = true;
				_transition = StartCoroutine(LayoutTransition());
			}
		}

		IEnumerator LayoutTransition() {
			while (_pendingLayout != null) {
				// Fade out the current layout.
				if (_layout != null && fadeDuration > 0f) {
					yield return new WaitForSeconds(fadeDuration);
				}

				Type type = _pendingLayout;
				_pendingLayout = null;

				bool unloaded = _layout != null;
				UnloadCurrentLayout();

				// The new layout is built on the next frame, once the old one is gone; the first
				// one at once.
				if (unloaded) {
					yield return null;
				}

				ViewLayout previous = _previousLayout;
				_layout = CreateLayout(type);

				List<View> views = _layout.GetViews();
				foreach (View view in views) {
					view.ViewInitInternal();
				}

				foreach (View view in views) {
					if (view != null && _layout != null) {
						view.ViewShow();
					}
				}

				if (onLayoutCreated != null) {
					onLayoutCreated(this, new LayoutEvent(_layout, previous));
				}

				if (_pendingLayout != null) {
					continue;
				}

				// Fade in; the login view handed over by SetOverrideTransitionFadeInView covers it.
				if (fadeDuration > 0f) {
					yield return new WaitForSeconds(fadeDuration);
				}

				if (_overrideFadeInView != null && _pendingLayout == null) {
					View cover = _overrideFadeInView;
					_overrideFadeInView = null;
					ViewDispose(cover);
				}
			}

			_transition = null;
			_inTransition = false;

			if (onViewLoaded != null) {
				onViewLoaded();
			}
		}

		ViewLayout CreateLayout(Type type) {
			GameObject go = new GameObject(type.Name);
			go.transform.SetParent(viewRoot, false);
			ViewLayout layout = (ViewLayout)go.AddComponent(type);

			foreach (FieldInfo field in layout.GetViewFields()) {
				View view = field.GetValue(layout) as View;
				View pooled = TakePooled(field.FieldType);

				if (pooled != null) {
					if (view != null && view != pooled) {
						DestroyImmediate(view.gameObject);
					}

					pooled.transform.SetParent(go.transform, false);
					pooled.ViewReuseInternal();
					pooled.gameObject.SetActive(true);
					field.SetValue(layout, pooled);
				} else if (view == null && !field.FieldType.IsAbstract) {
					GameObject child = new GameObject(field.Name);
					child.transform.SetParent(go.transform, false);
					field.SetValue(layout, child.AddComponent(field.FieldType));
				}
			}

			return layout;
		}

		View TakePooled(Type type) {
			View view;
			if (_pooledViews.TryGetValue(type, out view)) {
				_pooledViews.Remove(type);
				if (view != null) {
					return view;
				}
			}

			return null;
		}

		void Park(View view) {
			View other;
			if (_pooledViews.TryGetValue(view.GetType(), out other) && other != null && other != view) {
				DisposeView(other);
			}

			view.transform.SetParent(transform, false);
			view.gameObject.SetActive(false);
			_pooledViews[view.GetType()] = view;
		}

		void UnloadCurrentLayout() {
			if (_layout == null) {
				return;
			}

			ViewLayout old = _layout;
			_layout = null;
			_previousLayout = old;

			foreach (View view in old.GetViews()) {
				view.ViewHideInternal();

				if (view.poolView) {
					Park(view);
				} else {
					view.ViewShutdownInternal();
				}
			}

			Game.Destroy(old.gameObject);
		}

		/// <summary>
		/// Unloads the current layout at once, and drops the pooled views.
		/// </summary>
		public void UnloadLayout() {
			if (_transition != null) {
				StopCoroutine(_transition);
				_transition = null;
			}

			_inTransition = false;
			_pendingLayout = null;

			UnloadCurrentLayout();
			DisposePooled();
		}

		/// <summary>
		/// Called by View.ViewClose: hides the view, then parks it if pooled, or shuts it down and
		/// destroys it.
		/// </summary>
		internal void OnViewClose(View view) {
			view.ViewHideInternal();

			if (_layout != null && view.transform.parent == _layout.transform) {
				// A layout view lives as long as its layout.
				view.ViewReuseInternal();
				return;
			}

			_views.Remove(view);

			if (view.poolView) {
				Park(view);
			} else {
				DisposeView(view);
			}
		}

		/// <summary>
		/// Shuts the view down and destroys it at once, pooled or not.
		/// </summary>
		public void ViewDispose(View view) {
			if (view == null) {
				return;
			}

			_views.Remove(view);

			View pooled;
			if (_pooledViews.TryGetValue(view.GetType(), out pooled) && pooled == view) {
				_pooledViews.Remove(view.GetType());
			}

			if (_overrideFadeInView == view) {
				_overrideFadeInView = null;
			}

			view.ViewHideInternal();
			DisposeView(view);
		}

		void DisposeView(View view) {
			view.ViewShutdownInternal();

			if (view != null) {
				Game.Destroy(view.gameObject);
			}
		}

		void DisposePooled() {
			List<View> pooled = new List<View>(_pooledViews.Values);
			_pooledViews.Clear();

			foreach (View view in pooled) {
				if (view != null) {
					DisposeView(view);
				}
			}
		}

		/// <summary>
		/// The game's end, after WindowManager.Shutdowm has closed every window: the layout
		/// unloads, and the views still open are destroyed without closing their windows again.
		/// </summary>
		public void Shutdown() {
			UnloadLayout();

			List<View> views = new List<View>(_views);
			_views.Clear();

			foreach (View view in views) {
				if (view != null) {
					Game.Destroy(view.gameObject);
				}
			}

			_overrideFadeInView = null;
			_previousLayout = null;
		}
	}
}
