/*
 * Drives the settings popup. Start localizes every label, seeds the sliders and toggles from the
 * sound manager, settings manager and screen state, and attaches listeners. It also adjusts the
 * sign-in and friends buttons to the Facebook login state. Two tab toggles show the setup panel or
 * the game-options panel, and opening the options tab resyncs its checkmarks from the saved
 * settings. Slider and option handlers forward each change to the settings manager, and a language
 * change asks for confirmation before calling ChangeLanguage. A hidden click sequence on the left
 * and exit buttons toggles the debug console.
 */
using Opencoding.Console;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Bellanor
{
	public class SettingsControl : Control
	{
		/// <summary>
		/// Set true in Start and false in OnDestroy, so other code can check whether a settings
		/// popup is currently alive.
		/// </summary>
		public static bool isCurrentlyActive;

		public TextMeshProUGUI topTitle;
		public ButtonController exitButton;
		public Button leftButton;

		public ButtonToggleController setupTabButton;
		public ButtonToggleController gameOptionsTabButton;
		public RectTransform setupPanel;
		public RectTransform gameOptionsPanel;

		public Slider soundBar;
		public Slider musicBar;
		public TextMeshProUGUI soundText;
		public TextMeshProUGUI musicText;
		public TextMeshProUGUI volumeText;
		public TextMeshProUGUI languageText;
		public ButtonToggleController languageButtonEnglish;
		public ButtonToggleController languageButtonFrench;
		public Image languageButtonCheckmarkEnglish;
		public Image languageButtonCheckmarkFrench;
		public ButtonsToggleController languageToggler;

		public ButtonController facebookButton;
		public ButtonController faqButton;
		public ButtonController contactUsButton;
		public ButtonController friendsButton;

		public ButtonToggleController craftVisionToggle;
		public ButtonToggleController fullscreenToggle;
		public ButtonToggleController multicraftToggle;
		public Image craftVisionCheckmark;
		public Image fullscreenCheckmark;
		public Image multicraftCheckmark;
		public TextMeshProUGUI craftVisionText;
		public TextMeshProUGUI fullscreenText;
		public TextMeshProUGUI multicraftText;
		public RectTransform fullscreenPanel;

		/// <summary>
		/// Counts left-button clicks for the hidden console sequence; nothing resets it while the
		/// popup exists.
		/// </summary>
		private int _advanceClickCount;
		/// <summary>
		/// Armed by pressing exit when exactly five left clicks have been counted; that press
		/// leaves the popup open.
		/// </summary>
		private bool _advanceEnable;

		protected override void Start()
		{
			base.Start();
			isCurrentlyActive = true;

			topTitle.text = Game.instance.text.GetText("settings_title");
			setupTabButton.text = Game.instance.text.GetText("settings_setup");
			gameOptionsTabButton.text = Game.instance.text.GetText("settings_game_options");
			exitButton.onClick.AddListener(OnExit);
			// Both tabs share one handler that reads both toggle states, so panel visibility
			// follows the toggles rather than which tab fired.
			setupTabButton.onToggled += UpdateVisibility;
			gameOptionsTabButton.onToggled += UpdateVisibility;

			soundText.text = Game.instance.text.GetText("settings_sound");
			musicText.text = Game.instance.text.GetText("settings_music");
			volumeText.text = Game.instance.text.GetText("settings_volume");
			languageText.text = Game.instance.text.GetText("language");
			facebookButton.text = Game.instance.text.GetText("signin");
			faqButton.text = Game.instance.text.GetText("settings_faq");
			contactUsButton.text = Game.instance.text.GetText("settings_ask");
			friendsButton.text = Game.instance.text.GetText("friends");
			// Values are seeded before the onValueChanged listeners are added, so initializing the
			// sliders does not write back to the settings manager.
			soundBar.value = Game.instance.soundManager.soundVolume;
			musicBar.value = Game.instance.soundManager.musicVolume;
			facebookButton.onClick.AddListener(OnFacebook);
			faqButton.onClick.AddListener(OnFaq);
			contactUsButton.onClick.AddListener(OnContactUs);
			friendsButton.onClick.AddListener(OnFriendsButton);
			soundBar.onValueChanged.AddListener(UpdateSoundVolume);
			musicBar.onValueChanged.AddListener(UpdateMusicVolume);
			languageButtonEnglish.onClick.AddListener(OnLanguageEnglish);
			languageButtonFrench.onClick.AddListener(OnLanguageFrench);
			UpdateToggledLanguage();

			leftButton.onClick.AddListener(OnLeftClick);

			if (AuthenticationManager.instance.insideFacebookCanvas)
			{
				facebookButton.gameObject.SetActive(false);
				faqButton.gameObject.SetActive(false);
			}

			// With no Facebook provider, the sign-in button is hidden. When logged in, it is
			// relabelled sign out. When logged out, it keeps sign in and the friends button is
			// hidden, since OnFriendsButton does nothing without a login.
			AuthenticationFacebook fbAuth = AuthenticationManager.instance.Get<AuthenticationFacebook>();
			if (fbAuth == null)
			{
				facebookButton.gameObject.SetActive(false);
			}
			else if (fbAuth.IsDeviceLogged())
			{
				facebookButton.text = Game.instance.text.GetText("signout");
			}
			else
			{
				facebookButton.text = Game.instance.text.GetText("signin");
				friendsButton.gameObject.SetActive(false);
			}

			craftVisionToggle.onClick.AddListener(OnCraftVision);
			fullscreenToggle.onClick.AddListener(OnFullscreen);
			multicraftToggle.onClick.AddListener(OnMulticraft);
			craftVisionText.text = Game.instance.text.GetText("settings_craft_vision_description");
			fullscreenText.text = Game.instance.text.GetText("settings_fullscreen_description");
			multicraftText.text = Game.instance.text.GetText("settings_multicraft_description");

			// The fullscreen panel stays hidden while its toggle and checkmark still track
			// Screen.fullScreen, which Update keeps in sync.
			fullscreenPanel.gameObject.SetActive(false);
			fullscreenToggle.isToggled = Screen.fullScreen;
			fullscreenCheckmark.gameObject.SetActive(Screen.fullScreen);
		}

		protected override void OnDestroy()
		{
			isCurrentlyActive = false;

			exitButton.onClick.RemoveListener(OnExit);
			leftButton.onClick.RemoveListener(OnLeftClick);
			soundBar.onValueChanged.RemoveListener(UpdateSoundVolume);
			musicBar.onValueChanged.RemoveListener(UpdateMusicVolume);
			
			facebookButton.onClick.RemoveListener(OnFacebook);
			faqButton.onClick.RemoveListener(OnFaq);
			contactUsButton.onClick.RemoveListener(OnContactUs);
			friendsButton.onClick.RemoveListener(OnFriendsButton);
		}

		private void UpdateSoundVolume(float volume)
		{
			Game.instance.settingsManager.UpdateSoundVolume(volume);
		}

		private void UpdateMusicVolume(float volume)
		{
			Game.instance.settingsManager.UpdateMusicVolume(volume);
		}

		private void OnLanguageEnglish()
		{
			OnLanguageChange("en");
		}

		private void OnLanguageFrench()
		{
			OnLanguageChange("fr");
		}

		private void OnLanguageChange(string lang)
		{
			if (Game.instance.currentLanguage != lang)
			{
				// Choosing the language already in use does nothing. On confirm the language
				// changes. On cancel, the toggle group is reset to the still-current language so
				// the pressed button does not stay selected.
				OkCancelPopupControl.ShowDialog(Game.instance.text.GetText("game_need_restart"), delegate(bool result)
				{
					if (result)
					{
						Game.instance.ChangeLanguage(lang, true, true);
					}
					else
					{
						UpdateToggledLanguage();
					}
				}, false);
			}
		}

		private void OnLeftClick()
		{
			_advanceClickCount++;

			// The sequence is five left clicks, then exit to arm it, then two more left clicks.
			// The seventh click toggles the console. Later clicks never match because the test is
			// equality.
			if (_advanceClickCount == 7 && _advanceEnable)
			{
				DebugConsole.instance.Active = !DebugConsole.instance.Active;
			}
		}

		private void OnExit()
		{
			// While the count is exactly five, exit only arms the sequence and returns without
			// closing. Repeated presses keep returning until another left click moves the count
			// on.
			if (_advanceClickCount == 5)
			{
				_advanceEnable = true;
				return;
			}

			WindowManager.instance.RemovePopupWindow();
		}

		private void OnFacebook()
		{
			// Goes through OnExit, so the popup closes before the dialog or link call unless the
			// count sits at five.
			OnExit();

			AuthenticationFacebook fbAuth = AuthenticationManager.instance.Get<AuthenticationFacebook>();
			if (fbAuth != null && fbAuth.IsDeviceLogged())
			{
				// The confirmation shows the Facebook name on a second line; cancelling leaves the
				// login untouched.
				OkCancelPopupControl.ShowDialog(string.Format("{0}\n{1}", Game.instance.text.GetText("signout_confirm"), fbAuth.FacebookName), delegate(bool result)
				{
					if (result)
					{
						AuthenticationManager.instance.Logout();
					}
				}, false);
			}
			else
			{
				AuthenticationManager.instance.Link("facebook");
			}
		}

		private void OnFaq()
		{
			Analytics.LogEvent("Help:FAQ");

			Help.instance.onShowFAQsClick();
		}

		private void OnContactUs()
		{
			Analytics.LogEvent("Help:ContactUs");

			Help.instance.onShowConversationClick();
		}

		public void OnFriendsButton()
		{
			AuthenticationFacebook fbAuth = AuthenticationManager.instance.Get<AuthenticationFacebook>();
			if (fbAuth != null && fbAuth.IsDeviceLogged())
			{
				// When a city view is loaded, existing friends are invited into the city;
				// otherwise a general friend invite is opened.
				if (Game.instance.views.GetLayoutView<ViewCity>() != null)
				{
					fbAuth.InviteExistingFriendInCity();
				}
				else
				{
					fbAuth.InviteFriends();
				}
			}
		}

		public void OnCraftVision()
		{
			// The new setting is the inverse of the toggle's current isToggled, and the checkmark
			// is shown for that same value.
			Game.instance.settingsManager.UpdateCraftVision(craftVisionToggle.isToggled == false);
			craftVisionCheckmark.gameObject.SetActive(craftVisionToggle.isToggled == false);
		}

		public void OnFullscreen()
		{
			// The manager flips the screen mode. The checkmark uses the toggle's inverse, and
			// Update rereads all toggles once Screen.fullScreen no longer matches the toggle.
			Game.instance.settingsManager.ToggleFullscreen();
			fullscreenCheckmark.gameObject.SetActive(fullscreenToggle.isToggled == false);
		}

		public void OnMulticraft()
		{
			Game.instance.settingsManager.UpdateMulticraft(multicraftToggle.isToggled == false);
			multicraftCheckmark.gameObject.SetActive(multicraftToggle.isToggled == false);
		}

		public void PlaySoundOnSliderClick()
		{
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick);
		}

		private void UpdateToggledLanguage()
		{
			// Clears the group's current selection before selecting the active language's button.
			// A language other than "en" or "fr" leaves no button selected.
			if (languageToggler.selected != null)
			{
				languageToggler.selected.isToggled = false;
			}

			if (Game.instance.currentLanguage == "en")
			{
				languageButtonEnglish.isToggled = true;
				languageButtonCheckmarkEnglish.gameObject.SetActive(true);
			}
			else if (Game.instance.currentLanguage == "fr")
			{
				languageButtonFrench.isToggled = true;
				languageButtonCheckmarkFrench.gameObject.SetActive(true);
			}
		}

		private void UpdateToggledGameOptions()
		{
			// The toggle mirrors craftVisionDisabled, so a shown checkmark means craft vision is
			// off.
			craftVisionToggle.isToggled = Game.instance.settingsManager.craftVisionDisabled;
			craftVisionCheckmark.gameObject.SetActive(craftVisionToggle.isToggled);
			fullscreenToggle.isToggled = Screen.fullScreen;
			fullscreenCheckmark.gameObject.SetActive(Screen.fullScreen);
			multicraftToggle.isToggled = Game.instance.settingsManager.multicraftEnabled;
			multicraftCheckmark.gameObject.SetActive(multicraftToggle.isToggled);
		}

		private void UpdateVisibility()
		{
			setupPanel.gameObject.SetActive(setupTabButton.isToggled);
			gameOptionsPanel.gameObject.SetActive(gameOptionsTabButton.isToggled);
			if (gameOptionsTabButton.isToggled)
			{
				UpdateToggledGameOptions();
			}
		}

		private void Update()
		{
			// Polled every frame, so a screen-mode change made outside this popup also refreshes
			// all three option toggles.
			if (Screen.fullScreen != fullscreenToggle.isToggled)
			{
				UpdateToggledGameOptions();
			}
		}
	}
}
