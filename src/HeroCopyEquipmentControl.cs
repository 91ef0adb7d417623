/*
 * Shows a popup with one piece of equipment and asks the player to confirm copying it. Start fills
 * the title and both texts from localized keys and wires the three buttons, while OnUpdateUI turns
 * the bound CustomerEquipment into an item card. Confirming fires onConfirm and then closes the
 * popup; the negative and exit buttons only close it. The listeners added in Start are removed
 * again in OnDestroy.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
namespace Bellanor
{
	public class HeroCopyEquipmentControl : ObjectControl {

		public ItemControl itemPrefab;
		public RectTransform itemContent;
		public TextMeshProUGUI title;
		public TextMeshProUGUI topText;
		public TextMeshProUGUI bottomText;
		public Sprite emptyBackground;
		public Sprite fullBackground;

		public ButtonController positiveButton;
		public ButtonController negativeButton;
		public ButtonController exitButton;

		public Action onConfirm;

		public CustomerEquipment equipment{
			get{ return ( data as CustomerEquipment );}
		}

		protected override void Start() {
			base.Start();
			topText.text = Game.instance.text.GetText("copy_equipment_description");
			bottomText.text = Game.instance.text.GetText("copy_equipment_confirmation");
			title.text = Game.instance.text.GetText("copy_equipment_title");

			positiveButton.onClick.AddListener(OnConfirm);
			negativeButton.onClick.AddListener(OnExit);
			exitButton.onClick.AddListener(OnExit);
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			positiveButton.onClick.RemoveListener(OnConfirm);
			negativeButton.onClick.RemoveListener(OnExit);
			exitButton.onClick.RemoveListener(OnExit);

		}

		protected override void OnUpdateUI(){
			if(equipment != null){
				if(!String.IsNullOrEmpty(equipment.uid)){
					// The proxy is looked up by uid and quality; if none exists yet, the item is
					// initialised from its uid and the same lookup is repeated.
					InventoryItemProxy proxy = Game.instance.user.FindInventoryItemProxyByUid(equipment.uid, (long)equipment.quality);
					if(proxy == null){
						InventoryItem.InitInventoryItem(equipment.uid);
						proxy = Game.instance.user.FindInventoryItemProxyByUid(equipment.uid, (long)equipment.quality);
					}
					ItemControl control = Control.Clone<ItemControl>(itemPrefab, true);
					control.SetParent(itemContent);
					control.hasEffects = false;
					control.data = proxy;
				}
			}
		}


		/// <summary>
		/// The callback runs before the popup is removed from the window manager.
		/// </summary>
		private void OnConfirm(){
			Utils.Fire(onConfirm);
			OnExit();
		}

		private void OnExit(){
			WindowManager.instance.RemovePopupWindow();
		}




	}

}
