/*
 * Shows one row for a single game option. UpdateUI reads the option's value from the settings
 * manager into isToggled, then paints the button with green sprites and enabled text or red
 * sprites and disabled text. A click sends the opposite of isToggled back to the settings manager
 * and repaints, so isToggled must be current before any click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
	public class SettingsGameOptionControl : Control
	{
		public SettingsManager.GameOption gameOption { get; set; }
		public bool isToggled { get; set; }

		public ButtonController button;
		public TextMeshProUGUI description;

		public Material enabledMaterial, disabledMaterial;

		public Sprite greenButton, redButton;
		public SpriteState greenButtonStates, redButtonStates;
		//==========================================
		//
		//==========================================
		protected override void Start()
		{
			base.Start();

			button.onClick.AddListener(OnToggle);
		}
		//==========================================
		//
		//==========================================
		public void UpdateUI()
		{
			isToggled = Game.instance.settingsManager.gameOptionToggles[gameOption];

			if (isToggled)
			{
				button.buttonText.text = Game.instance.text.GetText("enabled");
				button.buttonText.fontSharedMaterial = enabledMaterial;
				button.button.image.sprite = greenButton;
				button.spriteState = greenButtonStates;
			}
			else
			{
				button.buttonText.text = Game.instance.text.GetText("disabled");
				button.buttonText.fontSharedMaterial = disabledMaterial;
				button.button.image.sprite = redButton;
				button.spriteState = redButtonStates;
			}
		}
		//==========================================
		//
		//==========================================
		void OnToggle()
		{
			// The new value is the cached one flipped, not a fresh read, so UpdateUI must have run
			// since any outside change; UpdateUI then reloads the stored value.
			Game.instance.settingsManager.UpdateGameOption(gameOption, !isToggled);
			UpdateUI();
		}
	}
}
