/*
 * Shows a single parsed season reward: an image picked by reward type and, for most types, a
 * quantity label with an "x" prefix. The data must be an Info that wraps a PvpReward. Each refresh
 * hides the blueprint overlay, then the type switch loads the image, sets the label and renames
 * the game object from the type, uid and quantity.
 */
using System;
using TMPro;

namespace Bellanor
{
	public class PvpSeasonRewardItemControl : ObjectControl
	{
		public ImageLoader rewardImage;
		public ImageLoader blueprintImage;
		public TextMeshProUGUI rewardQuantity;

		/// <summary>
		/// Null when no data is set; UpdateReward reads it without a check, so data must be
		/// assigned before a refresh.
		/// </summary>
		private PvpReward reward
		{
			get
			{
				if (data != null)
				{
					return (data as Info).reward;
				}
				return null;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		protected override void OnUpdateUI()
		{
			UpdateReward();
		}

		private void UpdateReward()
		{
			// The overlay is hidden first, so a reused control that showed a recipe does not keep
			// it.
			blueprintImage.gameObject.SetActive(false);

			// Types without a case, such as None and Module, leave the image, label and name
			// unchanged.
			switch (reward.type)
            {
                case PvpReward.Type.Gold:
                    {
                        this.rewardQuantity.text = "x" + reward.quantity.ToString();
                        this.rewardImage.LoadAsync("icon_coin");
                        // Object names take the form Type_quantity, e.g. Gold_500; the item,
                        // recipe and icon cases add the uid in the middle.
                        this.name = reward.type + "_" + reward.quantity;
                        break;
                    }
                case PvpReward.Type.Gems:
                    {
                        this.rewardImage.LoadAsync("icon_gem");
                        this.rewardQuantity.text = "x" + reward.quantity.ToString();
                        this.name = reward.type + "_" + reward.quantity;
                        break;
                    }
                case PvpReward.Type.BPF:
                    {
                        this.rewardImage.LoadAsync("fragment.$ns");
                        this.rewardQuantity.text = "x" + reward.quantity.ToString();
                        this.name = reward.type + "_" + reward.quantity;
                        break;
                    }
                case PvpReward.Type.Charm:
					{
                        this.rewardImage.LoadAsync(reward.uid);
                        this.rewardQuantity.text = "x" + reward.quantity.ToString();
                        this.name = reward.type + "_" + reward.quantity;
                        break;
                    }
                case PvpReward.Type.Item:
                    {
                        this.rewardImage.LoadAsync(reward.uid);
                        this.rewardQuantity.text = "x" + reward.quantity.ToString();
                        this.name = reward.type + "_" + reward.uid + "_" + reward.quantity;
                        break;
                    }
                case PvpReward.Type.Recipe:
                    {
                        this.rewardImage.LoadAsync(reward.uid);
                        // Recipes show the item image with a blueprint overlay and hide the
                        // quantity label.
                        this.blueprintImage.gameObject.SetActive(true);
                        this.blueprintImage.LoadAsync("recipe_small");
                        this.rewardQuantity.gameObject.SetActive(false);
                        this.name = reward.type + "_" + reward.uid + "_" + reward.quantity;

                        break;
                    }
                case PvpReward.Type.Icon:
                    {
                        this.rewardImage.LoadAsync(reward.uid);
                        // Icons show no quantity.
                        this.rewardQuantity.text = string.Empty;
                        this.name = reward.type + "_" + reward.uid + "_" + reward.quantity;
                        break;
                    }
			}
		}

		public class Info
		{
			public PvpReward reward;

			public Info(PvpReward reward)
			{
				this.reward = reward;
			}
		}
	}
}
