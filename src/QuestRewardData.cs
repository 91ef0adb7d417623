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

			CvcRewardData parsed = CvcData.ParseReward(reward);
			switch (parsed.type)
			{
				case CvcRewardData.Type.Gold:
					data.type = Type.Gold;
					break;
				case CvcRewardData.Type.Gems:
					data.type = Type.Gems;
					break;
				case CvcRewardData.Type.Item:
					data.type = Type.Item;
					break;
				case CvcRewardData.Type.Recipe:
					data.type = Type.Recipe;
					break;
			}
			data.uid = parsed.uid ?? string.Empty;
			data.quality = parsed.quality;
			data.qty = data.type == Type.Recipe ? 1 : parsed.quantity;
			return data;
		}
	}
}
