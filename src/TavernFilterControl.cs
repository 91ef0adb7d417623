/*
 * One tavern filter toggle. Its filter key comes from the object's name and is stored on the
 * button in Awake. Clicking hides the notification badge, and each redraw makes the button
 * interactable only while it is enabled.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
namespace Bellanor
{
	public class TavernFilterControl : ObjectControl {
	
		public Image filterImage;
		public ButtonToggleController selectionButton;
		public Sprite selectedBackground;
		public Sprite unselectedBackground;
		public Image notification;

		protected override void Awake() {
			base.Awake();
			selectionButton.userData = filter;
			selectionButton.onEnabled += OnButtonEnabled;
			selectionButton.onClick.AddListener(OnClick);
		}

		protected override void OnDestroy() {
			base.OnDestroy ();
			filterImage.sprite = null;

			selectionButton.onEnabled -= OnButtonEnabled;
		}

		public string filter{
			// Takes the part after the first underscore, so Filter_tier1 gives tier1; a name with
			// no underscore throws.
			get {return name.Split('_')[1];}
		}

		protected override void OnUpdateUI(){
			selectionButton.interactable = selectionButton.isEnabled;
		}
		
		private void OnButtonEnabled(){
			UpdateUI();
		}

		private void OnClick(){
			notification.gameObject.SetActive(false);
		}
	}
}
