/*
 * Shows one equipment slot of a hero and lets the player equip, unequip or repair the item in it.
 * Start subscribes UpdateUI to both the server command's response and the slot equipment's change
 * callback, so every change or reply redraws the slot. UpdateUI rebuilds the rank-tinted
 * proficiency icons, then picks the button and status sprites for an empty, broken, poorly matched
 * or well matched item. A button click is routed by that same state: a broken item opens a repair
 * popup, other items are unequipped, and an empty slot opens a filtered inventory. `type` and
 * `hero` must be set before Start, because `equipment` is derived from them.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class DetailHeroEquipmentControl : Control
	{
		/// <summary>
		/// Its sprite is set to one of the four selection sprites below to show the slot state, and
		/// each click goes to OnEquipmentTrigger.
		/// </summary>
		public ButtonController selectionButton;
		public Sprite selectionEmpty;
		public Sprite selectionOk;
		public Sprite selectionBad;
		public Sprite selectionBroken;

		public RectTransform content;
		public ItemControl itemPrefab;
		/// <summary>
		/// Created on the first UpdateUI and reused afterwards; it stays hidden while the slot is
		/// empty.
		/// </summary>
		private       ItemControl itemControl;

		public DetailHeroRepairControl repairPrefab;

		public Image  itemStatus;
		public Sprite equipOk;
		public Sprite equipBad;
		public Sprite equipBroken;
		public Sprite noEquipment;

		public Material brokenMaterial;
		public Material unbrokenMaterial;

		public TextMeshProUGUI powerTxt;

		public RectTransform              proficienciesContent;
		public DetailHeroItemTypeControl  proficiencyPrefab;
		public Color                      profiencyAColor;
		public Color                      profiencyBColor;
		public Color                      profiencyCColor;

		public Customer.EquipmentType type { get; set; }
		public Customer               hero { get; set; }
		/// <summary>
		/// Fetched from the hero again on every access, so it always follows the current hero and
		/// type.
		/// </summary>
		private CustomerEquipment     equipment { get { return hero.GetEquipment(type); } }
		/// <summary>
		/// Slot key from the hero; it is sent as the "equip" parameter and used in the button name.
		/// </summary>
		private string                unequip   { get { return hero.GetEquipmentType(type); } }

		private ServerCommand _command;
		/// <summary>
		/// Becomes true once UpdateUI finds a related item type that the hero has a rank in and an
		/// inventory entry of it with quantity above zero; only then does an empty slot open the
		/// inventory.
		/// </summary>
		private bool          _hasAnyToEquip;

		protected override void Start()
		{
			base.Start();

			// The command must exist before its event is subscribed; OnDestroy checks it for null
			// because Start may not have run.
			_command = new ServerCommand();
			_command.onServerResponseEvent += OnServerResponseEvent;

			selectionButton.onClick.AddListener(OnEquipmentTrigger);
			selectionButton.name = "EquipButton" + this.unequip;

			equipment.callbackContext.onChanges += OnEquipmentChange;

			UpdateUI();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			equipment.callbackContext.onChanges -= OnEquipmentChange;

			if (_command != null)
			{
				_command.onServerResponseEvent -= OnServerResponseEvent;
			}

			selectionButton.onClick.RemoveListener(OnEquipmentTrigger);
		}
			
		void OnEquipmentChange(object sender, CallbackArgs e)
		{
			UpdateUI();
		}

		void UpdateUI()
		{
			// Get content (first only).
			if (itemControl == null)
			{
				itemControl = Clone<ItemControl>(itemPrefab, true);
				itemControl.SetParent(content);
			}
			// Hidden by default; only the filled-slot branch shows it again.
			itemControl.gameObject.SetActive(false);

			// Resets.
			powerTxt.text = string.Empty;

			// Display options - It doesnt show a lot of stuff if the hero is empty.
			if (hero != null)
			{
				// Old icons are destroyed first so that repeated updates do not pile up
				// duplicates.
				Utils.DestroyChildren(proficienciesContent);

				// Each item type of this slot that the hero has at a given rank gets one icon. For
				// example, "sword" at rank B gives an icon tinted profiencyBColor that loads
				// "itemtype_sword". Ranks other than A, B and C keep the prefab's colour.
				foreach (string rank in Customer.PROFICIENCIES)
				{
					var proficiencies = hero.GetWeaponsProficiencies(rank);

					foreach (string i in proficiencies)
					{
						if (InventoryItem.ITEM_TYPES[type].Contains(i))
						{
							var control = Clone<DetailHeroItemTypeControl>(proficiencyPrefab);
							control.SetParent(proficienciesContent);

							switch (rank)
							{
								case "A":
									control.image.SetColor(profiencyAColor);
									break;

								case "B":
									control.image.SetColor(profiencyBColor);
									break;

								case "C":
									control.image.SetColor(profiencyCColor);
									break;
							}

							control.image.LoadAsync("itemtype_" + i);
						}
					}
				}

				// Check if anything has been equipped - no target = selection -.
				if (string.IsNullOrEmpty(equipment.uid))
				{
					selectionButton.text   = Game.instance.text.GetText("equip");
					selectionButton.sprite = selectionEmpty;
					itemStatus.sprite      = noEquipment;

					// Select item types from which proficiency the hero has.
					foreach (string otherType in InventoryItem.GetRelatedItemTypes(type))
					{
						// Check for items.
						string proficiency = hero.GetWeaponProficiency(otherType).rank;

						// Once the flag is set, the remaining types are skipped. A type with an
						// empty rank is never checked.
						if (!_hasAnyToEquip && !string.IsNullOrEmpty(proficiency))
						{
							// This break only leaves the inner loop; the flag then makes the outer
							// loop skip its remaining types.
							foreach (var inventoryItemProxy in Game.instance.user.InventoryProxy.Where(x => x.InventoryItem.itemData.type == otherType))
							{
								if (inventoryItemProxy.Quantity > 0)
								{
									_hasAnyToEquip = true;
									break;
								}
							}
						}
					}
				}
				else
				{
					// Equip control.
					selectionButton.text = string.Empty;
					itemControl.gameObject.SetActive(true);

					// This can be null for an unknown uid. The power text then stays empty, and
					// the adequacy sprites are not changed.
					ItemData itemData = Game.instance.data.FindItem(equipment.uid);

					// Quality.
					itemControl.quality = Convert.ToInt32(equipment.quality);
					itemControl.data    = Game.instance.data.FindItem(equipment.uid);

					// A broken item takes priority: it gets the broken sprites whatever its
					// adequacy.
					if (equipment.broken)
					{
						itemControl.style      = ItemControl.Style.NoFx;
						powerTxt.fontSharedMaterial = brokenMaterial;
						itemStatus.sprite      = equipBroken;
						selectionButton.sprite = selectionBroken;
					}
					else
					{
						itemControl.style      = ItemControl.Style.Regular;
						powerTxt.fontSharedMaterial = unbrokenMaterial;

						if (itemData != null)
						{
							float adequacy = hero.GetItemAdequacy(itemData.level, itemData.type);
							
							// For example, with a threshold of 0.8, an adequacy of 0.5 selects the
							// "bad" sprites, and 0.9 selects the "ok" sprites.
							if (adequacy < Game.instance.data.Constants.equipmentAdequacyThreshold)
							{
								itemStatus.sprite      = equipBad;
								selectionButton.sprite = selectionBad;
							}
							else
							{
								itemStatus.sprite      = equipOk;
								selectionButton.sprite = selectionOk;
							}
						}
					}

					// Power in equipment type.
					if (itemData != null)
					{
						powerTxt.text = string.Format("+{0}", Utils.FormatNumber(itemData.power));
					}

					// Replaces the "EquipButton" name given in Start with one based on the item
					// uid.
					selectionButton.name = "Equip" + equipment.uid;
				}

				// Only set when there is a hero; the button is disabled while that hero is busy.
				selectionButton.interactable = !hero.IsBusy;
			}
		}

		#region Interactions

		/// <summary>
		/// A filled slot is repaired if broken and unequipped otherwise. An empty slot opens the
		/// inventory only when UpdateUI has found something to equip.
		/// </summary>
		void OnEquipmentTrigger()
		{
			if (!string.IsNullOrEmpty(equipment.uid))
			{
				if (equipment.broken)
				{
					Repair();
				}
				else
				{
					Unequip();
				}
			}
			else
			{
				if (_hasAnyToEquip)
				{
					// Get viewlist.
					ViewInventory viewList = Game.instance.views.ViewCreate<ViewInventory>();
					viewList.contextObject = hero;

					// Limits the list to this slot's item types in which the hero has rank A to D.
					// For example, types sword and axe with ranks A and none give "sword".
					viewList.itemRestriction = string.Join(",", InventoryItem.ITEM_TYPES[type].Where(x => hero.GetWeaponProficiency(x).rank == "A" || hero.GetWeaponProficiency(x).rank == "B" || hero.GetWeaponProficiency(x).rank == "C" || hero.GetWeaponProficiency(x).rank == "D").ToArray());
					viewList.onInventoryItemProxySelected += Equip;
					viewList.ViewShow();

					// Play sound
					Game.instance.soundManager.PlaySound(eSoundId.eSFX_CardListOpen);
				}
				else
				{
					// Negative println - must be able to at least equip one item.
					Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("info_equip_unavailable"), InfoPanel.MessageType.Info);
				}
			}
		}

		private void OnServerResponseEvent()
		{
			UpdateUI();
		}

		private void Equip(InventoryItemProxy iip)
		{
			// Unsubscribes before closing, so a later inventory view does not also call Equip.
			var viewList = Game.instance.views.GetView<ViewInventory>();
			viewList.onInventoryItemProxySelected -= Equip;
			viewList.ViewClose();

			Game.instance.soundManager.PlaySound(eSoundId.eSFX_CharacterEquip);

			// The UI is not changed here; it refreshes through OnServerResponseEvent or the
			// equipment's change callback.
			_command.Send("command", "EquipHero", "hero", hero.Uid, "item", iip.Uid, "quality", iip.Quality);
		}

		void Unequip()
		{
			// Does nothing, with no message, when the user may not unequip.
			if (!Game.instance.user.CanUnequip())
			{
				return;
			}

			_command.Send("command", "UnequipHero", "hero", hero.Uid, "equip", unequip);

			// Sound
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick);
		}

		void Repair()
		{
			// The popup gets the hero, slot key and equipment it needs before WindowManager shows
			// it.
			var control = Clone<DetailHeroRepairControl>(repairPrefab);
			control.hero       = hero;
			control.itemType   = unequip;
			control.equipment = equipment;

			WindowManager.instance.SetPopupWindow(control, true, false);
		}

		#endregion
	}
}
