/*
 * Holds one adventure row with forty packed reward strings, a packed bonus list and text lookups,
 * read from a binary stream and parsed into typed lists. DeSerialize must run before Build. Build
 * fills rewards with exactly forty parsed entries and bonuses with one entry per uid:multiplier
 * pair. The display text properties call the game's text service on each access, and FindPveBonus
 * searches the parsed bonuses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Bellanor
{
	public class PveData 
	{
		public List<PveRewardData> rewards;
		public List<PveBonusData> bonuses;
		
		public string uid;
		public string loot;
		public string bulkIcon;
		public string adventure;
		public string bonus;
		public string reward1;
		public string reward2;
		public string reward3;
		public string reward4;
		public string reward5;
		public string reward6;
		public string reward7;
		public string reward8;
		public string reward9;
		public string reward10;
		public string reward11;
		public string reward12;
		public string reward13;
		public string reward14;
		public string reward15;
		public string reward16;
		public string reward17;
		public string reward18;
		public string reward19;
		public string reward20;
		public string reward21;
		public string reward22;
		public string reward23;
		public string reward24;
		public string reward25;
		public string reward26;
		public string reward27;
		public string reward28;
		public string reward29;
		public string reward30;
		public string reward31;
		public string reward32;
		public string reward33;
		public string reward34;
		public string reward35;
		public string reward36;
		public string reward37;
		public string reward38;
		public string reward39;
		public string reward40;
		public string hash;

		public string name { get { return Game.instance.text.GetPveText(this); } }
		public string lootName { get { return Game.instance.text.GetPveLoot(this); } }
		public string description { get { return Game.instance.text.GetPveDescription(this); } }
		public string enemy { get { return Game.instance.text.GetPveEnemy(this); } }

		/// <summary>
		/// SingleOrDefault returns null when no bonus matches and throws when a uid appears more
		/// than once, so bonus uids must be unique; Build must have run first.
		/// </summary>
		public PveBonusData FindPveBonus(string uid)
        {
            return bonuses.SingleOrDefault(x => x.uid == uid);
        }

		public void Build()
		{
			rewards = new List<PveRewardData>();
			string[] r = new string[] { reward1, reward2, reward3, reward4, reward5, reward6, reward7, reward8, reward9, reward10, reward11, reward12, reward13, reward14, reward15, reward16, reward17, reward18, reward19, reward20, reward21, reward22, reward23, reward24, reward25, reward26, reward27, reward28, reward29, reward30, reward31, reward32, reward33, reward34, reward35, reward36, reward37, reward38, reward39, reward40 };

			foreach (string reward in r)
			{
				rewards.Add(ParseReward(reward));
			}

			bonuses = new List<PveBonusData>();
			// Bonus text is a comma list of uid:multiplier pairs, so "a:1.5,b:2" gives two entries
			// with multipliers 1.5 and 2. Pieces without a colon are skipped.
			string[] bonusArray = bonus.Split(',');
			foreach (string b in bonusArray)
			{
				string[] str = b.Split(':');
				if (str.Length < 2)
					continue;
				// The invariant culture keeps the decimal point from depending on the device
				// locale.
				bonuses.Add(new PveBonusData{ uid = str[0], rewardMultiplier = Convert.ToSingle(str[1], CultureInfo.InvariantCulture)});
			}
		}

		/// <summary>
		/// All three formats are checked in turn, and a later match overwrites fields set by an
		/// earlier one. For example, "r|gems,10" first gets quantity 10 from the comma pass, then
		/// becomes a Recipe with uid r and a Gems alt of 10. With no match, the type stays at its
		/// default, Gems, with zero quantity.
		/// </summary>
		private PveRewardData ParseReward(string reward)
		{
			string[] rArray = reward.Split(':');

			PveRewardData rewardData = new PveRewardData();
			if (rArray.Length == 2)
			{
				rewardData.type = PveRewardData.Type.Item;
				rewardData.uid = rArray[0];
				string[] rArray2 = rArray[1].Split(',');
				rewardData.quality = Convert.ToInt64(rArray2[0]);
				rewardData.quantity = Convert.ToInt64(rArray2[1]);
			}

			// An item string also splits into two parts on ',', so its quantity is parsed again
			// from the part after the comma, giving the same value.
			rArray = reward.Split(',');
			if (rArray.Length == 2)
			{
				if (rArray[0] == "gems")
				{
					rewardData.type = PveRewardData.Type.Gems;
				}
                else if (rArray[0] == "bpf")
                {
                    rewardData.type = PveRewardData.Type.BPF;
                }
				else if (rArray[0] == "gold")
				{
					rewardData.type = PveRewardData.Type.Gold;
				}
				else if (rArray[0].Contains("charm"))
				{
					rewardData.uid = rArray[0];
					rewardData.type = PveRewardData.Type.Charm;
				}
				rewardData.quantity = Convert.ToInt64(rArray[1]);
			}

			rArray = reward.Split('|');
			if (rArray.Length == 2)
			{
				rewardData.type = PveRewardData.Type.Recipe;
				rewardData.uid = rArray[0];
				rewardData.alt = ParseReward(rArray[1]);
			}

			return rewardData;
		}

		/// <summary>
		/// Read order must match the writer: uid, loot, bulkIcon, adventure, bonus, the forty
		/// rewards, then hash.
		/// </summary>
		public void DeSerialize(BinaryReader reader)
		{
			uid = reader.ReadString();
			loot = reader.ReadString();
			bulkIcon = reader.ReadString();
			adventure = reader.ReadString();
			bonus = reader.ReadString();
			reward1 = reader.ReadString();
			reward2 = reader.ReadString();
			reward3 = reader.ReadString();
			reward4 = reader.ReadString();
			reward5 = reader.ReadString();
			reward6 = reader.ReadString();
			reward7 = reader.ReadString();
			reward8 = reader.ReadString();
			reward9 = reader.ReadString();
			reward10 = reader.ReadString();
			reward11 = reader.ReadString();
			reward12 = reader.ReadString();
			reward13 = reader.ReadString();
			reward14 = reader.ReadString();
			reward15 = reader.ReadString();
			reward16 = reader.ReadString();
			reward17 = reader.ReadString();
			reward18 = reader.ReadString();
			reward19 = reader.ReadString();
			reward20 = reader.ReadString();
			reward21 = reader.ReadString();
			reward22 = reader.ReadString();
			reward23 = reader.ReadString();
			reward24 = reader.ReadString();
			reward25 = reader.ReadString();
			reward26 = reader.ReadString();
			reward27 = reader.ReadString();
			reward28 = reader.ReadString();
			reward29 = reader.ReadString();
			reward30 = reader.ReadString();
			reward31 = reader.ReadString();
			reward32 = reader.ReadString();
			reward33 = reader.ReadString();
			reward34 = reader.ReadString();
			reward35 = reader.ReadString();
			reward36 = reader.ReadString();
			reward37 = reader.ReadString();
			reward38 = reader.ReadString();
			reward39 = reader.ReadString();
			reward40 = reader.ReadString();
			hash = reader.ReadString();
		}
	}

	/// <summary>
	/// Parsed adventure reward; ParseReward sets quality only for items and alt only for recipes.
	/// </summary>
	public class PveRewardData
	{
		public enum Type
		{
			Gems = 0,
			Gold,
			Item,
			Recipe,
            Charm,
            BPF,
            Module
        }
		
		public Type type;
		public string uid;
		public long quality;
		public long quantity;
		public PveRewardData alt;
	}

	/// <summary>
	/// One reward multiplier keyed by uid, parsed from the bonus field in PveData.Build.
	/// </summary>
	public class PveBonusData
	{
		public string uid;
		public float rewardMultiplier;
	}
}
