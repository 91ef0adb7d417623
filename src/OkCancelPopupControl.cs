/*
 * Shows a message with OK and Cancel buttons and passes the answer to an optional callback as a
 * bool. ShowDialog clones the shared prefab, sets the texts (English fallbacks when game data is
 * not loaded) and registers the popup as a system or normal popup. Each button sets result and
 * then removes the popup. OnDestroy delivers result to the callback, so removal by any other route
 * reports false.
 */
namespace Bellanor
{

using System;
using UnityEngine;
using UnityEngine.UI;

public class OkCancelPopupControl : Control  {
	
	public TMPro.TextMeshProUGUI topTitle;
	public Image contextImage;
	public Image contextShadow;
	public TMPro.TextMeshProUGUI description;
	public ButtonController okButton;
	public ButtonController cancelButton;

	private Action<bool> _onClose;


	/// <summary>
	/// Reset to false in Start and set true only by TriggerOk, so any close other than OK reports
	/// false.
	/// </summary>
	public bool result { get; private set; }

	public static OkCancelPopupControl ShowDialog(string description, Action<bool> onClose = null, bool systemPopup = false) {
		var dialog = Clone(WindowManager.instance.PopupsControls.OkCancelPopupControl);

		dialog.description.text = description;

		dialog._onClose = onClose;

		if (Game.instance.data == null) {
			dialog.okButton.text = "Ok";
			dialog.cancelButton.text = "Cancel";
		} else {
			dialog.okButton.text = Game.instance.text.GetText("ok");
			dialog.cancelButton.text = Game.instance.text.GetText("cancel");
		}

		if(systemPopup)
			WindowManager.instance.SetSystemPopupWindow(dialog);
		else
			WindowManager.instance.SetPopupWindow(dialog);

		return dialog;
	}

	protected override void Start() {
		base.Start();
		this.result = false;
		okButton.onClick.AddListener(this.TriggerOk);
		cancelButton.onClick.AddListener(this.TriggerCancel);
	}

	protected override void OnDestroy() {
		// invoke Callback with result
		if (_onClose != null) {
			// The result is read at destruction, so it is the value set by the last button handler
			// before removal.
			_onClose(this.result);
		}
		// Cleared so the callback runs at most once.
		_onClose = null;

		okButton.onClick.RemoveListener(this.TriggerOk);
		cancelButton.onClick.RemoveListener(this.TriggerCancel);

		base.OnDestroy();
	}

	private void TriggerOk() {
		this.result = true;
		// Close this window. Triggers onDestroy
		WindowManager.instance.RemovePopupWindow(this);
	}

	private void TriggerCancel() {
		this.result = false;
		// Close this window. Triggers onDestroy
		WindowManager.instance.RemovePopupWindow(this);
	}


}
}
