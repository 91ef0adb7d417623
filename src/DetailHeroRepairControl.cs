/*
 * Popup for a broken equipped item, offering a repair for gems or a discard. The hero, equipment
 * and itemType must be set before Start, which works out the gem cost and shows the item with its
 * quality name. If CanRepairItem is false, the repair is shown as free, its cost becomes 0 and
 * discarding is disabled. A repair with a cost of zero runs at once; a higher cost needs
 * confirmation, and too few gems opens the missing-gems popup. Both repair and discard send a
 * server command, update the local equipment at once and close the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace Bellanor
{
	public class DetailHeroRepairControl : Control
	{
		public Button           exitButton;
		public Button           unequipButton;
		public TextMeshProUGUI  unequipText;
		public Button           repairButton;
		public TextMeshProUGUI  repairText;
		public TextMeshProUGUI  amountText;
		public TextMeshProUGUI  topText;     
		public TextMeshProUGUI  middleText;

		public RectTransform itemContent;
		public ItemControl   itemPrefab;

		public Image               gemImage;
		public ConfirmGemsPurchaseControl confirmControl;
		public MissingGemsControl  missingGemsPrefab;

		public Customer            hero      { get; set; }
		public CustomerEquipment   equipment { get; set; }
		public string              itemType  { get; set; }


		private MissingGemsControl _missingGemsControl;
		private ServerCommand      _command;
		/// <summary>
		/// Cost worked out in Start, or forced to 0 in the free case; it is sent to the server and
		/// logged.
		/// </summary>
		long gemsPrediction;

		protected override void Start()
		{
			base.Start();

			_command = new ServerCommand();

			exitButton.onClick.AddListener(OnExit);
			unequipButton.onClick.AddListener(OnTrash);
			repairButton.onClick.AddListener(OnRepair);

			topText.text     = Game.instance.text.GetText("broken_items_top");
			unequipText.text = Game.instance.text.GetText("discard");
			repairText.text  = Game.instance.text.GetText("repair");

			// Get gems cost.
			gemsPrediction = InventoryItem.CalculateRepairCost(equipment.uid, Convert.ToInt32(equipment.quality));

			// Cost.
			amountText.text = Utils.abreviateNumber(gemsPrediction, 1);

			ItemData itemData = Game.instance.data.FindItem(equipment.uid);

			// The quality prefix is added only above zero; for example, quality 2 gives the
			// "item_quality_2" text, a space and then the item name.
			string itemQuality = equipment.quality > 0 ? Game.instance.data.GetText("item_quality_" + equipment.quality) + " " : string.Empty;
			itemQuality += itemData.name;

			middleText.text = string.Format(Game.instance.text.GetText("repair_confirm"), Utils.FormatTitle(itemQuality)); 

			// Update item.
			ItemControl item = Clone<ItemControl>(itemPrefab, true);
			item.quality = Convert.ToInt32(equipment.quality);
			item.data    = itemData;
			item.SetParent(itemContent);

			// Play sound
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);

			// See if cost is free.
			if (!Game.instance.user.CanRepairItem())
			{
				// In the free case discarding is disabled, so the only choices left are repairing
				// or exiting.
				unequipButton.interactable = false;

				amountText.text = Game.instance.text.GetText("free");
				gemImage.gameObject.SetActive(false);
				gemsPrediction = 0;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			exitButton.onClick.RemoveListener(OnExit);
			unequipButton.onClick.RemoveListener(OnTrash);
			repairButton.onClick.RemoveListener(OnRepair);
		}

		void OnRepair()
		{
			// Gems are checked at click time, and a zero cost skips the confirmation dialog.
			if (Game.instance.user.Gems >= gemsPrediction)
			{

				if (gemsPrediction == 0)
				{
					ExecuteRepair();
				}
				else
				{

					confirmControl.gameObject.SetActive(true);
					confirmControl.Init((result) => {

						// Only Confirm repairs; any other result is just logged as a refusal.
						if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm) {
							ExecuteRepair();
						} else {
							Analytics.LogEvent(string.Format("Gems:ConfirmFlow:ConfirmPopup:Refused:ItemRepair:{0}", gemsPrediction));
						}
					});
				}
			}
			else
			{
				Analytics.LogEvent(string.Format("Gems:ConfirmFlow:MissingGemsPopup:ItemRepair"));
				_missingGemsControl = Control.Clone(missingGemsPrefab);
				WindowManager.instance.SetPopupWindow(_missingGemsControl);
			}
		}

		private void ExecuteRepair() {

			Analytics.LogEvent(string.Format("Gems:Purchase:ItemRepair:{0}:{1}:{2}", equipment.uid, equipment.quality, gemsPrediction));
			Analytics.LogEvent(string.Format("Gems:ConfirmFlow:ConfirmPopup:Confirmed:ItemRepair:{0}", gemsPrediction));
			_command.Send("command", "RepairItem", "hero", hero.Uid, "equip", itemType, "gemsPrediction", gemsPrediction);

			// There is no use for gem sync -- it's too fast, and it's broadcasted by the server anyway.
			equipment.broken.Set(false);
			OnExit();
		}

		void OnTrash()
		{
			_command.Send("command", "UnequipHero", "hero", hero.Uid, "equip", itemType);
			// The slot is cleared locally so that it shows as empty without waiting for the
			// server.
			equipment.uid.Set(string.Empty);
			OnExit();
		}

		void OnExit()
		{
			WindowManager.instance.RemovePopupWindow();
		}
	}
}
