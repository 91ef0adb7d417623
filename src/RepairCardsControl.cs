/*
 * Lists each broken piece of equipment worn by the heroes in quest's party as a selectable repair
 * card, and passes each selection change on through onCardSelected. RefreshItems rebuilds the list
 * from the user's current hero data, so quest must be set before Start runs.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Bellanor 
{
	public class RepairCardsControl : Control 
	{
		public ListView listView;

		public Action<object> onCardSelected;

		public Quest quest { get; set; }

        protected override void Start()
        {
            base.Start();

			listView.onObjectSelected += OnSelectedObjectChange;

			RefreshItems();
		}

        protected override void OnDestroy()
        {
            base.OnDestroy();

			listView.onObjectSelected -= OnSelectedObjectChange;
        }

        public void RefreshItems()
        {
			listView.DeleteAll();
			
			var heroes = quest.Party;

			foreach(var heroUid in heroes)
			{
				var hero = Game.instance.user.FindCustomerByUid(heroUid);

				foreach(var entry in hero.equipments)
				{
					if(entry.Value != null && (bool)entry.Value.broken)
					{
						// If no inventory proxy exists for this uid and quality, InitInventoryItem
						// runs for the uid and the lookup is repeated before the card is built.
						InventoryItemProxy ip = Game.instance.user.FindInventoryItemProxyByUid((string)entry.Value.uid, (long)entry.Value.quality);

						if(ip == null)
						{
							InventoryItem.InitInventoryItem((string)entry.Value.uid, false);
							ip = Game.instance.user.FindInventoryItemProxyByUid((string)entry.Value.uid, (long)entry.Value.quality);
						}

						listView.AddItem(new InventoryItemCardControl.CardInfo(InventoryControl.Mode.Repair, ip, hero, null, null, false, null));
					}
				}
			}
        }

		private void OnSelectedObjectChange()
		{
			Utils.Fire(onCardSelected, listView.SelectedObject);
		}
	}
}
