/*
 * Prompts for a line of text with accept and exit buttons, reporting the choice and the entered
 * text through callback as a Result.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

namespace Bellanor
{
	public class TextInputPopupControl : Control
	{
		public struct Result
		{
			public enum Action
			{
				Accept = 0,
				Exit
			}

			public Action action;
			public string inputText;
		};

		public TextMeshProUGUI topText;
		public TextMeshProUGUI infoText;

		public InputField inputField;
		public Text inputPlaceholder;

		/// <summary>
		/// A single Result is reused, so an Exit result still carries the text stored by the last
		/// Accept.
		/// </summary>
		Result callbackResult = new Result();
		public Action<Result> callback;

		public ButtonController acceptButton;
		public ButtonController exitButton;

		protected override void Start()
		{
			base.Start();

			acceptButton.onClick.AddListener(OnAccept);
			exitButton.onClick.AddListener(OnExit);

			//play sound
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen, null);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			acceptButton.onClick.RemoveListener(OnAccept);
			exitButton.onClick.RemoveListener(OnExit);
		}

		/// <summary>
		/// Does nothing without a callback; unlike OnExit, accepting leaves the window open.
		/// </summary>
		void OnAccept()
		{
			if (callback != null)
			{
				callbackResult.action = Result.Action.Accept;
				callbackResult.inputText = inputField.text;

				Utils.Fire(callback, callbackResult);
			}
		}

		void OnExit()
		{
			if (callback != null)
			{
				callbackResult.action = Result.Action.Exit;
				Utils.Fire(callback, callbackResult);

				// The popup is removed only when a callback is set, after the callback has run.
				WindowManager.instance.RemovePopupWindow(this);
			}
		}

		/// <summary>
		/// Plays the click sound once per call.
		/// </summary>
		public void PlaySoundOnWriting()
		{
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick, null);
		}
	}
}
