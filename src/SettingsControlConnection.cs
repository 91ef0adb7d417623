/*
 * Builds the account connection part of the settings screen: a reset-account button behind two
 * confirmation popups, and a list of auth rows cloned from prefabs. Start wires the reset button
 * and subscribes to the server's reset result, and OnDestroy removes that subscription. A
 * successful reset signs the user out. UpdateToggledConnection rebuilds the auth rows: secure
 * auths first, then insecure ones, then an optional install row.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
	public class SettingsControlConnection : Control
	{
		public RectTransform connectionContainer;
		public RectTransform authContainer;

		public ButtonController resetButton;

		public SettingsControlAuth SettingsControlAuthPrefabs;
		public SettingsControlAuthInstall SettingsControlAuthInstallPrefabs;

		//==========================================
		//
		//==========================================
		protected override void Start()
		{
			base.Start();

			resetButton.text = Game.instance.text.GetText("reset") + " " + Game.instance.text.GetText("account");
			resetButton.onClick.AddListener(OnReset);
			Game.instance.serverEventDispatcher.AddListener<ResetPlayerEvent>(OnResetPlayer);

			// The reset button stays hidden until 24 hours after the account creation time,
			// compared with the local clock; an account created an hour ago would not see it.
			DateTime creationDate = new DateTime(Game.instance.user.Created.Get().Ticks).AddHours(24f);
			if (creationDate > DateTime.Now)
			{
				resetButton.gameObject.SetActive(false);
			}
		}
		//==========================================
		//
		//==========================================
		public void UpdateToggledConnection()
		{
			// Removes the existing auth rows under authContainer, where new rows go.
			for (int i = 0; i < authContainer.childCount; ++i)
			{
				SettingsControlAuth control = authContainer.GetChild(i).gameObject.GetComponent<SettingsControlAuth>();
				if (control != null)
					Destroy(control);

				SettingsControlAuthInstall controlInstall = authContainer.GetChild(i).gameObject.GetComponent<SettingsControlAuthInstall>();
				if (controlInstall != null)
					Destroy(controlInstall);
			}

			// secure auths
			foreach (Auth auth in AuthManager.instance.Auths)
			{
				// Two passes over the same auth list fix the order, so every secure auth row comes
				// before any insecure one.
				if (auth.secure)
				{
					SettingsControlAuth clone = Clone(SettingsControlAuthPrefabs);
					clone.SetParent(authContainer);
					clone.SetAuth(auth);
				}
			}

			// insecure auths
			foreach (Auth auth in AuthManager.instance.Auths)
			{
				if (!auth.secure)
				{
					// debug
					if (auth.isdebug && !DebugConsole.Activated)
						continue;

					// device
					if (auth.name == "device")
						continue;

					// An insecure auth reaches this point only if it is not debug-only while the
					// debug console is off, and it is not the device auth.
					SettingsControlAuth clone = Clone(SettingsControlAuthPrefabs);
					clone.SetParent(authContainer);
					clone.SetAuth(auth);
				}
			}

			// install to Kongregate
			if (Bootstrap.insideKongregate)
			{
				// The install row is appended last and takes no auth data.
				SettingsControlAuthInstall clone = Clone(SettingsControlAuthInstallPrefabs);
				clone.SetParent(authContainer);
			}
		}

		//==========================================
		//
		//==========================================
		void OnReset()
		{
			// First of two confirmations: accepting opens ConfirmResetAgain and cancelling does
			// nothing; the flags and labels are passed straight to the popup helper.
			PopupUtils.OkCancelPopupShow("Shop Heroes", Game.instance.text.GetText("account_reset_warning"), () =>
			{
				ConfirmResetAgain();

			}, () =>
			{
				;

			}, true, true, true, false, false, "reset", AlertPopupControl.Button.Mode.Negative, AlertPopupControl.Button.Mode.Positive);
		}
		//==========================================
		//
		//==========================================
		void ConfirmResetAgain()
		{
			PopupUtils.ConfirmPopupShow("Shop Heroes", Game.instance.text.GetText("account_reset_warning"), Game.instance.text.GetText("reset"), string.Empty, () =>
			{
				// The reset command is sent only after the second confirmation; its outcome
				// arrives later as a ResetPlayerEvent handled by OnResetPlayer.
				Game.instance.ServerSend("command", "ResetPlayer");

			}, null, false, true, false, null, true, AlertPopupControl.Button.Mode.Negative, AlertPopupControl.Button.Mode.Positive);
		}
		//==========================================
		//
		//==========================================
		void OnResetPlayer(object sender, NetworkEventDispatcher.EventArgs e)
		{
			ResetPlayerEvent evt = e.evt as ResetPlayerEvent;
			// Only a successful reset signs out; a failed one leaves the session and this screen
			// as they are.
			if (evt.success)
			{
				AuthManager.instance.SignOut();
			}
		}
		//==========================================
		//
		//==========================================
		protected override void OnDestroy()
		{
			// Pairs with the AddListener in Start, so the dispatcher stops calling this control
			// once it is destroyed.
			Game.instance.serverEventDispatcher.RemoveListener<ResetPlayerEvent>(OnResetPlayer);

			base.OnDestroy();
		}
	}
}
