/*
 * Renders one row of the drop-rate list. It maps ItemDropChance.Type to a localized label and an
 * icon key, then prints ChanceInt, in tenths of a percent, as a percentage with one decimal.
 * ItemDropChance rows come either from a server dictionary through the two-argument constructor
 * or, for the roulette, from the parameterless one. In both cases ChanceInt is set by
 * DetailLootDropRateControl before the rows are added to the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class DetailLootDropRowControl : SelectableObjectControl
	{
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI chanceText;

		public ImageLoader Icon;

		protected override void OnUpdateUI()
		{
			ItemDropChance itemDropChance = ItemDropChanceData;

			// The data cast yields null for anything that is not an ItemDropChance, and then the
			// row is left unchanged.
			if (ItemDropChanceData != null)
			{
				string name = string.Empty;
				string icon = string.Empty;

				switch (itemDropChance.Type)
				{
				case "recipe":
				case "item":
					// Recipe and item rows look the item up by Uid and read like "2x Title q:3";
					// they set no icon.
					ItemData item = Game.instance.data.FindItem(itemDropChance.Uid);
					name = string.Format("{0}x {1} q:{2}", itemDropChance.Quantity, Utils.FormatTitle(Game.instance.text.GetText(item.name, true, true, false), false), itemDropChance.Quality);
					break;
				case "gold":
				case "goldAggregate":
					name = Game.instance.text.GetText("gold", true, true, false);
					icon = "icon_coin";
					break;

				case "key":
				case "keyAggregate":
					name = Game.instance.text.GetText("streak_keys", true, true, false);
					icon = "icon_key_chest_wood";
					break;

				case "spin":
				case "spinAggregate":
					name = Game.instance.text.GetText("roulette_spins", true, true, false);
					icon = "icon_free_spin";
					break;

				case "gems":
				case "gemsAggregate":
					name = Game.instance.text.GetText("gems_iap", true, true, false);
					icon = "icon_gem";
					break;

				case "bpf":
				case "bpfAggregate":
					name = Game.instance.text.GetText("roulette_bpf", true, true, false);
					icon = "fragment.$ns";
					break;

				case "si":
				case "siAggregate":
				// specialAggregate shares the artifact label and icon with si.
				case "specialAggregate":
					name = Game.instance.text.GetText("droprates_artifact", true, true, false);
					icon = "level_artifacts";
					break;

				case "recipeAggregate":
					name = Game.instance.text.GetText("blueprint", true, true, false);
					icon = "recipe";
					break;

				case "rareAggregate":
					// The chest id "chest_primal" selects its own label key, and every other chest
					// uses the generic one.
					if(itemDropChance.ChestId == "chest_primal")
					{
						name = Game.instance.text.GetText("droprates_primalchest_epic_mythical_ability", true, true, false);
					}
					else
					{
						name = Game.instance.text.GetText("droprates_chest_flawless_mythical_withability", true, true, false);
					}
					icon = "items_great";
					break;

				case "qualityAggregate":
					if(itemDropChance.ChestId == "chest_primal")
					{
						name = Game.instance.text.GetText("droprates_primalchest_epic_mythical_noability", true, true, false);
					}
					else
					{
						name = Game.instance.text.GetText("droprates_chest_flawless_mythical_noability", true, true, false);
					}
					icon = "items_common";
					break;

				case "itemAggregate":
					name = Game.instance.text.GetText("streak_items", true, true, false);
					icon = "level_items";
					break;

				case "charm":
				case "charmAggregate":
					name = Game.instance.text.GetText("charms", true, true, false);
					icon = "charm2";
					break;
				default:
					// Any unmatched type is used directly as the text key, and its icon stays
					// empty.
					name = Game.instance.text.GetText(itemDropChance.Type.ToString(), true, true, false);
					break;
				}
				

				nameText.text = name;

				Icon.LoadAsync(icon);

				// Splits tenths of a percent into whole and decimal digits, e.g. 257 gives 25 and
				// 7, shown as "25.7%"; 1000 shows "100.0%".
				int intPart = itemDropChance.ChanceInt / 10;
				int fracPart = itemDropChance.ChanceInt - (intPart * 10);
				chanceText.text = string.Format("{0}.{1}%", intPart, fracPart);
			}
		}

		public ItemDropChance ItemDropChanceData
		{
			get { return data as Bellanor.DetailLootDropRowControl.ItemDropChance; }
		}

		public class ItemDropChance
		{
			public string Uid;
			public string Type;
			public int Quantity;
            public float Chance;
            public int Quality;
			public int ChanceInt;

			public ItemDropChance()
			{
			}

			/// <summary>
			/// Reads a server entry. "uid" and "type" default to empty, "c" (quantity) defaults to
			/// 1 and "q" (quality) defaults to 0. "w" has no default, so an entry without it throws
			/// KeyNotFoundException.
			/// </summary>
			public ItemDropChance(string chestId, Dictionary<string, object> contentItem)
			{
				ChestId = chestId;
				Uid = contentItem.ContainsKey("uid") ? contentItem["uid"].ToString() : string.Empty;
				Type = contentItem.ContainsKey("type") ? contentItem["type"].ToString() : string.Empty;
				Quantity = contentItem.ContainsKey("c") ? int.Parse(contentItem["c"].ToString()) : 1;
				Chance = float.Parse(contentItem["w"].ToString());
                Quality = contentItem.ContainsKey("q") ? int.Parse(contentItem["q"].ToString()) : 0;
			}

			/// <summary>
			/// Only the dictionary constructor sets this, so roulette rows keep it null and never
			/// match "chest_primal".
			/// </summary>
			public string ChestId { get; private set; }

			/// <summary>
			/// Comparator for descending order: the higher ChanceInt sorts first.
			/// </summary>
			public static int SortByChanceInt(ItemDropChance a, ItemDropChance b)
			{
				if (a.ChanceInt > b.ChanceInt)
				{
					return -1;
				}

				if (b.ChanceInt > a.ChanceInt)
				{
					return 1;
				}

				return 0;
			}
		}
	}
}
