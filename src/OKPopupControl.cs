/*
 * Shows a message with a single OK button and optionally runs an action when it closes. ShowDialog
 * clones the shared prefab from WindowManager.PopupsControls, sets the description and button
 * text, and registers the popup as a system or normal popup according to systemPopup. Both OK and
 * Close remove the popup. The stored action runs once from OnDestroy, so it fires however the
 * popup goes away.
 */
namespace Bellanor
{
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OKPopupControl : Control
{
	public TMPro.TextMeshProUGUI topTitle;
	public Image contextImage;
	public Image contextShadow;
	public TMPro.TextMeshProUGUI description;
	public ButtonController okButton;

	private Action _onClose;

	public static OKPopupControl ShowDialog(string description, Action onClose = null, bool systemPopup = false) 
	{
		var dialog = Clone(WindowManager.instance.PopupsControls.OKPopupControl);

		dialog.description.text = description;

		dialog._onClose = onClose;

		// Without loaded game data the localized text cannot be looked up, so a fixed English
		// label is used.
		if (Game.instance.data == null) {
			dialog.okButton.text = "Ok";
		} else {
			dialog.okButton.text = Game.instance.text.GetText("ok").ToUpper();
		}

		if(systemPopup)
			WindowManager.instance.SetSystemPopupWindow(dialog);
		else
			WindowManager.instance.SetPopupWindow(dialog);

		return dialog;
	}

	protected override void Start()
	{
		base.Start();

		okButton.onClick.AddListener(TriggerOK);
	}

	protected override void OnDestroy() 
	{
		if (_onClose != null)
		{
			_onClose();
		}
		// Cleared after running so the action cannot fire twice for this popup.
		_onClose = null;
		okButton.onClick.RemoveListener(TriggerOK);

		base.OnDestroy();
	}


	private void TriggerOK()
	{
		// Close this window. Triggers onDestroy

		WindowManager.instance.RemovePopupWindow(this);
	}
	
	public void Close()
	{
		WindowManager.instance.RemovePopupWindow(this);
	}




}
}
