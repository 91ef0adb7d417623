using System.Collections.Generic;
using UnityEngine;

namespace Bellanor
{
/// <summary>
/// A scripted tutorial: an optional intro tutorial, then an intro sequence, goals tracked by the
/// objective panel, and a help sequence the player can replay.
/// </summary>
public class Tutorial : MonoBehaviour
{
	/// <summary>
	/// Bits of Tutorials.Flag1 with a meaning of their own. Bit 0 belongs to flag 0, which no
	/// tutorial sets, so it is set only by Tutorials.SetAllFlags (skip all).
	/// </summary>
	[System.Flags]
	public enum TutorialMask : long
	{
		NONE = 0,
		TUTORIAL_SKIPPED = 1L << 0,
	}

	public Tutorial tutorialIntroPrefab;
	private Tutorial _tutorialIntro;

	// For the new generic info
	public float timeToStart = 2.0f;
	public string title;
	public string description;
	public string goal;

	public bool canStartOverFullScreen;
	// The pointer also targets objects outside the current UI layer.
	public bool ignoreCurrentLayerHighlight;
	public bool forceBlockInput;

	public bool autoFinishIfNoGoal;

	public bool setServerFlag = true;

	[HideInInspector] public List<TutorialGoal> goals = new List<TutorialGoal>();


	[HideInInspector] public List<TutorialEvent> sequence = new List<TutorialEvent>();
	[HideInInspector] public List<TutorialEvent> intro = new List<TutorialEvent>();

	// The code will try to detect this and self destroy the object once finished
	private bool _finished;
	private int _currentEventIndex = -1;

	private int _flagToSet = -1;

	private ServerCommand _command = new ServerCommand();

	private bool _introPlayed;
	private bool _sequencePlaying;
	List<TutorialGenericInfoPlayer> _currentSequencePlayer;

	private bool _ignoreObjective;

	private float _isoCamSpeed = 25.0f;

	private List<TutorialGenericInfoPlayer> _tutorialIntroPlayers = new List<TutorialGenericInfoPlayer>();
	private List<TutorialGenericInfoPlayer> _tutorialHelpPlayers = new List<TutorialGenericInfoPlayer>();

	public bool IsFinished 
	{
		get
		{
			return _finished;
		}
	}

	public bool IgnoreObjective 
	{
		get
		{
			return _ignoreObjective;
		}
	}
		
	/// <summary>
	/// With an intro prefab, that intro plays first under flag 0 and this tutorial's own setup
	/// waits in Update until it finishes.
	/// </summary>
	public void Play(int flagToSet, bool ignoreObjective)
	{
		_flagToSet = flagToSet;
		_ignoreObjective = ignoreObjective;

		if (tutorialIntroPrefab != null)
		{
			_tutorialIntro = GameObject.Instantiate(tutorialIntroPrefab) as Tutorial;
			_tutorialIntro.Play(0, ignoreObjective);
			return;
		}

		PlayInternal();
	}

	private void PlayInternal()
	{
		// prepare players
		SetupTutorialPlayers(sequence, _tutorialHelpPlayers);
		SetupTutorialPlayers(intro, _tutorialIntroPlayers);

		Game.instance.views.GetLayoutView<ViewNavigation>().GetObjectivesPanel().SetTutorial(this);
	}

	// not good to call this because some tutorial uses this method to update data and some sets the data on generation :\
	public void SetFlag(int flagToSet)
	{
		_flagToSet = flagToSet;
	}

	// internal use only
	private List<TutorialInfoData> BuildInfosData(List<TutorialEvent> events)
	{
		List<TutorialInfoData> datas = new List<TutorialInfoData>();

		if (events.Count == 0)
		{
			return datas;
		}

		TutorialInfoData currentData = new TutorialInfoData();
		datas.Add(currentData);

		var currentEvent = events[0];
		currentEvent.ParseParams();
		currentData.infoType = currentEvent.tutorialType;
		currentData.events.Add(currentEvent);

		for (int i = 1; i < events.Count; ++i)
		{
			var endEvent = events[i];
			endEvent.ParseParams();

			if (endEvent.tutorialType == eTutorialInfoType.Highlight)
			{
				// check if there is a event type change before the high light
				// if not, for everything in the message until the change, set the hight light to the right object
				for (int j = i - 1; j >= 0; --j)
				{
					if (events[j].tutorialType == eTutorialInfoType.Highlight)
					{
						break;
					}

					events[j].highLight = endEvent.eventName;
				}
			}                                                                                               
			else if (endEvent.tutorialType != currentEvent.tutorialType)
			{
				currentData.events.Add(endEvent);

				// A type change closes the group with this event, and the next group takes the
				// type of the event after it, which is then skipped as the group opener.
				if (i < events.Count - 1)
				{
					currentData = new TutorialInfoData();

					// if the next one is a HL, then the current one is the same type as the one before
					currentData.infoType = events[i + 1].tutorialType;
					datas.Add(currentData);

					currentEvent = events[i + 1];
					continue;
				}
			}
			else
			{
				currentData.events.Add(endEvent);
			}

			if (endEvent.tutorialType != eTutorialInfoType.Highlight)
			{
				currentEvent = events[i];
			}
		}

		return datas;
	}

	private void SetupTutorialPlayers(List<TutorialEvent> events, List<TutorialGenericInfoPlayer> tutorialPlayers)
	{
		tutorialPlayers.Clear();
		List<TutorialInfoData> datas = BuildInfosData(events);
		foreach (var data in datas)
		{
			TutorialGenericInfoPlayer player = new TutorialGenericInfoPlayer();
			player.data = data;
			tutorialPlayers.Add(player);
		}
	}

	public void PlayHelpSequence()
	{
		PlaySequenceInternal(_tutorialHelpPlayers);
	}

	void PlaySequenceInternal(List<TutorialGenericInfoPlayer> sequence)
	{
		if (sequence.Count == 0)
		{
			return;
		}
		
		_currentSequencePlayer = sequence;
		_sequencePlaying = true;
		_currentEventIndex = 0;
		// The first bubble is flagged first, and also last when it is the only one.
		sequence[_currentEventIndex].Init(true, sequence.Count == 1, forceBlockInput);

		if(IsoCamera.currentIsoCam != null)
		{
			// let the tuto free it
			IsoCamera.currentIsoCam.ForceCameraLock = true;
			IsoCamera.currentIsoCam.zoomSpeed = 5.0f;
		}
	}

	public bool IsPlaying()
	{
		return _sequencePlaying;
	}

	public void Update()
	{
		if(_tutorialIntro != null)
		{
			bool introFinished = _tutorialIntro.IsFinished;
			if(introFinished && !Game.instance.views.IsInTransition())
			{
				_tutorialIntro.Finish();

				Game.instance.DestroyObject(_tutorialIntro.gameObject);

				_tutorialIntro = null;

				PlayInternal();
			}
			return;
		}

		// The intro sequence waits until no full-screen layer is open, unless the tutorial may
		// start over one, and until no sequential game events are running.
		if (!_introPlayed && _flagToSet != -1)
		{
			WindowStacksManager.UILayer currentLayer = WindowManager.instance.currentLayer;
			bool layerAllowed = 
				canStartOverFullScreen || 
				currentLayer == WindowStacksManager.UILayer.None;
			bool canStart = layerAllowed && !Game.instance.inSequentialEvents;

			if (canStart)
			{
				PlaySequenceInternal(_tutorialIntroPlayers);

				_introPlayed = true;
			}

			return;
		}

		if (_currentEventIndex == -1)
		{
			return;
		}

		// update the current one playing
		var tutoPlayer = _currentSequencePlayer[_currentEventIndex];
		bool finished = tutoPlayer.Update();

		// check for next tutorial
		if (finished)
		{
			_currentEventIndex++;

			// we are done
			if (_currentEventIndex == _currentSequencePlayer.Count)
			{
				_currentEventIndex = -1;
				_sequencePlaying = false;

				RestoreCamera();

				// clear potential all blocking
				WindowManager.instance.inputBlocker.ResetBackgroundOpacity();

				if (goals.Count == 0 && autoFinishIfNoGoal)
				{
					Finish();
				}
			}
			else
			{
				_currentSequencePlayer[_currentEventIndex].Init(false, _currentEventIndex == _currentSequencePlayer.Count - 1, forceBlockInput);
			}
		}
	}

	public void RestoreCamera()
	{
		_sequencePlaying = false;
		if (IsoCamera.currentIsoCam != null)
		{
			IsoCamera.currentIsoCam.ForceCameraLock = false;
			IsoCamera.currentIsoCam.zoomSpeed = _isoCamSpeed;
		}
	}

	/// <summary>
	/// Restores the camera even if the tutorial is destroyed mid-sequence, so the camera lock never
	/// outlives it.
	/// </summary>
	private void OnDestroy()
	{
		if (IsoCamera.currentIsoCam != null)
		{
			IsoCamera.currentIsoCam.ForceCameraLock = false;
			IsoCamera.currentIsoCam.zoomSpeed = _isoCamSpeed;
		}

		foreach(var tuto in _tutorialHelpPlayers)
		{
			tuto.ShutDown();
		}
		foreach(var tuto in _tutorialIntroPlayers)
		{
			tuto.ShutDown();
		}

		_tutorialHelpPlayers.Clear();
		_tutorialIntroPlayers.Clear();
	}

	// should NOT be called by the checkers but when one goal is found and done
	// not totally true, some intro are done without goals
	public void Finish()
	{
		// check if the tutorial is still in the screen and destroy it
		_finished = true;
		// Flag 0 marks an intro tutorial: it is only flagged finished here, and its owner destroys
		// it.
		if (_flagToSet != 0)
		{
			Analytics.LogEvent (string.Format ("Tutorials:{0}:Done", gameObject.name));
			if (setServerFlag)
			{
				// The server flag is sent before the local flag is set and the object destroyed.
				_command.Send("command", "SetTutorial", "flag", _flagToSet, "value", true);
			}
			Game.instance.user.Tutorials.SetFlag(_flagToSet);

			Game.instance.DestroyObject(gameObject);
		}
	}
}
}
