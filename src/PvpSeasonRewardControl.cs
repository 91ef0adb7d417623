/*
 * Shows one bracket of the season rewards: the rank range it covers and an item for each reward.
 * The data is a RewardData that pairs a rewards entry with the last rank of the previous bracket.
 * OnUpdateUI gathers the gem amount and the reward strings, writes the range and recreates one
 * item control per non-empty string. ParseReward turns each string into a typed PvpReward based on
 * its separators.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Bellanor;
using UnityEngine.Events;

using TMPro;

namespace Bellanor
{
	public class PvpSeasonRewardControl : SelectableObjectControl
	{
        public TextMeshProUGUI ranksText;
		public TextMeshProUGUI rangeText;

		public PvpSeasonRewardItemControl rewardItemPrefab;

		public ListView listView;
		public List<string> rewardsList;
		public RectTransform control;

		private PvPSeasonRewards2 rewards
		{
			get
			{
				if (data != null)
				{
					return (data as RewardData).rewardData;
				}
				return null;
			}
		}

		private int previousRank
		{
			get
			{
				if (data != null)
				{
					return (data as RewardData).previousRank;
				}
				return 0;
			}
		}

		protected override void Start()
		{
		    this.ranksText.text = Game.instance.data.GetText("rank") + ".";
		}
		protected override void OnUpdateUI()
		{
			if (rewards == null)
				return;

			// The list is reused across refreshes, so it is cleared rather than appended to.
			if (rewardsList == null)
			{
				rewardsList = new List<string>();
			}
			else
			{
				rewardsList.Clear();
			}

			if (rewards.gems > 0)
			{
				// Gems are encoded in the "name,amount" form that ParseReward reads.
				rewardsList.Add("gems," + rewards.gems);
			}
			rewardsList.Add(rewards.reward1);
			rewardsList.Add(rewards.reward2);
			rewardsList.Add(rewards.reward3);
			rewardsList.Add(rewards.reward4);
			rewardsList.Add(rewards.iconName);

			// A diff below 2 means the bracket covers a single rank, e.g. previous 3 and rank 4
			// shows "4", while previous 3 and rank 10 shows "4 - 10".
			int diff = rewards.rank - previousRank;
			if (diff < 2)
			{
				this.rangeText.text = rewards.rank.ToString();
			}
			else
			{
				this.rangeText.text = string.Format("{0} - {1}", previousRank + 1, rewards.rank);

			}

			foreach(Transform child in this.control.transform)
            {
                Destroy(child.gameObject);
            }

			foreach(var rew in rewardsList)
			{
				// Null or empty reward slots are skipped, so brackets with fewer rewards show
				// fewer items.
				if (rew == null || rew.Equals(string.Empty))
					continue;
				
				PvpSeasonRewardItemControl clone = Clone<PvpSeasonRewardItemControl>(rewardItemPrefab);
				clone.transform.SetParent(control);
				clone.transform.localScale = Vector3.one;
				clone.data = new PvpSeasonRewardItemControl.Info(ParseReward(rew));
			}
		}

		public static PvpReward ParseReward(string reward)
		{
			// The checks run in turn, and later matches overwrite earlier ones:
			// "uid:quality,quantity" is an item, "kind,amount" is gems, bpf, gold or a charm,
			// "module_x" or "recipe_x" names a module or recipe, and a string whose first
			// underscore part contains icon becomes an icon.
			string[] itemReward = reward.Split(':');

			PvpReward pvpReward = new PvpReward();

			// Example: "sword:3,1" gives an item with uid sword, quality 3 and quantity 1; it also
			// splits into two on ',' and returns from the final else below.
			if (itemReward.Length == 2)
			{
				//item
				pvpReward.type = PvpReward.Type.Item;
				pvpReward.uid = itemReward[0];
				string[] qq = itemReward[1].Split(',');
				pvpReward.quality = Convert.ToInt64(qq[0]);
				pvpReward.quantity = Convert.ToInt64(qq[1]);
			}

			string[] nonItemRew = reward.Split(',');
			if (nonItemRew.Length == 2)
			{

				if (nonItemRew[0] == "gems")
				{
					pvpReward.type = PvpReward.Type.Gems;
				}
				else if (nonItemRew[0] == "bpf")
				{
					pvpReward.type = PvpReward.Type.BPF;
				}
				else if (nonItemRew[0] == "gold")
				{
					pvpReward.type = PvpReward.Type.Gold;
				}
				else if(nonItemRew[0].Contains("charm"))
				{
					pvpReward.uid = nonItemRew[0];
					pvpReward.type = PvpReward.Type.Charm;
				}
				else
				{
					// Unknown prefix: returns what has been set so far, which keeps an item parsed
					// above or leaves the type as None.
					return pvpReward;
				}

				// The quantity comes from the second part, e.g. "gold,500" gives 500.
				pvpReward.quantity = Convert.ToInt64(nonItemRew[1]);
			}

			string[] items = reward.Split('_');
			if (items.Length == 2)
			{
				if (items[0] == "module")
				{
					pvpReward.type = PvpReward.Type.Module;
					pvpReward.uid = items[1];
				}
				else if (items[0] == "recipe")
				{
					pvpReward.type = PvpReward.Type.Recipe;
					pvpReward.uid = items[1];
				}
			}

			//icon
			if (items.Length >= 1 && items[0].Contains("icon"))
			{
				pvpReward.uid = reward;
				pvpReward.type = PvpReward.Type.Icon;
			}

			return pvpReward;
		}

		public class RewardData
		{
			public int previousRank;
			public PvPSeasonRewards2 rewardData;

			public RewardData(int previousRank, PvPSeasonRewards2 rewards)
			{
				this.rewardData = rewards;
				this.previousRank = previousRank;
			}
		}
	}

	public class PvpReward
	{
		public enum Type
		{
			/// <summary>
			/// The default that stays when no format matched.
			/// </summary>
			None,
			Gems,
			Gold,
			Item,
			BPF,
			Recipe,
			Module,
			Charm,
			Icon
		}

		public Type type;
		public string uid;
		public long quality;
		public long quantity;
	}
}
