/*
 * Builds a system-level popup that asks the player to link a Facebook account and reports the
 * choice to a caller. ShowDialog clones the prefab held by AuthenticationManager, fills in the
 * status and button texts, stores the close callback and hands the popup to WindowManager. Either
 * button records the choice in accepted and asks WindowManager to remove the popup. The close
 * callback is then invoked from OnDestroy, so the caller learns the outcome by reading accepted.
 */
namespace Bellanor
{

using System;
using UnityEngine;
using UnityEngine.Events;

public class FacebookLinkPopupControl : Control
{
	public TMPro.TextMeshProUGUI statusText;
	public ButtonController actionButton;
	public ButtonController exitButton;
	
	
	/// <summary>
	/// Set only by ShowDialog and invoked from OnDestroy, whichever button closed the popup.
	/// </summary>
	private Action<FacebookLinkPopupControl> _onClose;

	public static FacebookLinkPopupControl ShowDialog(
		string statusText, string acceptText, Action<FacebookLinkPopupControl> onClose)
	{
		// Texts are set here, before Start runs on the clone, so Start must not overwrite them.
		var dialog = Control.Clone(AuthenticationManager.instance.FacebookLinkPopupControlPrefab);

		dialog.statusText.text = statusText;
		dialog.actionButton.text = acceptText;
		
		dialog._onClose = onClose;
		
		WindowManager.instance.SetSystemPopupWindow(dialog);
		return dialog;
	}

	/// <summary>
	/// Stays false unless the action button was clicked, so closing through the exit button reports
	/// a refusal.
	/// </summary>
	public bool accepted { get; private set; }

	protected override void Start()
	{
		base.Start();
		accepted = false;
		actionButton.onClick.AddListener(OnAction);
		exitButton.onClick.AddListener(OnExit);
		Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
	}
	
	protected override void OnDestroy() 
	{
		// The callback runs before the listeners are removed, and it can read accepted to tell
		// accept from exit.
		_onClose(this);
		
		actionButton.onClick.RemoveListener(OnAction);
		exitButton.onClick.RemoveListener(OnExit);
		
		base.OnDestroy();
	}

	private void OnAction()
	{
		accepted = true;
		WindowManager.instance.RemovePopupWindow (this);
	}

	private void OnExit()
	{
		accepted = false;
		WindowManager.instance.RemovePopupWindow (this);
	}

	
}
}
