/*
 * Holds the player's audio and on/off settings and saves each change to the game cookie under keys
 * prefixed with the user's Id, flushing immediately. UpdateCookies reloads the volumes and
 * toggles; the volumes are clamped and passed through the same setters, which write them back.
 * Fullscreen is read from the screen, not from the cookie. The gameOption members present three
 * toggles as one on/off map and turn craft vision's stored disabled flag into an enabled flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Bellanor
{
	public class SettingsManager : MonoBehaviour
	{
		/// <summary>
		/// The on/off options of the game options screen, each backed by one of the settings
		/// below.
		/// </summary>
		public enum GameOption
		{
			Fullscreen,
			CraftVision,
			Multicraft,
		}

		/// <summary>
		/// Mirrors Screen.fullScreen: it is read from the screen in UpdateCookies and flipped
		/// together with it in ToggleFullscreen.
		/// </summary>
		bool _fullscreenEnabled = false;

		// Events
		public Action onFullScreenChange;

		public bool craftVisionDisabled
		{
			set;
			get;
		}
		/// <summary>
		/// The setter stores the value and fires onFullScreenChange but leaves Screen.fullScreen
		/// unchanged.
		/// </summary>
		public bool fullscreenEnabled
		{
			set
			{
				_fullscreenEnabled = value;
				Utils.Fire(onFullScreenChange);
			}
			get
			{
				return _fullscreenEnabled;
			}
		}
		public bool multicraftEnabled
		{
			set;
			get;
		}

		/// <summary>
		/// Whether each option is on, read from the settings now. Craft vision is on when it is
		/// not disabled.
		/// </summary>
		public Dictionary<GameOption, bool> gameOptionToggles
		{
			get
			{
				// A new dictionary is built on every read, so changing it does not affect the
				// settings.
				Dictionary<GameOption, bool> toggles = new Dictionary<GameOption, bool>();
				toggles[GameOption.Fullscreen] = fullscreenEnabled;
				toggles[GameOption.CraftVision] = !craftVisionDisabled;
				toggles[GameOption.Multicraft] = multicraftEnabled;
				return toggles;
			}
		}

		public Dictionary<GameOption, string> gameOptionDescriptions
		{
			get
			{
				Dictionary<GameOption, string> descriptions = new Dictionary<GameOption, string>();
				descriptions[GameOption.Fullscreen] = Game.instance.text.GetText("settings_fullscreen_description");
				descriptions[GameOption.CraftVision] = Game.instance.text.GetText("settings_craft_vision_description");
				descriptions[GameOption.Multicraft] = Game.instance.text.GetText("settings_multicraft_description");
				return descriptions;
			}
		}

		/// <summary>
		/// Turns an option on or off through the matching setting, which stores it.
		/// </summary>
		public void UpdateGameOption (GameOption option, bool enabled)
		{
			switch (option)
			{
				case GameOption.Fullscreen:
					// Acts only on a real change, because ToggleFullscreen flips rather than sets,
					// and calling it with the current value would invert the screen mode.
					if (fullscreenEnabled != enabled)
					{
						ToggleFullscreen();
						Utils.Fire(onFullScreenChange);
					}
					break;
				case GameOption.CraftVision:
					// Negated because the setting stores the disabled flag, so enabling craft
					// vision stores 0.
					UpdateCraftVision(!enabled);
					break;
				case GameOption.Multicraft:
					UpdateMulticraft(enabled);
					break;
			}
		}

		public void UpdateCookies ()
		{
			// Missing keys default to full volume 1.0. Stored values outside 0 to 1 are clamped,
			// and the update methods save the clamped value.
			float soundVolume = Game.instance.gameCookie.GetFloat(Game.instance.user.Id + ":SettingsFilterSoundVolume", 1.0f);
			float musicVolume = Game.instance.gameCookie.GetFloat(Game.instance.user.Id + ":SettingsFilterMusicVolume", 1.0f);

			UpdateSoundVolume(Mathf.Clamp(soundVolume, 0.0f, 1.0f));
			UpdateMusicVolume(Mathf.Clamp(musicVolume, 0.0f, 1.0f));
			
			_fullscreenEnabled = Screen.fullScreen;
			// Any stored integer above 0 counts as true. A missing key reads 0, so craft vision
			// starts enabled and multicraft starts off.
			craftVisionDisabled = Game.instance.gameCookie.GetInt(Game.instance.user.Id + ":SettingsCraftVisionToggle", 0) > 0;
			multicraftEnabled = Game.instance.gameCookie.GetInt(Game.instance.user.Id + ":SettingsMulticraftToggle", 0) > 0;
		}

		public void UpdateSoundVolume (float volume)
		{

			Game.instance.soundManager.UpdateSoundVolume(volume);
			Game.instance.gameCookie.SetFloat(Game.instance.user.Id + ":SettingsFilterSoundVolume", volume);
			Game.instance.gameCookie.Flush();
		}
		
		public void UpdateMusicVolume (float volume)
		{
			Game.instance.soundManager.UpdateMusicVolume(volume);
			Game.instance.gameCookie.SetFloat(Game.instance.user.Id + ":SettingsFilterMusicVolume", volume);
			Game.instance.gameCookie.Flush();
		}
		
		public void UpdateCraftVision (bool toggle)
		{
			craftVisionDisabled = toggle;
			Game.instance.gameCookie.SetInt(Game.instance.user.Id + ":SettingsCraftVisionToggle", toggle ? 1 : 0);
			Game.instance.gameCookie.Flush();
		}

		public void ToggleFullscreen () {
			Screen.fullScreen = !Screen.fullScreen;
			_fullscreenEnabled = !_fullscreenEnabled;
		}

		public void UpdateMulticraft (bool toggle)
		{
			multicraftEnabled = toggle;
			Game.instance.gameCookie.SetInt(Game.instance.user.Id + ":SettingsMulticraftToggle", toggle ? 1 : 0);
			Game.instance.gameCookie.Flush();
		}
	}
}
