using UnityEngine;
using UnityEngine.UI;

namespace Bellanor {
	public class WindowManager : MonoBehaviour {
		public Camera baseCamera;
		public Canvas baseCanvas;

		public WindowStacksManager stacksManager;

		public Control systemContent;
		public Control worldHudContent;
		public Control UIHudContent;
		public Control UIViewContent;
		public InputBlocker inputBlocker;
		public RectTransform tutorialObjectsRoot;
		public InputBlocker systemInputBlocker;

		public TouchImpactControl touchImpactControl;

		public PopupsControls PopupsControls;

		public GameObject debugConsoleInputBlocker;

		/// <summary>
		/// Set on devices whose screen has a notch; HandleNotch* then move the given rects inward.
		/// </summary>
		public bool shouldHandleNotch;

		/// <summary>
		/// Aspect ratio the cameras are letterboxed to (0: the whole screen), unless
		/// openAspectRatio is set.
		/// </summary>
		public float forceApsctRatio;
		public bool openAspectRatio;

		/// <summary>
		/// Current camera used by popup or full screen stack.
		/// </summary>
		/// <value>The current camera.</value>
		public Camera currentCamera {
			get {
				Camera cam = stacksManager.currentCamera;

				if (cam != null) {
					return cam;
				}

				return baseCamera;
			}
		}

		public bool disableClose {
			set {
				stacksManager.disableClose = value;
			}
		}

		public bool disableBackground {
			get { return stacksManager.disableBackground; }
			set { stacksManager.disableBackground = value; }
		}

		static WindowManager _instance = null;

		public Control lastSetControl { get; set; }

		public WindowStacksManager.UILayer currentLayer {
			get { return stacksManager.currentLayer; }
		}

		void Start() {
		}

		public static WindowManager instance {
			get {
				return _instance;
			}
		}

		/// <summary>
		/// Must run before instance is used; Update does nothing until then, and Shutdowm clears it
		/// again.
		/// </summary>
		public static void Init() {
			_instance = FindObjectOfType<WindowManager>();

			//	for now, we should normally enable only the touch blocker during initialization process and then disable it
			_instance.inputBlocker.gameObject.SetActive(false);
		}

		public static void Shutdowm() {
			_instance.DestroyAll();

			_instance = null;
		}

		void Update() {
			if (_instance == null) return;

			// Input goes to the game world only while no popup, full-screen or system window is
			// showing; any open window switches it to menu control every frame.
			Game.instance.inputManager.mode = (stacksManager.currentLayer == WindowStacksManager.UILayer.None) ?
				InputManager.Mode.World :
				InputManager.Mode.Control;
		}

		/// <summary>
		/// Walks up the parents to the nearest Canvas and returns its worldCamera; null if no
		/// ancestor has a Canvas.
		/// </summary>
		public static Camera FindCamera(Transform child) {
			if (child.GetComponent<Canvas>() != null) {
				return child.GetComponent<Canvas>().worldCamera;
			}

			if (child.parent == null) {
				return null;
			}

			return FindCamera(child.parent);
		}

        public WindowStacksManager.UILayer GetUILayer(Transform uiElement)
        {
            Camera cam = FindCamera(uiElement);
            return GetUILayer(cam);
        }

        public WindowStacksManager.UILayer GetUILayer(Camera cam)
        {
            return stacksManager.GetCameraLayer(cam);
        }

		/// <summary>
		/// The fullscreen window will cover the entire screen. Usually, you would need to make your popup background
		/// partially transparent so the game world can still be played, but if you use full screen, then the 
		/// popup cannot be transparent.
		/// </summary>
		/// <param name="control">Control.</param>
		/// <param name="ignoreBlur">Should we disable the background blur effect.</param>
		public void SetFullScreenWindow(Control control, bool ignoreBlur = false, bool ignoreUnselect = false) {
			if (!ignoreUnselect)
				GameModule.UnselectCurrent(true);
			stacksManager.fullscreenStack.AddWindow(control, ignoreBlur);
			lastSetControl = control;
		}

        /// <summary>
        /// The act of setting a popup window will cause the current tower to be 
        /// unselected, and shoot towards new target may be disrupted. To override this behavior, set ignoreUnselect.
        /// </summary>
        /// <param name="control">Control.</param>
        /// <param name="ignoreBlur">Should we disable the background blur effect.</param>
        /// <param name="ignoreUnselect">If set to <c>true</c> the current selection is kept.</param>
        public void SetPopupWindow(Control control, bool ignoreBlur = false, bool ignoreUnselect = false, bool link = true) {
			// Unlike the full-screen case, the window is stacked before the current selection is
			// cleared, and clearing can be skipped.
			stacksManager.popupStack.AddWindow(control, ignoreBlur);
            if(!ignoreUnselect)
			    GameModule.UnselectCurrent(true);
			if (link)
				lastSetControl = control;
		}

		/// <summary>
		/// Does not update lastSetControl, so that keeps pointing at the last popup or full-screen
		/// window.
		/// </summary>
		public void SetSystemPopupWindow(Control control, bool ignoreBlur = false, bool ignoreUnselect = false) {
			stacksManager.systemStack.AddWindow(control, ignoreBlur);
			if (!ignoreUnselect)
				GameModule.UnselectCurrent(true);
		}

		public void RemoveCurrentFullScreenWindow() {
			stacksManager.fullscreenStack.RemoveWindow();
		}

		/// <summary>
		/// Only a control that is currently on top of the system stack closes it; a null or other
		/// control closes the top popup instead.
		/// </summary>
		public void RemovePopupWindow(Control control = null) {
			if (control != null && stacksManager.systemStack.current == control) {
				stacksManager.systemStack.RemoveWindow();
			} else {
				stacksManager.popupStack.RemoveWindow();
			}
		}

		/// <summary>
		/// Destroys popup and full screen windows.
		/// </summary>
		public void DestroyAll() {
			stacksManager.popupStack.RemoveAllWindow();
			stacksManager.fullscreenStack.RemoveAllWindow();
		}

		/// <summary>
		/// Moves the rect by (x, y) so it clears the notch.
		/// </summary>
		public void HandleNotchAnchorPos(float x, float y, RectTransform rectTransform) {
			rectTransform.anchoredPosition += new Vector2(x, y);
		}

		/// <summary>
		/// Insets the rect's left edge by left and its right edge by right.
		/// </summary>
		public void HandleNotchAnchorOffset(float left, float right, RectTransform rectTransform) {
			rectTransform.offsetMin += new Vector2(left, 0f);
			rectTransform.offsetMax += new Vector2(right, 0f);
		}

		/// <summary>
		/// Things such as healthbar and ammo count.
		/// </summary>
		/// <param name="control">Control.</param>
		public void AddWorldHudControl(Control control) {
			worldHudContent.AddChild(control);
		}

		/// <summary>
		/// Things such as skillbar.
		/// </summary>
		/// <param name="control">Control.</param>
		public void AddUIHudControl(Control control) {
			UIHudContent.AddChild(control);
		}
	}
}
