/*
 * Runs the objectives side panel for the active Tutorial: it shows the tutorial's description,
 * slides the panel in and out, and each frame points at the goal object the player should use.
 * SetTutorial installs a tutorial and opens the panel, and for a single unlock-item or level-up
 * goal it builds an IObjective whose own Update decides completion. Update looks up goals by scene
 * object name, highlights the first usable one, and hooks its Button click or InputBehaviour
 * mouse-up so that clicking it finishes the tutorial. Clearing the tutorial through the
 * currentTuto setter removes those hooks, clears the text and pointer, and closes the panel. Awake
 * borrows the pointer and popup camera from WindowManager, so WindowManager.instance must exist
 * before this component wakes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class ObjectivesPanel : MonoBehaviour
	{
		public Animation anim;
		public AnimationClip showMenu;
		public AnimationClip hideMenu;
		public ButtonController toggleButton;
		public ButtonController helpButton;
		public TMPro.TextMeshProUGUI descriptionText;

		private GameObject _pointer;
		private Animation _pointerAnimation;
		/// <summary>
		/// Uniform pointer scale in x and y. UpdatePointer negates the x value to mirror the
		/// pointer horizontally.
		/// </summary>
		private float _pointerScale = 50.0f;
		private Camera _popupCamera;

		/// <summary>
		/// Backing field only. Assign through currentTuto so that setting null also runs the
		/// cleanup.
		/// </summary>
		private Tutorial _currentTuto;

		/// <summary>
		/// True while the panel is shown. ToggleShowInternal flips it together with the clip it
		/// plays, so set it nowhere else or the show and hide clips swap.
		/// </summary>
		private bool _show = false;
		/// <summary>
		/// Object focused in the previous frame. Update compares against it so that listeners and
		/// UIHighlight are swapped only when the focus moves.
		/// </summary>
		private GameObject _currentFocusObj;
		private UIHighlight _currentHightLight;
		private Button _targetUiButton;
		private InputBehaviour _targetGameObject;
		private IObjective _currentSpecificObjective;

		/// <summary>
		/// Setting null runs ShutDownCurrentObjective. Every path that ends a tutorial (Update,
		/// both click handlers, SetTutorial(null)) therefore also drops listeners, text and
		/// pointer. Assigning a non-null tutorial has no side effect.
		/// </summary>
		private Tutorial currentTuto
		{
			get { return _currentTuto;}
			set {
				_currentTuto = value;
				if (_currentTuto == null)
				{
					ShutDownCurrentObjective();
				}
			}
		}

		private void Awake()
		{
			_pointer = WindowManager.instance.inputBlocker.pointer;
			_pointerAnimation = WindowManager.instance.inputBlocker.pointerAnimation;
			_popupCamera = WindowManager.instance.stacksManager.popupStack.baseCanvas.worldCamera;
		}

		private void Start()
		{
			toggleButton.onClick.AddListener(OnShowClick);
			helpButton.onClick.AddListener(OnInfoClick);
		}

		private void OnDestroy()
		{
			// Removes exactly the two listeners Start added, so that the buttons keep no reference
			// to a destroyed panel.
			toggleButton.onClick.RemoveListener(OnShowClick);
			helpButton.onClick.RemoveListener(OnInfoClick);
		}

		private void Update()
		{
			bool foundOneHighlight = false;
			if (currentTuto != null)
			{
				// A tutorial that finished on its own, for example through autoFinishIfNoGoal, is
				// dropped here. Returning skips the rest of the frame, because the setter has
				// already shut the objective down and closed the panel.
				if (currentTuto.IsFinished)
				{
					currentTuto = null;
					return;
				}

				UpdateTexts();

				// Goals are scanned from last to first, so later goals win. With goals [A, B] both
				// present and usable, B is highlighted. GameObject.Find matches eventName against
				// active object names, so eventName must equal the scene object's name exactly.
				for (int i = currentTuto.goals.Count - 1; i >= 0 ; --i)
				{
					string eventName = currentTuto.goals[i].eventName;

					GameObject obj = GameObject.Find(eventName);
					if (obj != null)
					{
						UnityEngine.UI.Button buttonComponent = obj.GetComponent<UnityEngine.UI.Button>();
						// Objects without a Button always qualify. A Button qualifies only while
						// interactable, so a greyed-out button falls through to an earlier goal.
						if (buttonComponent == null || buttonComponent.interactable)
						{
							HighLight(obj, true);
							if (_currentFocusObj != obj)
							{
								// Click listeners are attached only when the focused object is the
								// last goal. Clicking an earlier goal's object highlights it but
								// does not finish the tutorial.
								if (i == currentTuto.goals.Count - 1)
								{
									UpdateListeners(obj);
								}

								// At most one UIHighlight is lit: the previous one is switched off
								// before the new one is switched on.
								if (_currentHightLight != null)
								{
									_currentHightLight.enableHighlight = false;
								}
								_currentHightLight = obj.GetComponent<UIHighlight>();
								if (_currentHightLight != null)
								{
									_currentHightLight.enableHighlight = true;
								}
							}
							_currentFocusObj = obj;
							foundOneHighlight = true;
							break;
						}
					}
				}
			}

			// No tutorial, or no goal object found this frame: hide the pointer and release the
			// highlight. _currentFocusObj keeps its old value.
			if (!foundOneHighlight)
			{
				_pointer.SetActive(false);
				if (_currentHightLight != null)
				{
					_currentHightLight.enableHighlight = false;
					_currentHightLight = null;
				}
			}

			if (_currentSpecificObjective != null)
			{
				// IObjective.Update returns true on completion. Finish runs before currentTuto is
				// nulled, so the tutorial records its flag before the shutdown clears the panel.
				bool objectiveFinished = _currentSpecificObjective.Update();
				if (objectiveFinished)
				{
					if (currentTuto != null)
					{
						currentTuto.Finish();
					}
					currentTuto = null;
					_currentSpecificObjective = null;
				}
			}

			if (currentTuto != null)
			{
				// Hides the pointer that HighLight just placed whenever the tutorial's info
				// sequence is playing or the input blocker is visible.
				if (currentTuto.IsPlaying() || WindowManager.instance.inputBlocker.IsVisible())
				{
					_pointer.SetActive(false);
				}
			}

			// Closes the panel once neither a tutorial nor a specific objective remains.
			if (currentTuto == null && _currentSpecificObjective == null && _show)
			{
				ToggleShowInternal();
			}
		}

		/// <summary>
		/// Keeps one Button subscription: OnButtonClick moves from the previous button to the new
		/// one. When the object has no Button, OnObjectClick is added to its InputBehaviour
		/// instead, once per distinct InputBehaviour.
		/// </summary>
		private void UpdateListeners(GameObject obj)
		{
			var button = obj.GetComponent<UnityEngine.UI.Button>();
			if (_targetUiButton != null)
			{
				if (button != _targetUiButton)
				{
					_targetUiButton.onClick.RemoveListener(OnButtonClick);
					_targetUiButton = button;
					if (_targetUiButton != null)
					{
						_targetUiButton.onClick.AddListener(OnButtonClick);
					}
				}
			}
			else if (button != null)
			{
				_targetUiButton = button;
				_targetUiButton.onClick.AddListener(OnButtonClick);
			}

			if (button == null)
			{
				InputBehaviour inputBehaviour = obj.GetComponent<InputBehaviour>();
				if (inputBehaviour != null && _targetGameObject != inputBehaviour)
				{
					inputBehaviour.OnMouseUp += OnObjectClick;
					_targetGameObject = inputBehaviour;
				}
			}
		}

		/// <summary>
		/// Unsubscribes itself first, then finishes the tutorial. Nulling currentTuto triggers
		/// ShutDownCurrentObjective.
		/// </summary>
		private void OnButtonClick()
		{
			_targetUiButton.onClick.RemoveListener(OnButtonClick);

			currentTuto.Finish();
			currentTuto = null;

			if (_currentHightLight != null)
			{
				_currentHightLight.enableHighlight = false;
			}
		}

		private void OnObjectClick()
		{
			_targetGameObject.OnMouseUp -= OnObjectClick;

			currentTuto.Finish();
			currentTuto = null;
		}

		/// <summary>
		/// Undoes what Update and UpdateListeners set up (highlight, both kinds of listener, text,
		/// pointer, focus) and closes the panel if it is open. It is reached through the
		/// currentTuto setter.
		/// </summary>
		void ShutDownCurrentObjective()
		{
			if (_currentHightLight != null)
			{
				_currentHightLight.enableHighlight = false;
			}
			if (_targetUiButton != null)
			{
				_targetUiButton.onClick.RemoveListener(OnButtonClick);
				_targetUiButton = null;
			}
			if(_targetGameObject != null)
			{
				_targetGameObject.OnMouseUp -= OnObjectClick;
				_targetGameObject = null;
			}
			descriptionText.text = string.Empty;

			_pointer.SetActive(false);

			_currentFocusObj = null;

			if (_show)
			{
				ToggleShowInternal();
			}
		}

		/// <summary>
		/// currentTuto is assigned before the objective is reset, so passing null shuts everything
		/// down first. Null or IgnoreObjective only closes the panel. Otherwise the panel object is
		/// activated and opened.
		/// </summary>
		public void SetTutorial(Tutorial tuto)
		{
			currentTuto = tuto;
			_currentSpecificObjective = null;
			if(tuto == null || tuto.IgnoreObjective)
			{
				if (_show)
				{
					ToggleShowInternal();
				}
				return;
			}

			gameObject.SetActive(true);

			if (!_show)
			{
				ToggleShowInternal();
			}
			// Only single-goal tutorials of these three goal types get a dedicated IObjective. Any
			// other tutorial progresses only when the highlighted object is clicked.
			if (currentTuto.goals.Count == 1)
			{
				if (currentTuto.goals[0].eTutorialEventType == eTutorialEventType.UnlockItemGoal)
				{
					_currentSpecificObjective = new UnlockItemObjective(currentTuto.goals[0].eventName, currentTuto.description);
				}
				else if (currentTuto.goals[0].eTutorialEventType == eTutorialEventType.LevelUpWorkerGoal)
				{
					_currentSpecificObjective = new LevelUpWorkerObjective(currentTuto.goals[0].eventName);
				}
				else if (currentTuto.goals[0].eTutorialEventType == eTutorialEventType.LevelUpPlayerGoal)
				{
					_currentSpecificObjective = new LevelUpPlayerObjective(currentTuto.goals[0].eventName, currentTuto.description);
				}
			}


			UpdateTexts();
		}

		private void OnInfoClick()
		{
			if (currentTuto != null)
			{
				_pointer.SetActive(false);
				currentTuto.PlayHelpSequence();
			}
		}

		/// <summary>
		/// Chooses the hide or show clip from the current state, then flips _show. StopAll cuts off
		/// a clip that is still playing.
		/// </summary>
		private void ToggleShowInternal()
		{
			animation.Play(_show ? hideMenu.name : showMenu.name, PlayMode.StopAll);
			_show = !_show;
		}

		/// <summary>
		/// Toggles only when there is something to show. Otherwise it posts a localized info
		/// message instead.
		/// </summary>
		private void OnShowClick()
		{
			if (currentTuto != null ||
			    _currentSpecificObjective != null ||
			    _currentFocusObj != null ||
			    _currentHightLight != null)
			{
				ToggleShowInternal();
			}
			else
			{
				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_no_active_tutorial"), InfoPanel.MessageType.Info);
			}
		}

		/// <summary>
		/// UI objects use their RectTransform corners and canvas camera, and world objects use
		/// their collider2D bounds and the iso camera. The pointer is hidden when a UI object sits
		/// on a layer other than the current one, when a world object is targeted while any UI
		/// layer is open, or when neither path applies.
		/// </summary>
		protected void HighLight(GameObject obj, bool showPointer)
		{
			_pointer.SetActive(showPointer);
			if (!showPointer)
			{
				return;
			}

			RectTransform rt = obj.GetComponent<RectTransform>();
			if (rt != null)
			{
				Camera cam = WindowManager.FindCamera(rt);
				if (cam != null)
				{
					_pointer.SetActive(true);
					Vector3[] fourCornersArray = new Vector3[4];
					rt.GetWorldCorners(fourCornersArray);

					// GetWorldCorners fills the corners clockwise from bottom-left, so index 0 is
					// bottom-left and index 2 is top-right.
					UpdatePointer(fourCornersArray[0], fourCornersArray[2], cam );

					WindowStacksManager.UILayer currentLayer = WindowManager.instance.currentLayer;
					WindowStacksManager.UILayer objectLayer = WindowManager.instance.GetUILayer(cam);
					if(currentLayer != objectLayer )
					{
						_pointer.SetActive(false);
					}
				}
				else
				{
					_pointer.SetActive(false);
				}
			}
			else if (obj.collider2D != null && IsoCamera.currentIsoCam != null)
			{
				UpdatePointer(obj.collider2D.bounds.min, obj.collider2D.bounds.max, IsoCamera.currentIsoCam.camera);
				if(WindowManager.instance.currentLayer != WindowStacksManager.UILayer.None)
				{
					_pointer.SetActive(false);
				}
			}
			else
			{
				_pointer.SetActive(false);
			}
		}

		public void UpdateTexts()
		{
			if (_currentSpecificObjective != null)
			{
				descriptionText.text = _currentSpecificObjective.GetDescription();
			}
			else
			{
				descriptionText.text = Game.instance.text.GetText(currentTuto.description);
			}
		}

		/// <summary>
		/// Picks the anchor corner and orientation from where the target's top-right corner falls
		/// in the viewport. At (0.5, 0.5) the pointer sits at the top-right. At (0.5, 0.9) it is
		/// lowered by the target height and turned -90°. At (0.9, 0.5) it is mirrored at the
		/// top-left. At (0.9, 0.9) it is mirrored and turned 90° at the bottom-left.
		/// </summary>
		void UpdatePointer(Vector3 worldBottomLeft, Vector3 worldTopRight, Camera cam)
		{
			Vector3 screenBottomLeft = cam.WorldToScreenPoint(worldBottomLeft);
			Vector3 screenTopRight = cam.WorldToScreenPoint(worldTopRight);

			Vector3 viewPortTopRight = cam.ScreenToViewportPoint(screenTopRight);

			float height = screenTopRight.y - screenBottomLeft.y;
			Vector3 finalPos = Vector3.zero;
			Vector3 finalRotation = Vector3.zero;
			Vector3 finalScale = new Vector3(_pointerScale, _pointerScale, 1.0f);
			if (viewPortTopRight.x < 0.8f)
			{
				if (viewPortTopRight.y < 0.8f)
				{
					finalPos = screenTopRight;
				}
				else
				{
					finalPos = screenTopRight + new Vector3(0, -height, 0);
					finalRotation = new Vector3(0, 0, -90);
				}
			}
			else if (viewPortTopRight.y > 0.8f)
			{
				finalPos = screenBottomLeft;
				finalScale = new Vector3(-_pointerScale, _pointerScale, 1.0f);
				finalRotation = new Vector3(0, 0, 90);
			}
			else
			{
				finalPos = screenBottomLeft + new Vector3(0, height, 0);
				finalScale = new Vector3(-_pointerScale, _pointerScale, 1.0f);
			}

			// Convert the screen coordinates of the button to world coordinates.
			finalPos = _popupCamera.ScreenToWorldPoint(finalPos);

			// Depth is forced to -1 whatever z the conversion returns.
			_pointer.transform.position = new Vector3(finalPos.x, finalPos.y, -1.0f);
			_pointer.transform.localScale = finalScale;
			_pointer.transform.localEulerAngles = finalRotation;
			_pointerAnimation.Play("TutorialPointer", PlayMode.StopAll);
		}
	}
}
