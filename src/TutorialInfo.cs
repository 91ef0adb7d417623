/*
 * Shows one speech-bubble panel of tutorial pages. Start keeps the data's non-highlight events,
 * spawns the character animation for the last event's type and shows the first page. LateUpdate
 * pages forward on a left mouse release and back through backButton. A release on the last page,
 * or the timeout, finishes the panel; it then animates out, unlocks input and destroys itself.
 * Each page sets the input blocker opacity, may grant gems once, and may focus the blocker on the
 * page's highlight target. Dev builds offer a skip-all dialog on right click or a fast double
 * click.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;

namespace Bellanor
{
	public class TutorialInfo : MonoBehaviour
	{
		/// <summary>
		/// Seconds a panel must show before a click advances it. It is also the double-click window
		/// in OnMouseUp.
		/// </summary>
		const float MIN_TIME_SHOW_INFO        = 0.5f;

		public SkeletonAnimation anim;
		public TextMeshProUGUI   text;
		public Transform         spineRoot;
		public Button            backButton;
		public Image             nextButton;
		public AnimationClip     slideIn;
		public AnimationClip     slideOut;

		[HideInInspector]
		public float timeout                                  = -1;
		[HideInInspector]
		public bool  isFirst;
		[HideInInspector]
		public bool  isLast;
		[HideInInspector]
		public bool  forceBlockAll;

		public TutorialInfoData         data;

		bool                            _finished;
		float                           _time;
		float                           _lastClickTime;
		int                             _currentInfoIndex;
		List<TutorialEvent>             _events               = new List<TutorialEvent>();
		string                          _animName;
		bool                            _backClicked;
		bool                            _freeGemsGiven;
		bool                            _isAnimatingOut;

		void Start()
		{
			// Starts as Highlight, so if every event is a highlight the switch reaches the assert.
			eTutorialInfoType lastInfoType                    = eTutorialInfoType.Highlight;
			foreach (var evt in data.events)
			{
				if (evt.tutorialType == eTutorialInfoType.Highlight)
					continue;

				_events.Add(evt);
				lastInfoType = evt.tutorialType;
			}

			switch (lastInfoType)
			{
			case eTutorialInfoType.InfoLeft:
			case eTutorialInfoType.InfoLeftLowBubble:
				{
					anim = Game.instance.assets.CloneGameObject<SkeletonAnimation>("InfoCousinLeft");
				}
				break;

			case eTutorialInfoType.InfoRight:
				{
					anim = Game.instance.assets.CloneGameObject<SkeletonAnimation>("InfoCousinRight");
				}
				break;

			case eTutorialInfoType.InfoRightBarman:
				{
					anim = Game.instance.assets.CloneGameObject<SkeletonAnimation>("InfoBarmanRight");
				}
				break;

			case eTutorialInfoType.InfoRightCarpenter:
				{
					anim = Game.instance.assets.CloneGameObject<SkeletonAnimation>("InfoCarpenterRight");
				}
				break;

			default:
				{
					Debug.Assert(false, "wrong enum" + lastInfoType.ToString());
				}
				break;
			}
			anim.transform.SetParent(spineRoot, false);
			backButton.onClick.AddListener(OnBackClick);
			UpdateInfo();
			AnimIn();
		}

		void OnBackClick()
		{
			_backClicked = true;
		}

		/// <summary>
		/// Static, so only one skip dialog can be open across all panels. The dialog callback
		/// resets it.
		/// </summary>
		static bool _skipAllTutorialDlg = false;

		void UpdateInfo()
		{
			text.text                                         = _events[_currentInfoIndex].GetFormattedText();
			string newAnimName                                = data.events[_currentInfoIndex].GetAnimation();
			if (_animName != newAnimName)
			{
				_animName                                     = newAnimName;
				anim.AnimationName                            = _animName;
			}
			text.ForceMeshUpdate();
			WindowManager.instance.inputBlocker.BlockAll(_events[_currentInfoIndex].GetAlpha());
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick);
			// Gems are granted at most once per panel. The amount added is FakeGemAmount, not the
			// parsed count, and ForceCannotPayWithGems blocks spending them.
			if (_events[_currentInfoIndex].GetGiveFreeGems() > 0 && _freeGemsGiven == false)
			{
				_freeGemsGiven                                = true;
				Game.instance.user.Gems.value                 = Game.instance.user.Gems.value + Game.instance.user.FakeGemAmount;
				Game.instance.user.ForceCannotPayWithGems     = true;
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_CollectGems);

				FxSource source                               = GetComponentInChildren<FxSource>();
				if (source != null)
					Game.instance.fxManager.GemsFxToGemsTarget(10, source.fxSource.transform.position, WindowManager.instance.stacksManager.popupStack.baseCanvas.worldCamera);
			}
		}

		void LateUpdate()
		{
			_time                                            += Time.deltaTime;
			// Needs a left-button release after the minimum time. A click at 0.3 s is ignored.
			bool nextEvent                                    = Input.GetMouseButtonUp(0) && _time > MIN_TIME_SHOW_INFO;

			backButton.gameObject.SetActive(_currentInfoIndex > 0);
			nextButton.gameObject.SetActive(_currentInfoIndex < _events.Count - 1);

			// Back takes priority over next. A forward click on the last page does not page, so it
			// falls to the else branch and finishes the panel.
			if ((!_backClicked && nextEvent && _currentInfoIndex < _events.Count - 1) || 
				(_backClicked && _currentInfoIndex > 0))
			{
				if (!_backClicked) ++_currentInfoIndex;
				else --_currentInfoIndex;
				UpdateInfo();
			}
			else if (!_finished)
			{
				// Entered only while unfinished, so once true _finished is never cleared.
				_finished                                     = nextEvent;
				if (timeout > 0)
					_finished                                |= _time > timeout;
			}

			_backClicked                                      = false;
			if (_finished)
			{
				// AnimOut ignores calls after the first, so reaching this every frame starts the
				// exit only once.
				if (gameObject.activeInHierarchy)
				{
					AnimOut(() => 
					{
						Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuClose);
						WindowManager.instance.inputBlocker.UnLock();
						Game.instance.DestroyObject(gameObject);
					});
				}
				return;
			}

			if (Input.GetMouseButtonUp(1))
				SkipTutorials();

			if (_events[_currentInfoIndex].showHighlight)
				UpdateHighlight(_events[_currentInfoIndex].highLight, _time < MIN_TIME_SHOW_INFO || forceBlockAll);
		}

		void OnDestroy()
		{
			if (WindowManager.instance != null)
			{
				WindowManager.instance.inputBlocker.UnLock();
			}
		}

		void SkipTutorials()
		{
			if (!Bootstrap.instance.buildSettings.IsDevVersion())
				return;
			
			if (!_skipAllTutorialDlg)
			{
				_skipAllTutorialDlg = true;
				OkCancelPopupControl.ShowDialog(Game.instance.text.GetText("tutorial_skip_all"), (result) => 
					{
						if (result)
						{
							Game.instance.views.GetLayoutView<ViewTutorial>().SkipAllTutorials();
						}
						_skipAllTutorialDlg = false;
					});				
			}
		}

		void OnMouseUp()
		{
			// Two mouse-ups on this object within 0.5 s of real time count as a skip request.
			if (Time.realtimeSinceStartup - _lastClickTime < MIN_TIME_SHOW_INFO)
			{
				SkipTutorials();
			}
			_lastClickTime = Time.realtimeSinceStartup;
		}

		public bool Finished()
		{
			return _finished;
		}

		void UpdateHighlight(string highLight, bool blockAll)
		{
			if (highLight == null)
				return;

			var go                                            = GameObject.Find(highLight);
			if (go != null)
			{
				HighLight(go, blockAll, false);
			}
		}

		void HighLight(GameObject obj, bool blockAll, bool showPointer)
		{
			var rtrn = obj.GetComponent<RectTransform>();
			if (rtrn != null)
			{
				var cam                                       = WindowManager.FindCamera(rtrn);
				if (cam != null)
					WindowManager.instance.inputBlocker.Focus(rtrn, cam, blockAll, showPointer);
			}
			else if (IsoCamera.currentIsoCam != null)
			{
				// World objects have no RectTransform: the iso camera is moved toward the object,
				// six units above it, before the blocker focuses it.
				IsoCamera.currentIsoCam.SetWantedZoomAndPosition(12, obj.transform.position.x, obj.transform.position.y + 6, -1);
				WindowManager.instance.inputBlocker.Focus(obj, IsoCamera.currentIsoCam.camera, blockAll, showPointer);
			}
		}

		public void AnimIn()
		{
			if (isFirst && GetComponent<Animation>() != null)
				GetComponent<Animation>().Play(slideIn.name, PlayMode.StopAll);
		}

		/// <summary>
		/// The slide-out plays only for the last panel of a sequence while it is active. Otherwise
		/// onComplete fires immediately. Only the first call acts.
		/// </summary>
		public void AnimOut(Action onComplete)
		{
			if (_isAnimatingOut)
				return;

			_isAnimatingOut                                   = true;
			if (isLast && GetComponent<Animation>() != null && gameObject.activeInHierarchy)
				StartCoroutine(GetComponent<Animation>().PlayWithOptions(PlayMode.StopAll, slideOut.name, null, onComplete));
			else
				Utils.Fire(onComplete);
		}
	}
}
