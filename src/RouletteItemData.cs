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
		// The slot's place in the level's data, which the seed's draw follows (the wheel is shuffled).
		public int order;

		public RouletteItemData() { }
	}
}
