using System.IO;

namespace Bellanor
{
	/// <summary>
	/// A roulette streak bonus, earned once the win streak reaches `streak`: it adds `add`,
	/// multiplies by `mult` or raises a maximum to `max`, depending on its type. Read from the
	/// binary game data in the field order below.
	/// </summary>
	public class RouletteStreakData
	{
		public enum StreakType
		{
			GemsAdd = 0,
			GoldMultiplier = 1,
			ItemQuality = 2,
			ItemQuantity = 3,
			SiQuantity = 4,
			SpinQuantity = 5,
			KeyQuantity = 6
		}

		public long streak;
		public StreakType streakType;
		public long add;
		public float mult;
		public long max;

		public RouletteStreakData() { }

		public void DeSerialize(BinaryReader reader)
		{
			streak = reader.ReadInt64();
			streakType = (StreakType)reader.ReadByte();
			add = reader.ReadInt64();
			mult = reader.ReadSingle();
			max = reader.ReadInt64();
		}
	}
}
