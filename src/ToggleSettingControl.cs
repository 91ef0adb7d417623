/*
 * A reusable on/off button row. Assigning isToggled stores the value and at once repaints the
 * button: enabled text, material and green sprites, or disabled text, material and red sprites. It
 * has no click logic of its own; owners attach listeners to button and set isToggled themselves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
	public class ToggleSettingControl : Control
	{
		public ButtonController button;
		public TextMeshProUGUI descriptionText;

		public Material enabledMaterial, disabledMaterial;

		public Sprite greenButton, redButton;
		public SpriteState greenButtonStates, redButtonStates;

		private bool _isToggled = false;
		//==========================================
		//
		//==========================================
		public bool isToggled
		{
			get
			{
				return _isToggled;
			}

			set
			{
				// The repaint runs on every assignment, even when the value does not change.
				_isToggled = value;
				UpdateUI();
			}
		}
		//==========================================
		//
		//==========================================
		private void UpdateUI()
		{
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
	}
}
