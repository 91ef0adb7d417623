/*
 * Holds one bulk-order row read from a binary stream and turns its packed text fields into typed
 * requirement and reward lists. DeSerialize must run first to fill the raw strings. Build then
 * parses item1–item3 into three BulkRequirementData and reward1–reward3 into three BulkRewardData.
 * Each Build call replaces both lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Bellanor
{
	public class BulkData 
	{
		public List<BulkRequirementData> requirements;
		public List<BulkRewardData> rewards;
		public string uid;
		public string family;
		public int index;
		public int level;
		public string item1;
		public string item2;
		public string item3;
		public string reward1;
		public string reward2;
		public string reward3;
		
		/// <summary>
		/// Requirement strings use the form uid:quality,quantity, so "sword:2,5" gives uid sword,
		/// quality 2 and quantity 5. A null string or one missing a part throws, because every
		/// piece is indexed without checks.
		/// </summary>
		public void Build()
		{
			requirements = new List<BulkRequirementData>();
			rewards = new List<BulkRewardData>();

			string[] items = new string[] { item1, item2, item3 };
			string[] itemRewards = new string[] { reward1, reward2, reward3 };

			foreach (string item in items)
			{
				string[] iArray = item.Split(':');

				BulkRequirementData requirementData = new BulkRequirementData();
				requirementData.uid = iArray[0];
				string[] iArray2 = iArray[1].Split(',');
				requirementData.quality = Convert.ToInt64(iArray2[0]);
				requirementData.quantity = Convert.ToInt64(iArray2[1]);

				requirements.Add(requirementData);
			}

			foreach (string itemReward in itemRewards)
			{
				string[] rArray = itemReward.Split(':');

				BulkRewardData rewardData = new BulkRewardData();

				// A reward with exactly one colon is an item in the same uid:quality,quantity
				// form. Anything else is read as kind,amount, where only "gems" selects Gems and
				// every other kind falls back to Gold; quality stays 0 for these.
				if (rArray.Length == 2)
				{
					rewardData.type = BulkRewardData.Type.Item;
					rewardData.uid = rArray[0];
					string[] rArray2 = rArray[1].Split(',');
					rewardData.quality = Convert.ToInt64(rArray2[0]);
					rewardData.quantity = Convert.ToInt64(rArray2[1]);
				}
				else
				{
					rArray = itemReward.Split(',');
					if (rArray[0] == "gems")
					{
						rewardData.type = BulkRewardData.Type.Gems;
					}
					else
					{
						rewardData.type = BulkRewardData.Type.Gold;
					}
					rewardData.quantity = Convert.ToInt64(rArray[1]);
				}

				rewards.Add(rewardData);
			}
		}
		
		/// <summary>
		/// Field order must match the writer exactly; index and level are stored as unsigned 16-bit
		/// values.
		/// </summary>
		public void DeSerialize(BinaryReader reader)
		{
			uid = reader.ReadString();
			family = reader.ReadString();
			index = reader.ReadUInt16();
			level = reader.ReadUInt16();
			item1 = reader.ReadString();
			item2 = reader.ReadString();
			item3 = reader.ReadString();
			reward1 = reader.ReadString();
			reward2 = reader.ReadString();
			reward3 = reader.ReadString();
		}
	}

	public class BulkRequirementData
	{
		public string uid;
		public long quality;
		public long quantity;
	}

	public class BulkRewardData
	{
		public enum Type
		{
			Gold = 0,
			Gems,
			Item
		}

		public Type type;
		public string uid;
		public long quality;
		public long quantity;
	}
}
