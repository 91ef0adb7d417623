/*
 * Presents an item level-up as a sequential event. Init finds the item named in the payload and
 * enters a state that shows a popup for the item's current unlock; the new item data is applied
 * only when that state exits. A recipe unlock skips the popup and exits at once. Each other unlock
 * type sets its own title, bonus text and image.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class ItemLevelUpEvent : SequentialNetworkEvent
	{
		[NetworkEventAttributeAlias("inventoryItem")]
		public Dictionary<string, object> inventoryItem;

		public ItemLevelUpEvent()
		{
		}

		protected override void Init()
		{
			base.Init ();
			// The uid inside the inventoryItem dictionary is used for the lookup, and the same
			// dictionary is the data applied on exit.
			InventoryItem item = Game.instance.user.FindInventoryItemByUid(inventoryItem["uid"] as string);
			gameMachine.TransitionTo(new UnlockEventState(item, inventoryItem));
		}
		
		public class UnlockEventState : State
		{
			bool _exitPopup;
			InventoryItem _ii;
			Dictionary<string,object> _data;
			ItemPopupControl _popupControl;
			RecipeUnlockPopupControl _recipePopupControl;
			
			public UnlockEventState(InventoryItem ii, Dictionary<string, object> data)
			{
				_ii = ii;
				_data = data;
			}
			
			protected override void TransitionIn (State previous)
			{
				base.TransitionIn (previous);
				// currentUnlock and Level still hold the old data here, because the update waits
				// until TransitionOut; the logged level is Level + 1, so an item at level 2 logs
				// 3.
				ItemUnlockData unlock = _ii.currentUnlock;
				
				if(unlock.type != ItemUnlockData.Type.Recipe)
				{
					Analytics.LogEvent(string.Format("{0}:{1}:{2}", "Item:LevelUp", _ii.Uid, _ii.Level + 1));
					SetUnlockPopup(unlock);
				}
				else
				{
					_exitPopup = true;
				}
			}
			
			protected override Result Update ()
			{
				if (_exitPopup)
					return Result.Stop;
				return Result.Continue;
			}
			
			/// <summary>
			/// Applying _data here, after the popup closes, keeps the item's old values in place
			/// while the popup is shown.
			/// </summary>
			protected override void TransitionOut (State next)
			{
				base.TransitionOut (next);
				_ii.UpdateFrom(_data);
			}
			
			void SetUnlockPopup(ItemUnlockData unlock)
			{
				_popupControl = Control.Clone(WindowManager.instance.PopupsControls.ItemPopupControl);
				// The description starts empty, and only the quality branch fills it.
				_popupControl.description.text = string.Empty;
				
				
				if(unlock.type == ItemUnlockData.Type.TimeReduced)
				{
					_popupControl.topTitle.text = Game.instance.text.GetText("item_level_up_time_description", true).ToUpper();
					_popupControl.bonus.text = string.Format("-{0}%", unlock.bonus);
					_popupControl.bonus.fontSharedMaterial = _popupControl.qualityMaterials[1];
					_popupControl.bonusImage.LoadAsync("icon_time");
					_popupControl.bonusImageLayout.preferredHeight = 80;
					_popupControl.bonusImageLayout.preferredWidth = 80;
				}
				else if(unlock.type == ItemUnlockData.Type.Price)
				{
					_popupControl.topTitle.text = Game.instance.text.GetText("item_level_up_price_description", true).ToUpper();
					_popupControl.bonus.text = string.Format("+{0}%", unlock.bonus);
					_popupControl.bonus.fontSharedMaterial = _popupControl.qualityMaterials[1];
					_popupControl.bonusImage.LoadAsync("icon_coin");
					_popupControl.bonusImageLayout.preferredHeight = 80;
					_popupControl.bonusImageLayout.preferredWidth = 80;

				}
				else if(unlock.type == ItemUnlockData.Type.Quality)
				{
					_popupControl.topTitle.text = Game.instance.text.GetText("item_level_up_quality_description", true).ToUpper();
					_popupControl.description.text = Game.instance.text.GetText("item_level_up_quality_description2", true);
					// The bonus is appended to "item_quality_" to form the text key, and the font
					// material is one step above the item's MinQuality.
					_popupControl.bonus.text = Game.instance.data.GetText("item_quality_" + unlock.bonus);
					_popupControl.bonus.fontSharedMaterial = _popupControl.qualityMaterials[_ii.MinQuality + 1];
					_popupControl.bonusImage.gameObject.SetActive(false);
				}
				else if(unlock.type == ItemUnlockData.Type.Resource)
				{
					_popupControl.topTitle.text = Game.instance.text.GetText("item_level_up_resource_description", true).ToUpper();
					 _popupControl.bonus.fontSharedMaterial = _popupControl.qualityMaterials[1];
					_popupControl.bonus.text = (-unlock.bonusQuantity).ToString();
					_popupControl.bonusImageLayout.preferredHeight = 110;
					_popupControl.bonusImageLayout.preferredWidth = 110;
					
					// A bonus that is not an item uid is loaded as an image by name. An item uid
					// instead hides the plain image and places a small item control for that item.
					if(!Game.instance.data.items.ContainsKey(unlock.bonus))
					{
						_popupControl.bonusImage.LoadAsync(unlock.bonus);
					}
					else
					{
						_popupControl.bonusImage.GetComponent<Image>().enabled = false;
						ItemControl clone = Control.Clone(_popupControl.itemPrefab);
						clone.fxSize = ItemControl.FxSize.Small;
						clone.SetParent(_popupControl.bonusImage.GetComponent<RectTransform>());
						ItemData unlockedItem = Game.instance.data.Items[unlock.bonus];
						// The shown quality is i1q when the unlocked item is the item's item1, and
						// i2q otherwise.
						clone.quality = (int)(_ii.itemData.item1 == unlockedItem.uid ? _ii.itemData.i1q : _ii.itemData.i2q);
						clone.data = unlockedItem;
					}
				}
				
				// A quality unlock shows MinQuality + 1 and other unlocks show MinQuality; for
				// example, MinQuality 2 gives 3 or 2.
				_popupControl.Init(_ii.itemData, unlock.type == ItemUnlockData.Type.Quality ? (_ii.MinQuality + 1) : (long)_ii.MinQuality, delegate {
					_exitPopup = true;
				});
				WindowManager.instance.SetPopupWindow(_popupControl, false, false);
			}
		}
	}	
}
