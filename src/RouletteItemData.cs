namespace Bellanor
{
	/// <summary>
	/// One prepared roulette slot: what it gives (uid, quantity, quality) and its weight on the
	/// wheel. Built by Roulette from the level's slots, not read from the data.
	/// </summary>
	public class RouletteItemData
	{
		public RouletteLevelData.Item.Type type;
		public string uid;
		public long quantity;
		public long quality;
		public long weight;

		public RouletteItemData() { }
	}
}
