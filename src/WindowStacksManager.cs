using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// The three window layers, from the bottom: full screen, popup and system. The current layer
	/// is the highest one holding a window.
	/// </summary>
	public class WindowStacksManager : MonoBehaviour {
		public enum UILayer {
			None,
			Popup,
			Fullscreen,
			System
		}

		public WindowStackLayer fullscreenStack;
		public WindowStackLayer popupStack;
		public WindowStackLayer systemStack;

		bool _disableClose;
		bool _disableBackground;

		public bool disableClose {
			get { return _disableClose; }
			set { _disableClose = value; }
		}

		/// <summary>
		/// Hides the backdrops of every layer while set.
		/// </summary>
		public bool disableBackground {
			get { return _disableBackground; }
			set {
				_disableBackground = value;
				foreach (WindowStackLayer layer in Layers()) {
					layer.RefreshBackdrop();
				}
			}
		}

		public UILayer currentLayer {
			get {
				if (HasWindow(systemStack)) {
					return UILayer.System;
				}

				if (HasWindow(popupStack)) {
					return UILayer.Popup;
				}

				if (HasWindow(fullscreenStack)) {
					return UILayer.Fullscreen;
				}

				return UILayer.None;
			}
		}

		/// <summary>
		/// The camera of the top layer holding a window; null when no window is open.
		/// </summary>
		public Camera currentCamera {
			get {
				WindowStackLayer layer = GetTopLayer();
				return layer != null ? LayerCamera(layer) : null;
			}
		}

		void Awake() {
			// The layers are drawn in this order: full screen, popup, system on top.
			int index = 0;
			foreach (WindowStackLayer layer in Layers()) {
				layer.manager = this;
				layer.transform.SetSiblingIndex(index++);
			}
		}

		public WindowStackLayer GetTopLayer() {
			if (HasWindow(systemStack)) {
				return systemStack;
			}

			if (HasWindow(popupStack)) {
				return popupStack;
			}

			if (HasWindow(fullscreenStack)) {
				return fullscreenStack;
			}

			return null;
		}

		public UILayer GetCameraLayer(Camera cam) {
			if (cam == null) {
				return UILayer.None;
			}

			if (systemStack != null && LayerCamera(systemStack) == cam) {
				return UILayer.System;
			}

			if (popupStack != null && LayerCamera(popupStack) == cam) {
				return UILayer.Popup;
			}

			if (fullscreenStack != null && LayerCamera(fullscreenStack) == cam) {
				return UILayer.Fullscreen;
			}

			return UILayer.None;
		}

		static Camera LayerCamera(WindowStackLayer layer) {
			if (layer.baseCanvas != null && layer.baseCanvas.worldCamera != null) {
				return layer.baseCanvas.worldCamera;
			}

			return layer.baseCamera;
		}

		static bool HasWindow(WindowStackLayer layer) {
			return layer != null && layer.current != null;
		}

		WindowStackLayer[] Layers() {
			int n = 0;
			WindowStackLayer[] all = { fullscreenStack, popupStack, systemStack };
			foreach (WindowStackLayer l in all) {
				if (l != null) n++;
			}

			WindowStackLayer[] layers = new WindowStackLayer[n];
			n = 0;
			foreach (WindowStackLayer l in all) {
				if (l != null) layers[n++] = l;
			}

			return layers;
		}
	}
}
