/*
 * Guides the player through a tutorial by placing a shared pointer next to the object that a goal
 * names, highlighting that object, and finishing the tutorial when the player acts on it. Each
 * frame Update searches the goals from last to first by GameObject name, focuses the first active,
 * usable match, and positions the pointer from its screen rectangle. Listeners are hooked to the
 * focused object's button, long press or input behaviour when it becomes the focus and is the last
 * goal. Any of those firing calls OnAction, which unhooks them, finishes the tutorial and clears
 * it. The pointer, its hold text and its animation are borrowed from the window manager's input
 * blocker in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using Bellanor;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
    public class TutorialPointerController : Control
    {
        private GameObject _pointer;
		private TextMeshProUGUI _holdText;
        private Animation _pointerAnimation;
        private Camera _camera;
        /// <summary>
        /// World-space scale of the pointer; UpdatePointer negates the X value to mirror it near
        /// the right edge.
        /// </summary>
        private float _pointerScale = 50f;
		/// <summary>
		/// Mirrored together with the pointer so the hold text reads the right way round inside the
		/// flipped pointer.
		/// </summary>
		private float _holdTextScale = 0.02f;

        Tutorial _tutorial;
		GameObject _currentFocusedObject;
        UIHighlight _currentHighlight;
		ButtonController _currentFocusedButton;
        LongPress _currentFocusedLongPress;
		InputBehaviour _currentFocusedInputBehavior;

		public Tutorial tutorial
		{
			get { return _tutorial; }
			set
			{
				if (_tutorial != value)
				{
					_tutorial = value;
					// Clearing the tutorial goes through each focus setter, which removes the
					// OnAction hooks and switches the highlight off, and then hides the pointer.
					if(_tutorial == null)
					{
						currentHighlight = null;
						currentFocusedButton = null;
						currentFocusedLongPress = null;
						currentFocusedInputBehavior = null;
						_currentFocusedObject = null;
						_pointer.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// Turns the highlight off on the old object before turning it on for the new one, so this
		/// control keeps at most one object highlighted.
		/// </summary>
		UIHighlight currentHighlight
		{
			get { return _currentHighlight; }
			set {
				if(_currentHighlight != value)
				{
					if (_currentHighlight != null)
						_currentHighlight.enableHighlight = false;
					
					_currentHighlight = value;
					
					if (_currentHighlight != null)
						_currentHighlight.enableHighlight = true;
				}
			}
		}
		/// <summary>
		/// Moves the OnAction listener from the old button to the new one; the equality guard
		/// prevents a second subscription to the same button.
		/// </summary>
		ButtonController currentFocusedButton
		{
			get { return _currentFocusedButton; }
			set {
				if(_currentFocusedButton != value)
				{
					if (_currentFocusedButton != null)
						_currentFocusedButton.onClick.RemoveListener(OnAction);
					
					_currentFocusedButton = value;
					
					if (_currentFocusedButton != null)
						_currentFocusedButton.onClick.AddListener(OnAction);
				}
			}
		}
		/// <summary>
		/// Also switches the pointer to the hold animation. Clearing this does not switch it back;
		/// Update calls SetNormalAnim when the focus moves.
		/// </summary>
		LongPress currentFocusedLongPress
		{
			get { return _currentFocusedLongPress; }
			set {
				if(_currentFocusedLongPress != value)
				{
					if (_currentFocusedLongPress!= null)
						_currentFocusedLongPress.onLongPressStart -= OnAction;
					
					_currentFocusedLongPress = value;
					
					if (_currentFocusedLongPress != null)
				{
						_currentFocusedLongPress.onLongPressStart += OnAction;
				    	SetLongPressAnim ();
					}
				}
			}
		}
	
		InputBehaviour currentFocusedInputBehavior
		{
			get { return _currentFocusedInputBehavior; }
			set {
				if(currentFocusedInputBehavior != value)
				{
					if (currentFocusedInputBehavior != null)
						_currentFocusedInputBehavior.OnMouseUp -= OnAction;
					
					_currentFocusedInputBehavior = value;
					
					if (currentFocusedInputBehavior != null)
						_currentFocusedInputBehavior.OnMouseUp += OnAction;
				}
			}
		}

		bool shouldShowPointer
		{
			get {
				// The pointer stays hidden while the chat view is visible.
				return !ViewChat.isVisible;
			}
		}

        protected override void Awake()
        {
            base.Awake();
            _pointer = WindowManager.instance.inputBlocker.pointer;
			_holdText = WindowManager.instance.inputBlocker.pointerHoldText;
            _pointerAnimation = WindowManager.instance.inputBlocker.pointerAnimation;
            // The popup canvas camera turns the computed screen position back into world space in
            // UpdatePointer.
            _camera = WindowManager.instance.stacksManager.popupStack.baseCanvas.worldCamera;
        }

        protected override void Start ()
		{
            SetNormalAnim();
		}
		
		void Update ()
		{
            bool hasFocused = false;

			if (tutorial != null)
			{
				if (!tutorial.IsFinished)
				{
					// Goals are scanned from last to first, so a later goal wins: if the objects
					// for goals A and B are both shown, B is focused.
					for (var i = tutorial.goals.Count-1; i >= 0; i--)
					{
						var objName = tutorial.goals[i].eventName;
						// The goal's event name must equal the name of a scene object, since the
						// lookup is by name.
						var obj = GameObject.Find(objName);

						if (obj != null && obj.activeInHierarchy)
						{
							var button = obj.GetComponent<UnityEngine.UI.Button>();
							var longPress = obj.GetComponent<LongPress>();
							var layer = WindowManager.instance.GetUILayer(obj.transform);

							bool onCurrentLayer = layer == WindowManager.instance.currentLayer || tutorial.ignoreCurrentLayerHighlight;

							// Skips a button that is disabled or sits on another UI layer. A
							// long-press goal whose object has a LongPress is still focused.
							if(button != null && (!button.interactable || !onCurrentLayer) && !(tutorial.goals[i].eTutorialEventType == eTutorialEventType.Longpress && longPress != null))
								continue;

							HighLight(obj);
							
							currentHighlight = obj.GetComponent<UIHighlight>();
							
							// Work here runs only when the focus moves, and listeners are hooked
							// only when the focused object belongs to the last goal.
							if (_currentFocusedObject != obj)
							{
                                SetNormalAnim();

								if(i == tutorial.goals.Count -1)
								{
									UpdateListeners(obj);
								}
								
								currentHighlight = obj.GetComponent<UIHighlight>();
							}
							
							_currentFocusedObject = obj;
							hasFocused = true;
							break;
						}
					}
				}
				else
				{
					_pointer.SetActive(false);
				}
			}

            // With no focus the pointer hides and the highlight clears, but the hooked listeners
            // stay in place.
            if (!hasFocused)
            {
				_pointer.SetActive(false);
                currentHighlight = null;
            }

			if(tutorial != null)
			{
				// Runs last so it overrides anything shown above while the tutorial is playing or
				// the input blocker is visible.
				if(tutorial.IsPlaying() || WindowManager.instance.inputBlocker.IsVisible())
					_pointer.SetActive(false);
			}
        }
        void SetNormalAnim()
        {
            _pointerAnimation.Play("TutorialPointer", PlayMode.StopAll);
			_holdText.gameObject.SetActive(false);
        }
        void SetLongPressAnim()
        {
			_pointerAnimation.Play("TutorialPointerHold", PlayMode.StopAll);
			_holdText.gameObject.SetActive(true);
			_holdText.text = Game.instance.text.GetText("tutorial_hold");
		}

		void HighLight(GameObject gObj)
		{
			// Starts visible, and each later check can hide it again, so the order of these steps
			// decides the final state.
			_pointer.SetActive(shouldShowPointer);
			  
			RectTransform rectTransform = gObj.GetComponent<RectTransform>();
			if (rectTransform != null)
			{
				Camera camera = WindowManager.FindCamera(rectTransform);
				if (camera != null)
				{
					Vector3[] worldCorners = new Vector3[4];
					rectTransform.GetWorldCorners (worldCorners);

					// Corner 0 is bottom-left and corner 2 is top-right of the rectangle.
					UpdatePointer (worldCorners [0],worldCorners [2],camera);	

					WindowStacksManager.UILayer currentLayer = WindowManager.instance.currentLayer;
					WindowStacksManager.UILayer newLayer =  WindowManager.instance.GetUILayer(camera);

					// A UI target on a layer other than the current one hides the pointer unless
					// the tutorial ignores layers.
					if (currentLayer != newLayer && !tutorial.ignoreCurrentLayerHighlight)
					{
						_pointer.SetActive(false);
					}
				}
				else
				{
					_pointer.SetActive(false);
				}
			}
			else if(gObj.GetComponent<Collider2D>() != null && IsoCamera.currentIsoCam != null)
			{
		
				// A world object uses its collider bounds seen through the iso camera, and is
				// hidden whenever any UI layer is open.
				UpdatePointer(gObj.GetComponent<Collider2D>().bounds.min,gObj.GetComponent<Collider2D>().bounds.max,IsoCamera.currentIsoCam.GetComponent<Camera>());

				if (WindowManager.instance.currentLayer != WindowStacksManager.UILayer.None)
				{
					_pointer.SetActive(false);
				}
			}
			else
			{
				_pointer.SetActive(false);
			}
		}

        private void UpdatePointer(Vector3 worldBottomLeft, Vector3 worldTopRight, Camera cam)
        {
            var bl = cam.WorldToScreenPoint(worldBottomLeft);
            var tr = cam.WorldToScreenPoint(worldTopRight);
            // The viewport position of the target's top-right corner, from 0 to 1 on each axis,
            // chooses the side for the pointer.
            var tmpTr = cam.ScreenToViewportPoint(tr);

            var height = tr.y - bl.y;

            Vector3 pos = Vector3.zero;
            Vector3 rot = Vector3.zero;
			Vector3 _pointerScaleVector = new Vector3(_pointerScale, _pointerScale, 1);
			Vector3 _holdTextScaleVector = new Vector3(_holdTextScale, _holdTextScale, 1f);

            // Example: top-right at viewport (0.5, 0.3) puts the pointer on that corner unrotated;
            // at (0.5, 0.9) it is moved down by the target height and turned -90 degrees.
            if (tmpTr.x < 0.8)
            {
                if (tmpTr.y < 0.8)
                {
                    //Bottom left
                    pos = tr;
                }
                else
                {
                    pos = tr + new Vector3(0, -height, 0);
                    rot = new Vector3(0, 0, -90f);
                }
            }
            else
            {
                //Flip X
                _pointerScaleVector = new Vector3(-_pointerScale, _pointerScale, 1);
				_holdTextScaleVector = new Vector3(-_holdTextScale, _holdTextScale, 1f);
                if (tmpTr.y > 0.8)
                {
                    //Top right
                    pos = bl;
                    rot = new Vector3(0, 0, 90f);
                }
                else
                {
                    pos = bl + new Vector3(0, height, 0);
                }
            }

            pos = _camera.ScreenToWorldPoint(pos);

            // The depth is fixed at -1 whatever the camera returns.
            _pointer.transform.position = new Vector3(pos.x, pos.y, -1);
			_pointer.transform.localScale = _pointerScaleVector;
			_pointer.transform.localEulerAngles = rot;
			_holdText.transform.localScale = _holdTextScaleVector;
        }

		void UpdateListeners(GameObject obj)
		{
			var currentButton = obj.GetComponent<ButtonController>();
			var currentLongPress = obj.GetComponentInChildren<LongPress>();
			var input = obj.GetComponent<InputBehaviour>();

			// A long-press last goal listens only to a LongPress on the object or its children.
			// Any other goal uses the button, and falls back to the input behaviour only when
			// there is no button.
			if (tutorial.goals[tutorial.goals.Count-1].eTutorialEventType == eTutorialEventType.Longpress)
			{
				currentFocusedButton = null;
				currentFocusedLongPress = currentLongPress;
				currentFocusedInputBehavior = null;
			}
			else 
			{
				currentFocusedButton = currentButton;
				currentFocusedLongPress = null;
				currentFocusedInputBehavior = (currentButton == null)? input:null;
			}
		}

		void OnAction()
		{
			// Unhooks every listener before finishing so no second callback can finish the
			// tutorial again; clearing the tutorial then also hides the pointer.
			currentFocusedButton = null;
			currentFocusedLongPress = null;
			currentFocusedInputBehavior = null;
			
			tutorial.Finish();
			tutorial = null;
			currentHighlight = null;
		}
	}
}
