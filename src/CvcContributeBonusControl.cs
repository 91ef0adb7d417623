/*
 * Confirm/cancel dialog that reports its outcome through callback. Continue sends Confirm, and the
 * close and cancel buttons send Cancel. Each button then clears callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

#pragma warning disable 0162
#pragma warning disable 0219
#pragma warning disable 0414

namespace Bellanor
{
	public class CvcContributeBonusControl : Control
	{
		public enum DialogResult
		{
			Confirm,
			Cancel
		}

		public System.Action<DialogResult> callback { get; set; }
		
		public TextMeshProUGUI completeSetsText;
		public ButtonController continueButton;
		public ButtonController closeButton;
		public ButtonController cancelButton;

		#region Unity
		protected override void Start()
		{
			base.Start();

			closeButton.onClick.AddListener(OnClose);
			cancelButton.onClick.AddListener(OnClose);
			continueButton.onClick.AddListener(OnContinueButton);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();								

			continueButton.onClick.RemoveListener(OnContinueButton);
			closeButton.onClick.RemoveListener(OnClose);
			cancelButton.onClick.RemoveListener(OnClose);
			// Every button clears callback after firing it. So this Cancel only reaches a callback
			// that is still set when the dialog is destroyed without an answer.
			Utils.Fire(callback, DialogResult.Cancel);
		}
		#endregion

		void OnContinueButton()
		{
			Utils.Fire(callback, DialogResult.Confirm);
			callback = null;
		}

		void OnClose()
		{
			Utils.Fire(callback, DialogResult.Cancel);
			callback = null;
		}
	}
}
