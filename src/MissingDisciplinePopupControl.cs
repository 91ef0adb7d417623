/*
 * Shows a popup telling the player that a discipline is missing and asks for a yes/no answer,
 * which it reports as Confirm or Cancel. Init formats the localized message and stores the
 * callback, and Start sets the title and button text and wires the buttons. Each button sends its
 * result and then Close marks the result as sent before removing the popup. If the popup is
 * destroyed before any result was sent, OnDestroy sends Cancel, so a caller with a callback always
 * gets exactly one answer.
 */
namespace Bellanor {

using System;
using UnityEngine;
using UnityEngine.Events;


public class MissingDisciplinePopupControl : Control
{
	public ButtonController exitButton;
	public ButtonController confirmButton;

	public TMPro.TextMeshProUGUI topText;
	public TMPro.TextMeshProUGUI middleText;
	
	public enum DialogResult {
		Confirm,
		Cancel,
	}
	
	private Action<DialogResult> callback;

	/// <summary>
	/// Guards the Cancel sent from OnDestroy, so a button result is never followed by a second one.
	/// </summary>
	private bool _hasResultBeenSent = false;

	protected override void Start()
	{
		base.Start();
		
		// init with game data
		topText.text = Game.instance.text.GetText("popup_missing_discipline_title");

		confirmButton.text = Game.instance.text.GetText("yes");
		
		exitButton.onClick.AddListener(OnCancelClick);
		confirmButton.onClick.AddListener(OnConfirmClick);
		Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
	}
	
	protected override void OnDestroy() 
	{
		base.OnDestroy();
		exitButton.onClick.RemoveListener(OnCancelClick);
		confirmButton.onClick.RemoveListener(OnConfirmClick);
		if (!_hasResultBeenSent && callback != null) {
			callback(DialogResult.Cancel);
		}
		callback = null;
	}

	public void Init(string missingDiscipline, Action<DialogResult> callback) {
		// Both format arguments are the same localized discipline name, so the message template
		// may use either placeholder.
		middleText.text = String.Format(Game.instance.text.GetText("popup_missing_discipline"),
			Game.instance.text.GetText(missingDiscipline), Game.instance.text.GetText(missingDiscipline)
		);
		confirmButton.buttonText.ForceMeshUpdate();
		this.callback = callback;
	}

	private void OnConfirmClick() {
		if (callback != null) {
			callback(DialogResult.Confirm);
		}
		Close();
	}

	private void OnCancelClick()
	{
		if (callback != null) {
			callback (DialogResult.Cancel);
		}
		Close();
	}


	void Close() {
		// The flag is set before removal, because removing the popup leads to OnDestroy, which
		// reads it.
		_hasResultBeenSent = true;
		WindowManager.instance.RemovePopupWindow();
	}


}
}
