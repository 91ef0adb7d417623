/*
 * Shows a full-screen list of drop chances for either a chest or the roulette. For a chest,
 * SetChest sends a GetChestChances server command and subscribes to its reply, and the reply
 * handler turns each content entry into an ItemDropChance row. For the roulette, SetRoulette works
 * locally, summing the user's roulette item weights per type into fractions. Both paths end in
 * AddItemsToList, which converts chances to tenths of a percent, tops the largest row up so the
 * rows sum to 1000, and sorts them. OnExit closes the window, drops the subscription and empties
 * the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class DetailLootDropRateControl : Control
	{
		
		public ButtonController exitButton;
		public ButtonController closeButton;

		public TextMeshProUGUI titleText;
		public TextMeshProUGUI subtitleText;

		public ImageLoader HeaderImage;

		public ListView listView;

		string _chestId;

		protected override void Start()
		{
			base.Start();

			exitButton.onClick.AddListener(OnExit);
			closeButton.onClick.AddListener(OnExit);
            closeButton.text = Game.instance.text.GetText("close", true, true, false);
        }

		void OnExit()
		{
			WindowManager.instance.RemoveCurrentFullScreenWindow();
            // Unsubscribing here keeps a reply that arrives after the window closes from refilling
            // the list.
            Game.instance.serverEventDispatcher.RemoveListener<GetChestChancesEvent>(OnGetChestChancesEvent);
			listView.DeleteAll();
		}

		public void SetChest(string chestId)
		{
			_chestId = chestId;

			Debug.Log("SetChest: " + chestId);

			Game.instance.ServerSend("command", "GetChestChances", "itemUid", chestId);

			// The listener stays registered until OnExit removes it.
			Game.instance.serverEventDispatcher.AddListener<GetChestChancesEvent>(OnGetChestChancesEvent);

			ItemData chest = Game.instance.data.FindItem(chestId);
			HeaderImage.LoadAsync(chestId);

			titleText.text = chest.name;
			subtitleText.text = Game.instance.text.GetText("droprates", true, true, false);
		}

        void OnGetChestChancesEvent(object sender, NetworkEventDispatcher.EventArgs e)
        {
            GetChestChancesEvent resp = e.evt as GetChestChancesEvent;

            Debug.Log("DetailLootDropRateControl.OnGetChestChancesEvent received! " + (resp.content != null ? resp.content.Count.ToString() : "null"));

            List<DetailLootDropRowControl.ItemDropChance> items = new List<DetailLootDropRowControl.ItemDropChance>();

            for (int i = 0; i < resp.content.Count; ++i)
            {
                // Each entry must be a dictionary holding the keys that the ItemDropChance
                // constructor reads.
                Dictionary<string, object> contentItem = (Dictionary<string, object>)resp.content[i];
                items.Add(new DetailLootDropRowControl.ItemDropChance(_chestId, contentItem));
            }

            AddItemsToList(items);
        }

		public void SetRoulette()
		{
			HeaderImage.LoadAsync("icon_roulette");

			titleText.text = Game.instance.text.GetText("roulette_room", true, true, false);
			subtitleText.text = Game.instance.text.GetText("droprates", true, true, false);

			Dictionary<RouletteLevelData.Item.Type, long> weights = new Dictionary<RouletteLevelData.Item.Type, long>();
			long totalWeight = 0;

			for (int i = 0; i < Game.instance.user.Roulette.Items.Count; ++i)
			{
				RouletteItemData rouletteItemData = Game.instance.user.Roulette.Items[i];
				Debug.Log("rouletteItemData.type: " + rouletteItemData.type);
				totalWeight += rouletteItemData.weight;

				if (weights.ContainsKey(rouletteItemData.type))
				{
					weights[rouletteItemData.type] = weights[rouletteItemData.type] + rouletteItemData.weight;
				}
				else
				{
					weights.Add(rouletteItemData.type, rouletteItemData.weight);
				}
			}

			List<DetailLootDropRowControl.ItemDropChance> items = new List<DetailLootDropRowControl.ItemDropChance>();
			foreach (var pair in weights)
			{
				DetailLootDropRowControl.ItemDropChance dp = new DetailLootDropRowControl.ItemDropChance();
				// Builds type names such as "goldAggregate" from the lowercased enum name, to
				// match the aggregate cases in DetailLootDropRowControl's switch.
				dp.Type = pair.Key.ToString().ToLower() + "Aggregate";
				// Example: gold weights 2 and 1 plus a key weight of 1 give totalWeight 4, so gold
				// gets 0.75 and key gets 0.25.
				dp.Chance = (float)pair.Value / (float)totalWeight;
				items.Add(dp);
			}

			AddItemsToList(items);
		}

		void AddItemsToList(List<DetailLootDropRowControl.ItemDropChance> items)
		{
			// Clears earlier rows so a second call replaces the list instead of appending to it.
			listView.DeleteAll();

			int totalNum = 0;
			DetailLootDropRowControl.ItemDropChance itemDropToAdjust = null;
			int itemDropToAdjustChance = 0;
			for (int i = 0; i < items.Count; ++i)
			{
				DetailLootDropRowControl.ItemDropChance itemDrop = items[i];
				// Scales to tenths of a percent, e.g. 0.1234 becomes 123.4 and rounds to 123.
				itemDrop.ChanceInt = Mathf.RoundToInt(itemDrop.Chance * 1000);

				// The strict comparison keeps the first of several equally large rows, and a row
				// at 0 is never picked.
				if(itemDrop.ChanceInt > itemDropToAdjustChance)
				{
					itemDropToAdjust = itemDrop;
					itemDropToAdjustChance = itemDrop.ChanceInt;
				}

				totalNum += itemDrop.ChanceInt;
			}

			// Rounding can leave the total short. For example, three chances of 1/3 give 333 each,
			// a total of 999 and a diff of 1, so the first row becomes 334. A positive diff is the
			// only case adjusted, so a total that rounds above 1000 stays above it.
			int diff = 1000 - totalNum;
			if(diff > 0 && itemDropToAdjust != null)
			{
				itemDropToAdjust.ChanceInt += diff;
			}
 
			Debug.Log("total: " + totalNum + " diff: " + diff);
			// Orders rows from highest to lowest ChanceInt; List.Sort is not stable, so tied rows
			// may swap.
			items.Sort(DetailLootDropRowControl.ItemDropChance.SortByChanceInt);

			for(int i = 0; i < items.Count; ++i)
			{
				listView.AddItem(items[i]);
			}
		}
	}
}
