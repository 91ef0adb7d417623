/*
 * Asks the player to name their city once join_city is done. Its conditions are: no city name, the
 * city state, no window layer and no transition. When they hold, the first call creates the
 * tutorial, listens for the rename result and opens a text popup without an exit button, with
 * window closing disabled. The popup sends a RenameCity command. The server's NameCityEvent either
 * resets the popup on failure or closes it and finishes the tutorial. TutorialFinished then
 * removes the listener, re-enables closing and sends the mayor vote and minimum-level commands.
 */
using System;
using UnityEngine;

namespace Bellanor
{
	public class name_city : TutorialChecker
	{
		TextInputPopupControl _popup;
		bool _alreadyCompleted;

		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			// A city that already has a name skips the step: its flag is set and it is finished at
			// once, without any popup.
			_alreadyCompleted = !string.IsNullOrEmpty(Game.instance.user.City.name);
			if (_alreadyCompleted)
			{
				CreateTuto();
				_tutorial.SetFlag(data.index);
				_tutorial.Finish();
				return true;
			}

			TutorialData city = Game.instance.data.tutorials["join_city"];
			bool started = !Game.instance.views.IsInTransition()
				&& string.IsNullOrEmpty(Game.instance.user.City.name)
				&& Game.instance.gameMachine.InIn<StateCity>()
				&& WindowManager.instance.currentLayer == WindowStacksManager.UILayer.None
				&& Game.instance.user.Tutorials.HasFlag(city.index);
			if (started)
			{
				// The popup and listener are set up only when the tutorial object is first
				// created, so later calls just replay it.
				if (!_tutorial)
				{
					CreateTuto();
					StartTuto();
				}

				// Closing stays disabled until TutorialFinished sees the tutorial finished.
				WindowManager.instance.disableClose = true;
				_tutorial.Play(data.index, data.hideObjectivesPanel);
			}
			return started;
		}

		public override bool TutorialFinished()
		{
			if (_alreadyCompleted)
				return true;

			bool finished = _tutorial.IsFinished;
			if (finished)
			{
				Game.instance.serverEventDispatcher.RemoveListener<NameCityEvent>(nameCity);
				WindowManager.instance.disableClose = false;
				Game.instance.ServerSend("command", "VoteForMayor", "memberId", Game.instance.user.Id);
				Game.instance.ServerSend("command", "SetCityMinLevel", "minLevel", 1);
			}
			return finished;
		}

		private void CreateTuto()
		{
			if (!_tutorial)
			{
				_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialNameCity");
				_tutorial.name = "TutorialNameCity";
			}
		}

		private void StartTuto()
		{
			Game.instance.serverEventDispatcher.AddListener<NameCityEvent>(nameCity);
			_popup = Control.Clone<TextInputPopupControl>(AuthenticationManager.instance.textInputPrefab, false);
			_popup.exitButton.gameObject.SetActive(false);
			_popup.topText.text = Game.instance.text.GetText("ask_city_title");
			_popup.inputPlaceholder.text = Game.instance.text.GetText("ask_city_prompt");
			_popup.acceptButton.text = Game.instance.text.GetText("ok");
			_popup.acceptButton.interactable = false;
			// Accept is enabled only for 6 to 20 characters after trimming. For example, "
			// Rivertown " trims to 9 characters and enables it, while "Ash" leaves it disabled.
			_popup.inputField.onValueChange.AddListener(value => 
			{
				string text = value.Trim();
				_popup.acceptButton.interactable = (text.Length >= 6 && text.Length <= 20);
			});
			// Accept is disabled after any result. Typing again or a failed NameCityEvent
			// re-enables it.
			_popup.callback += result => 
			{
				if (result.action == TextInputPopupControl.Result.Action.Accept)
				{
					Game.instance.ServerSend("command", "RenameCity", "cityName", result.inputText.Trim());
				}
				_popup.acceptButton.interactable = false;
			};
			WindowManager.instance.SetFullScreenWindow(_popup, false);
		}

		private void nameCity(object sender, NetworkEventDispatcher.EventArgs e)
		{
			NameCityEvent ev = e.evt as NameCityEvent;
			// On failure the input is cleared and Accept is re-enabled, so the player can try
			// another name.
			if (!ev.isSuccess)
			{
				_popup.inputField.text = string.Empty;
				_popup.acceptButton.interactable = true;
			}
			else
			{
				WindowManager.instance.RemoveCurrentFullScreenWindow();
				_tutorial.Finish();
			}
		}
	}
}
