/*
 * Tells the player they lack gems and offers to open the gem packages view. Start sets the
 * localized texts, wires the buttons and plays the menu-open sound. Confirm closes the popup and
 * then creates and shows ViewGemPackages only if that view is not already open, logging the visit
 * to Analytics. Cancel only closes. No result is reported to the caller.
 */
namespace Bellanor{
using UnityEngine;
using UnityEngine.Events;


public class MissingGemsControl : Control
{
	public ButtonController exitButton;
	public ButtonController confirmButton;

	public TMPro.TextMeshProUGUI topText;
	public TMPro.TextMeshProUGUI middleText;
	
	protected override void Start()
	{
		base.Start();
		
		// init with game data
		InitTexts();
		
		exitButton.onClick.AddListener(OnCancelClick);
		confirmButton.onClick.AddListener(OnConfirmClick);
		Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
	}
	
	protected override void OnDestroy() 
	{
		base.OnDestroy();
		exitButton.onClick.RemoveListener(OnCancelClick);
		confirmButton.onClick.RemoveListener(OnConfirmClick);
		
	}

	private void OnConfirmClick()
	{
		// The popup is removed before the gems view is created.
		Close();
		// Go to GemsScreen
		if (Game.instance.views.GetView<ViewGemPackages>() == null) {
            Analytics.LogEvent("Gems:ViewPackages:MissingGemsPopup");
			var view = Game.instance.views.ViewCreate<ViewGemPackages>();
			view.ViewShow();
		}
	}

	private void OnCancelClick()
	{
		Close();
	}
	
	private void InitTexts()
	{
		middleText.text = Game.instance.text.GetText("missing_gems_message");
		topText.text = Game.instance.text.GetText("missing_gems_title");
		confirmButton.text = Game.instance.text.GetText("missing_gems_button");
	}

	void Close() {
		WindowManager.instance.RemovePopupWindow();
	}


}
}
