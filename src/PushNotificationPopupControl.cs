/*
 * Shows a two-button dialog. Init fills the title, description and confirm label and stores a
 * callback. Either button reports Confirm or Cancel to that callback and then removes the popup
 * window.
 */
using System;
using TMPro;
using UnityEngine;

namespace Bellanor
{
public class PushNotificationPopupControl : Control
{
	public TextMeshProUGUI topTitle;
	public TextMeshProUGUI description;
	public ButtonController confirmButton;
	public ButtonController exitButton;

	public enum DialogResult
	{
		Confirm = 0,
		Cancel = 1
	};

	/// <summary>
	/// Set by Init; while it is null, both buttons only close the popup.
	/// </summary>
	private Action<DialogResult> callback;

    protected override void Start()
    {
        base.Start();
        confirmButton.onClick.AddListener(OnConfirmClick);
        exitButton.onClick.AddListener(OnExitClick);
        Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        confirmButton.onClick.RemoveListener(OnConfirmClick);
        exitButton.onClick.RemoveListener(OnExitClick);
    }

    /// <summary>
    /// Only sets texts and the callback, so it can be called before Start wires up the buttons.
    /// </summary>
    public void Init(string topTitle, string description, string confirmText, Action<DialogResult> callback)
    {
        this.topTitle.text = topTitle;
        this.description.text = description;
        this.confirmButton.text = confirmText;
        this.callback = callback;
    }

    private void OnConfirmClick()
    {
        if(callback != null)
        {
            Utils.Fire(callback, DialogResult.Confirm);
        }
        Close();
    }

    private void OnExitClick()
    {
        if (callback != null)
        {
            Utils.Fire(callback, DialogResult.Cancel);
        }
        Close();
    }

    private void Close()
    {
        WindowManager.instance.RemovePopupWindow();
    }
}
}
