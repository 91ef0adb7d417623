using System;

namespace Bellanor
{
	/// <summary>
	/// The roulette bonuses of every streak entry reached so far. Without any: no extra gems,
	/// gold times 1, one item of quality 0, one special item, one key, no extra spin. Adds sum;
	/// multipliers multiply; a maximum is raised to the entry's max (never lowered), and an
	/// entry's add raises the matching minimum.
	/// </summary>
	public class RouletteStreaks
	{
		public long gemsAdd = 0;
		public float goldMultiplier = 1f;
		public long itemMinQuantity = 1;
		public long itemMaxQuantity = 1;
		public long itemMinQuality = 0;
		public long itemMaxQuality = 0;
		public long siMinQuantity = 1;
		public long siMaxQuantity = 1;
		public long keyQuantity = 1;
		public long spinQuantity = 0;

		public RouletteStreaks() { }

		public void AddStreak(RouletteStreakData streak)
		{
			switch (streak.streakType)
			{
				case RouletteStreakData.StreakType.GemsAdd:
					gemsAdd += streak.add;
					break;
				case RouletteStreakData.StreakType.GoldMultiplier:
					goldMultiplier *= streak.mult;
					break;
				case RouletteStreakData.StreakType.ItemQuality:
					itemMinQuality += streak.add;
					itemMaxQuality = Math.Max(itemMaxQuality, streak.max);
					itemMinQuality = Math.Min(itemMinQuality, itemMaxQuality);
					break;
				case RouletteStreakData.StreakType.ItemQuantity:
					itemMinQuantity += streak.add;
					itemMaxQuantity = Math.Max(itemMaxQuantity, streak.max);
					itemMinQuantity = Math.Min(itemMinQuantity, itemMaxQuantity);
					break;
				case RouletteStreakData.StreakType.SiQuantity:
					siMinQuantity += streak.add;
					siMaxQuantity = Math.Max(siMaxQuantity, streak.max);
					siMinQuantity = Math.Min(siMinQuantity, siMaxQuantity);
					break;
				case RouletteStreakData.StreakType.SpinQuantity:
					spinQuantity += streak.add;
					break;
				case RouletteStreakData.StreakType.KeyQuantity:
					keyQuantity = Math.Max(keyQuantity + streak.add, streak.max);
					break;
			}
		}
	}
}
