/*
 * Rebuilds the PvE rewards list on every UI update. Old rows are destroyed first. Then each tier
 * gets one text row cloned from rowPrefab, showing its cap and reward and tinted by whether the
 * city's pveItem count meets that cap. Item and recipe rewards also get a small ItemControl
 * attached under the row. GetRewardText is static and needs no instance.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The rewards tab of the city PvE (data: PveInfo): one row per tier with the items the city
	/// must gather for it and its reward (gems, gold, or an item shown as an ItemControl); tiers
	/// reached are marked done.
	/// </summary>
	public class PveRewardsControl : ObjectControl {
		public RectTransform rowsContent;
		public TextMeshProUGUI rowPrefab;
		public ItemControl itemPrefab;
		public Material reachedMaterial;
		public Material normalMaterial;

		private readonly List<TextMeshProUGUI> _rows = new List<TextMeshProUGUI>();

		public static string GetRewardText(PveRewardData reward) {
			switch (reward.type) {
				case PveRewardData.Type.Gems:
					// Gems and gold show as a comma-grouped amount followed by a localized word.
					// Every other type shows the item name followed by "x" and the quantity.
					return string.Format("{0} {1}", Utils.FormatNumber(reward.quantity, ','), Game.instance.text.GetText("roulette_gems"));
				case PveRewardData.Type.Gold:
					return string.Format("{0} {1}", Utils.FormatNumber(reward.quantity, ','), Game.instance.text.GetText("roulette_gold"));
				default:
					return string.Format("{0} x{1}", Utils.FormatTitle(Game.instance.text.GetItemNameByUid(reward.uid), false), reward.quantity);
			}
		}

		protected override void OnUpdateUI() {
			PveInfo info = data as PveInfo;
			// Rows from the previous update are destroyed first, so repeated updates do not stack
			// duplicates. The null check skips rows that are already gone.
			foreach (TextMeshProUGUI row in _rows) {
				if (row != null) {
					Destroy(row.gameObject);
				}
			}
			_rows.Clear();
			if (info == null || info.pveData == null) {
				return;
			}

			long gathered = (long)info.city.pveItem;
			List<PveLevelData> levels = info.pveLevels;
			List<PveRewardData> rewards = info.pveData.rewards;
			// Shows only as many tiers as both lists cover; with 5 levels and 3 rewards, 3 rows
			// appear.
			for (int tier = 0; tier < levels.Count && tier < rewards.Count; tier++) {
				PveRewardData reward = rewards[tier];
				// Example: a cap of 1000 with 1000 gathered counts as reached, while 999 does not.
				bool reached = gathered >= levels[tier].cap;

				TextMeshProUGUI row = Instantiate(rowPrefab) as TextMeshProUGUI;
				row.transform.SetParent(rowsContent, false);
				row.gameObject.SetActive(true);
				row.name = "tier" + (tier + 1);
				row.text = string.Format("{0} {1} ({2}): {3}", Game.instance.text.GetText("tier", true), tier + 1, Utils.FormatNumber(levels[tier].cap, ','), GetRewardText(reward));
				row.fontSharedMaterial = reached ? reachedMaterial : normalMaterial;
				_rows.Add(row);

				if (reward.type == PveRewardData.Type.Item || reward.type == PveRewardData.Type.Recipe) {
					ItemData itemData = Game.instance.data.FindItem(reward.uid);
					if (itemData != null) {
						ItemControl item = Control.Clone<ItemControl>(itemPrefab, false);
						// A recipe reward uses the same item icon drawn as a blueprint. A uid
						// missing from the item data gets only the text row, with no icon.
						item.isBlueprint = reward.type == PveRewardData.Type.Recipe;
						item.quality = (int)reward.quality;
						item.data = itemData;
						item.SetParent(row.rectTransform);
						item.size = ItemControl.Size.Small;
					}
				}
			}
		}
	}
}
