using System;

namespace Bellanor
{
	/// <summary>
	/// The reward of a story quest, parsed from the quest's reward text: "uid:quality,quantity"
	/// an item, "gold,N" or "gems,N", and "uid|alt" a recipe (alt being what a known recipe gives).
	/// </summary>
	public class QuestRewardData
	{
		public enum Type
		{
			None = 0,
			Gold = 1,
			Gems = 2,
			Item = 3,
			Recipe = 4
		}

		public string uid;
		public Type type;
		public long qty;
		public long quality;

		public QuestRewardData() { }

		public static QuestRewardData Parse(string reward)
		{
			QuestRewardData data = new QuestRewardData();
			data.type = Type.None;
			data.uid = string.Empty;
			if (string.IsNullOrEmpty(reward))
				return data;

			string[] recipe = reward.Split('|');
			if (recipe.Length == 2)
			{
				data.type = Type.Recipe;
				data.uid = recipe[0];
				data.qty = 1;
				return data;
			}

			string[] item = reward.Split(':');
			if (item.Length == 2)
			{
				string[] values = item[1].Split(',');
				data.type = Type.Item;
				data.uid = item[0];
				data.quality = Convert.ToInt64(values[0]);
				data.qty = values.Length > 1 ? Convert.ToInt64(values[1]) : 1;
				return data;
			}

			string[] currency = reward.Split(',');
			if (currency.Length == 2)
			{
				data.type = currency[0] == "gems" ? Type.Gems : Type.Gold;
				data.uid = currency[0];
				data.qty = Convert.ToInt64(currency[1]);
			}
			return data;
		}
	}
}
