/*
 * Asks the player to pay a gold amount or cancel, and reports the choice as a DialogResult through
 * a callback. Init must be called after cloning: it sets the texts, shows the price with comma
 * separators, enables the gold button only when the user's gold covers the price, and stores the
 * callback. Each button sends its result and then removes the top popup through WindowManager.
 * Destroying the popup without a click sends nothing, because OnDestroy only drops the callback.
 */
using System;
using UnityEngine;

namespace Bellanor {
public class PayGoldPopupControl : Control {
	public ButtonController cancelButton;
	public ButtonController goldButton;

	public TMPro.TextMeshProUGUI topText;
	public TMPro.TextMeshProUGUI middleText;

	public enum DialogResult {
		Gold,
		Cancel,
	}

	private Action<DialogResult> callback;

	// Use this for initialization
	protected override void Start() {
		base.Start();
		cancelButton.onClick.AddListener(this.OnCancelClick);
		goldButton.onClick.AddListener(this.OnGoldClick);
		Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		cancelButton.onClick.RemoveListener(OnCancelClick);
		goldButton.onClick.RemoveListener(OnGoldClick);
		callback = null;
	}

	public void Init(string topText, string middleText, long gold, Action<DialogResult> callback) {
		this.topText.text = topText;
		this.middleText.text = middleText;
		goldButton.text = Utils.FormatNumber(gold, ',');
		// Example: a price of 1,200 with 1,000 gold in the balance disables the button, so Gold
		// can only be sent when the balance covers the price.
		goldButton.interactable = Game.instance.user.Gold.value >= gold;
		this.callback = callback;
		goldButton.buttonText.ForceMeshUpdate();
	}

	private void OnGoldClick() {
		if (callback != null) {
			callback(DialogResult.Gold);
		}
		Close();
	}

	private void OnCancelClick() {
		if (callback != null) {
			callback(DialogResult.Cancel);
		}
		Close();
	}

	void Close() {
		WindowManager.instance.RemovePopupWindow();
	}
}
}
