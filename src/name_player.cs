/*
 * Time-delayed tutorial that asks for the player name unless one is already set. On start it
 * disables window closing and opens a text popup without an exit button. Accepting sends the
 * trimmed name to the server and finishes the tutorial, and any result closes the popup. Finishing
 * re-enables closing.
 */
using System;
using UnityEngine;

namespace Bellanor
{
	public class name_player : TimeDelayTutorial
	{
		public name_player()
		{
			_tutorialName = "TutorialNamePlayer";
		}
		
		protected override void OnStartTutorial()
		{
			WindowManager.instance.disableClose = true;
			TextInputPopupControl popup = Control.Clone<TextInputPopupControl>(AuthenticationManager.instance.textInputPrefab, false);
			popup.exitButton.gameObject.SetActive(false);
			popup.topText.text = Game.instance.text.GetText("ask_name_title");
			popup.inputPlaceholder.text = Game.instance.text.GetText("ask_name_prompt");
			popup.acceptButton.text = Game.instance.text.GetText("ok");
			popup.acceptButton.interactable = false;
			popup.inputField.onValueChange.AddListener(value => 
			{
				string text = value.Trim();
				// Accept is enabled for 3 to 20 characters after trimming. For example, " Al "
				// trims to 2 characters and leaves Accept disabled.
				popup.acceptButton.interactable = (text.Length >= 3 && text.Length <= 20);
			});
			popup.callback += result => 
			{
				if (result.action == TextInputPopupControl.Result.Action.Accept)
				{
					Game.instance.ServerSend("command", "RenamePlayer", "name", result.inputText.Trim());
					_tutorial.Finish();
				}
				// The popup is removed on every result, not only on Accept.
				WindowManager.instance.RemoveCurrentFullScreenWindow();
			};
			WindowManager.instance.SetFullScreenWindow(popup, false);
		}

		protected override void OnFinishTutorial()
		{
			WindowManager.instance.disableClose = false;
		}

		protected override bool AlreadyCompleted()
		{
			return !string.IsNullOrEmpty(Game.instance.user.PlayerName);
		}
	}
}
