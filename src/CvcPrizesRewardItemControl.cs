/*
 * Shows a single cvc reward from an Info wrapper. The reward type decides which icon is loaded,
 * whether a quantity or a blueprint overlay is shown, and what the GameObject is renamed to.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class CvcPrizesRewardItemControl : ObjectControl
	{
		public class Info
		{
			public CvcRewardData reward;

			public Info(CvcRewardData reward)
			{
				this.reward = reward;
			}
		}

		public ImageLoader rewardImage;
		public ImageLoader blueprintImage;
		public TextMeshProUGUI rewardQuantity;

		private CvcRewardData reward
		{
			// data is expected to hold an Info. The property returns null only when data itself is
			// null.
			get { return data != null ? (data as Info).reward : null; }
		}

		protected override void OnDataChanged(object oldValue, object newValue)
		{
			base.OnDataChanged(oldValue, newValue);


		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		protected override void OnUpdateUI()
		{
			UpdateReward(reward);
		}

		private void UpdateReward(CvcRewardData rData)
		{
			// The quantity and overlay defaults are restored on every refresh, so a control that
			// showed a Recipe earlier displays another type correctly.
			blueprintImage.gameObject.SetActive(false);
			rewardQuantity.gameObject.SetActive(true);
			switch (rData.type)
			{
				case CvcRewardData.Type.Gold:
					rewardQuantity.text = "x" + reward.quantity.ToString();
					rewardImage.LoadAsync("icon_coin");
					// Setting name renames the GameObject, for example a Gold reward of 50 becomes
					// "Gold_50".
					name = rData.type.ToString() + "_" + reward.quantity;
					break;
				case CvcRewardData.Type.Gems:
					rewardImage.LoadAsync("icon_gem");
					rewardQuantity.text = "x" + reward.quantity.ToString();
					name = rData.type.ToString() + "_" + reward.quantity;
					break;
				case CvcRewardData.Type.BPF:
					rewardImage.LoadAsync("fragment.$ns");
					rewardQuantity.text = "x" + reward.quantity.ToString();
					name = rData.type.ToString() + "_" + reward.quantity;
					break;
				case CvcRewardData.Type.Charm:
					// Charms, items and recipes load their icon by the reward's uid instead of a
					// fixed sprite.
					rewardImage.LoadAsync(rData.uid);
					rewardQuantity.text = "x" + reward.quantity.ToString();
					name = rData.type.ToString() + "_" + reward.quantity;
					break;
				case CvcRewardData.Type.Item:
					rewardImage.LoadAsync(rData.uid);
					rewardQuantity.text = "x" + reward.quantity.ToString();
					// Item and recipe names add the uid, giving a form like "Item_<uid>_3".
					name = rData.type.ToString() + "_" + rData.uid + "_" + reward.quantity;
					break;
				// Recipes hide the quantity and show the recipe_small blueprint overlay on top of
				// the icon.
				case CvcRewardData.Type.Recipe:
					rewardImage.LoadAsync(rData.uid);
					blueprintImage.gameObject.SetActive(true);
					blueprintImage.LoadAsync("recipe_small");
					rewardQuantity.gameObject.SetActive(false);
					name = rData.type.ToString() + "_" + rData.uid + "_" + reward.quantity;
					break;
			}
		}
	}
}
