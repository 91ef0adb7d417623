/*
 * Runs the repair screen for a quest party: it builds the card list, banner and repair cards,
 * keeps running gem and gold totals for the selected broken items, and asks for confirmation
 * before spending. Confirmed repairs and discards both go through RepairAndUnequip, which splits
 * the party's broken items into items to repair and items to unequip. The server calls run in a
 * fixed chain, RepairItems then UnequipHeroes, with each handler unhooking itself before the next
 * step, and the view closes once the second reply arrives. Start raises the HUD's short menu count
 * and forces gems on, and OnDestroy undoes both.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Bellanor 
{
	public class RepairControl : Control 
	{
		public CardsListHalfControl cardsListPrefab;
		private CardsListHalfControl cardsList;

		public RepairCardsControl cardsPrefab;
		private RepairCardsControl cardsControl;

		public RepairBannerControl bannerPrefab;
		private RepairBannerControl bannerControl;

		private List<InventoryItemCardControl.CardInfo> itemsToRepair = new List<InventoryItemCardControl.CardInfo>();
		private ServerCommand _repairAndDiscardCommand = new ServerCommand();
		private long _gemsCost = 0;
		private long _goldCost = 0;
		/// <summary>
		/// Gem display state of the HUD from before this screen opened, restored in OnDestroy.
		/// </summary>
		private bool _wasShowingGems = false;
		/// <summary>
		/// Kept as a field because RepairDone sends it after the RepairItems reply arrives.
		/// </summary>
		private List<Dictionary<string, object>> toUnequip;

		public Quest quest { get; set; }

		public override bool CanGoBack()
		{
			// Back navigation is refused; the exit buttons route to Discard instead.
			return false;
		}

		protected override void Start()
		{
			base.Start();

			Game.instance.soundManager.PlaySound(eSoundId.eSFX_CardListOpen);

			cardsList = Clone(cardsListPrefab, false);
			cardsList.SetParent(this);

			cardsList.backgroundExitButton.onClick.AddListener (Discard);
			cardsList.exitButton.onClick.AddListener (Discard);

			cardsList.contextButton.gameObject.SetActive(true);
			cardsList.contextButton.onClick.AddListener(Repair);
			cardsList.contextButton.title = Game.instance.text.GetText("repair", true, true, false);
			cardsList.contextButton.text = "0";
			cardsList.contextButton.interactable = false;

			// The gold repair button is only shown and wired up when the subscription is active.
			if(Game.instance.user.subscription.isActive())
			{
				cardsList.repairGoldButton.gameObject.SetActive(true);
				cardsList.repairGoldButton.onClick.AddListener(RepairGold);
				cardsList.repairGoldButton.title = Game.instance.text.GetText("repair", true, true, false);
				cardsList.repairGoldButton.text = "0";
				cardsList.repairGoldButton.interactable = false;
			}
			else
			{
				cardsList.repairGoldButton.gameObject.SetActive(false);
			}


			cardsControl = Clone(cardsPrefab, false);
			cardsControl.SetParent(cardsList.cardsPanel);
			// RepairCardsControl reads quest.Party in its Start, so the quest is passed on here.
			cardsControl.quest = quest;

			bannerControl = Clone(bannerPrefab, false);
			bannerControl.SetParent(cardsList);

			// Undone in OnDestroy, where shortMenu is decremented and showGems is set back to
			// _wasShowingGems.
			Game.instance.playerHud.shortMenu++;

			_wasShowingGems = Game.instance.playerHud.isShowingGems;

			Game.instance.playerHud.showGems = true;

			cardsControl.onCardSelected += OnCardSelected;
		}

        protected override void OnDestroy()
        {
			base.OnDestroy();

			cardsList.backgroundExitButton.onClick.RemoveListener (Discard);
			cardsList.exitButton.onClick.RemoveListener (Discard);

			cardsList.contextButton.onClick.RemoveListener(Repair);
			cardsList.repairGoldButton.onClick.RemoveListener(RepairGold);

			cardsControl.onCardSelected -= OnCardSelected;

			Game.instance.playerHud.shortMenu--;
			Game.instance.playerHud.showGems = _wasShowingGems;
		}

        private void OnCardSelected(object data)
        {
			var card = data as InventoryItemCardControl.CardInfo;

			// A card turning on adds its gem and gold costs to the totals, and one turning off
			// subtracts them, so the totals track the selected cards.
			if(card.repair)
			{
				itemsToRepair.Add(card);
				_gemsCost += (card.data as InventoryItemProxy).RepairGemCost;
				_goldCost += (card.data as InventoryItemProxy).RepairGoldCost;
			}
			else
			{
				itemsToRepair.Remove(card);
				_gemsCost -= (card.data as InventoryItemProxy).RepairGemCost;
				_goldCost -= (card.data as InventoryItemProxy).RepairGoldCost;
			}
			
			cardsList.contextButton.text = Utils.FormatNumber(_gemsCost, ',');
			// Both repair buttons stay disabled while nothing is selected.
			cardsList.contextButton.interactable = itemsToRepair.Count > 0;
			cardsList.repairGoldButton.text = Utils.abreviateNumber(_goldCost);
			cardsList.repairGoldButton.interactable = itemsToRepair.Count > 0;
        }

        private void Repair()
        {
			if(itemsToRepair.Count > 0)
			{
				var config = new AlertPopupControl.Config();

				config.isFullscreen = false;
				config.ignoreBlur = true;
				config.title = Game.instance.text.GetText("repair", true, true, false);
				config.body = Game.instance.text.GetText("repair_selected", true, true, false);
				config.topImage = "icon_crafting";
				config.button1 = new AlertPopupControl.Button();
				config.button1.mode = AlertPopupControl.Button.Mode.Negative;
				config.button1.text = Game.instance.text.GetText("cancel", true, true, false);
				config.button2 = new AlertPopupControl.Button();
				config.button2.mode = AlertPopupControl.Button.Mode.Gems;

				// The gem total is summed again from the selected cards instead of reusing
				// _gemsCost.
				long cost = 0;

				foreach(var card in itemsToRepair)
				{
					cost += (card.data as InventoryItemProxy).RepairGemCost;
				}

				config.button2.gemsCost = cost;
				config.button2.text = Utils.FormatNumber(cost, ',');
				config.button2.action = delegate 
				{
					RepairAndUnequip(false);
				};

				AlertPopupControl.Show(config, false);
			}
			else
			{
				// With nothing selected, the action falls back to the discard prompt.
				Discard();
			}
        }

		private void RepairGold()
		{
			if(itemsToRepair.Count > 0)
			{
				var config = new AlertPopupControl.Config();

				config.isFullscreen = false;
				config.ignoreBlur = true;
				config.title = Game.instance.text.GetText("repair", true, true, false);
				config.body = Game.instance.text.GetText("repair_selected", true, true, false);
				config.topImage = "icon_crafting";
				config.button1 = new AlertPopupControl.Button();
				config.button1.mode = AlertPopupControl.Button.Mode.Negative;
				config.button1.text = Game.instance.text.GetText("cancel", true, true, false);
				config.button2 = new AlertPopupControl.Button();
				config.button2.mode = AlertPopupControl.Button.Mode.Gold;

				long cost = 0;

				foreach(var card in itemsToRepair)
				{
					cost += (card.data as InventoryItemProxy).RepairGoldCost;
				}

				config.button2.goldCost = cost;
				config.button2.text = Utils.abreviateNumber(cost);
				config.button2.action = delegate 
				{
					// The 1 becomes the goldRepair value sent with each item.
					RepairAndUnequip(false, 1);
				};

				AlertPopupControl.Show(config, false);
			}
			else
			{
				Discard();
			}
		}

        private void Discard()
        {
			PopupUtils.ConfirmPopupShow(Game.instance.text.GetText("discard", true, true, false), Game.instance.text.GetText("repair_none", true, true, false), Game.instance.text.GetText("confirm", true, true, false), Game.instance.text.GetText("cancel", true, true, false), delegate
			{
				// Discarding sends no repairs, so every broken item of the party goes to the
				// unequip list.
				RepairAndUnequip(true);
			}, null, false, true, false, "icon_crafting", false, AlertPopupControl.Button.Mode.Positive, AlertPopupControl.Button.Mode.Negative);
        }

		private void RepairAndUnequip(bool discard, int goldRepair = 0)
		{
			// This local list hides the field of the same name; the field is read below as
			// this.itemsToRepair.
			var itemsToRepair = new List<Dictionary<string, object>>();

			if(this.toUnequip == null)
			{
				toUnequip = new List<Dictionary<string, object>>();
			}
			else
			{
				toUnequip.Clear();
			}

			foreach(var heroUid in quest.Party)
			{
				var cst = Game.instance.user.FindCustomerByUid(heroUid);

				foreach(var kvp in cst.equipments)
				{
					if(kvp.Value != null && (bool)kvp.Value.broken)
					{
						// Counts the selected cards for this hero with the same item uid and
						// quality. Only a count of exactly one, outside a discard, sends the slot
						// for repair; every other broken slot is unequipped.
						long count = this.itemsToRepair.Where(x => x.hero == cst && (x.data as InventoryItemProxy).Uid == (string)kvp.Value.uid && (x.data as InventoryItemProxy).Quality == (long)kvp.Value.quality).Count();

						if(count == 1 && !discard)
						{
							InventoryItemProxy ip = Game.instance.user.FindInventoryItemProxyByUid((string)kvp.Value.uid, (long)kvp.Value.quality);
							// Each entry carries the hero, the equipment slot type, and the gem
							// and gold costs the client expects for the repair.
							itemsToRepair.Add(new Dictionary<string, object>{ 
								{"hero", cst.Uid}, 
								{"equip", cst.GetEquipmentType(kvp.Key)}, 
								{"gemsPrediction", ip.RepairGemCost},
								{"goldPrediction", ip.RepairGoldCost},
								{"goldRepair", goldRepair}
							});
						}
						else
						{
							toUnequip.Add(new Dictionary<string, object>{ {"hero", cst.Uid}, {"equip", cst.GetEquipmentType(kvp.Key)} });
						}
					}
				}
			}

			// Disabled so that no second request starts while the command chain runs.
			cardsList.contextButton.interactable = false;
			cardsList.repairGoldButton.interactable = false;

			_repairAndDiscardCommand.onServerResponseEvent += RepairDone;
			// The items list is sent even when empty, as on a discard, so the unequip step still
			// follows.
			_repairAndDiscardCommand.Send("command", "RepairItems", "items", itemsToRepair);
		}

        private void RepairDone()
        {
			_repairAndDiscardCommand.onServerResponseEvent -= RepairDone;
			// The handler is swapped before sending, so the UnequipHeroes reply goes to
			// DiscardDone rather than back here.
			_repairAndDiscardCommand.onServerResponseEvent += DiscardDone;
			_repairAndDiscardCommand.Send("command", "UnequipHeroes", "heroes", toUnequip);
        }

        private void DiscardDone()
        {
			_repairAndDiscardCommand.onServerResponseEvent -= DiscardDone;

			Exit();
        }

		private void Exit()
		{
			// Closes the repair view if one is found; otherwise nothing happens.
			var view = Game.instance.views.GetView<ViewRepair>();

			if(view != null)
			{
				view.ViewClose();
			}
		}
	}
}
