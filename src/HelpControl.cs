/*
 * Shows a help center popup whose buttons open the FAQ or a contact conversation, or trigger a
 * review reminder, through Help.instance. Each of these actions is logged to Analytics. ShowDialog
 * clones the given prefab, stores a close callback and registers the popup with WindowManager.
 * Start fills the labels from localized text and wires the buttons. Only the rate action closes
 * the dialog. FAQ and contact leave it open, and closing goes through CloseDialog, which removes
 * the popup. OnDestroy then reports the closed dialog to the stored callback.
 */
namespace Bellanor
{

using System;
using UnityEngine;
using UnityEngine.Events;


public class HelpControl : Control
{
	public TMPro.TextMeshProUGUI titleText;
	public ButtonController faqButton;
	public ButtonController askButton;
	public ButtonController rateButton;
	public ButtonController closeButton;
	public ButtonController exitButton;
	
	
	/// <summary>
	/// Invoked from OnDestroy with this dialog, before the button listeners are removed.
	/// </summary>
	private Action<HelpControl> _onClose;

	public static HelpControl ShowDialog(HelpControl prefab, Action<HelpControl> closeCallback)
	{
		var dialog = Control.Clone(prefab);

		dialog._onClose = closeCallback;
		
		WindowManager.instance.SetPopupWindow(dialog);
		return dialog;
	}
	
	public void CloseDialog()
	{
		WindowManager.instance.RemovePopupWindow (this);
	}
	
	protected override void Start()
	{
		base.Start();
		
		// init with game data
		titleText.text = Game.instance.text.GetText("settings_help_center");
		faqButton.text = Game.instance.text.GetText("help_center_faq");
		askButton.text = Game.instance.text.GetText("help_center_ask");
		rateButton.text = Game.instance.text.GetText("help_center_rate");
		closeButton.text = Game.instance.text.GetText("close");
		
		faqButton.onClick.AddListener(OnFaq);
		askButton.onClick.AddListener(OnAsk);
		rateButton.onClick.AddListener(OnRate);
		closeButton.onClick.AddListener(OnClose);
		// The close and exit buttons both close the dialog through the same handler.
		exitButton.onClick.AddListener(OnClose);
		Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
	}
	
	protected override void OnDestroy() 
	{
		_onClose(this);
		
		faqButton.onClick.RemoveListener(OnFaq);
		askButton.onClick.RemoveListener(OnAsk);
		rateButton.onClick.RemoveListener(OnRate);
		closeButton.onClick.RemoveListener(OnClose);
		exitButton.onClick.RemoveListener(OnClose);
		
		base.OnDestroy();
	}

	private void OnFaq()
	{
        Analytics.LogEvent("Help:FAQ");
		// The FAQ stays reachable after this, because the dialog is not closed here.
		Help.instance.onShowFAQsClick ();
	}

	private void OnAsk()
	{
        Analytics.LogEvent("Help:ContactUs");
		Help.instance.onShowConversationClick();
	}

	private void OnRate()
	{
        Analytics.LogEvent("Help:Rate");
		Help.instance.onShowReviewReminderClick();
		// Rating closes the help dialog after the review reminder has been requested.
		CloseDialog();
	}

	private void OnClose() {CloseDialog();}
	
}
}
