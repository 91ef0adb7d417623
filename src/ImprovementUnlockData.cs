/*
 * Describes one thing an improvement unlocks, by kind, target string and maximum; the constructor
 * leaves unlockedAt at 0 until it is set separately.
 */
using System;

namespace Bellanor
{
	public class ImprovementUnlockData 
	{
		public enum Type
		{
			Hero = 0,
			Adventure = 1,
			Worker = 2,
			Resource = 3,
			Population = 4,
			Building = 5
		}

		public Type type;
		public string unlock;
		public long max;
		// Level of the improvement that grants it.
		public long unlockedAt;

		public ImprovementUnlockData(Type type, string unlock, long max) {
			this.type = type;
			this.unlock = unlock;
			this.max = max;
		}
	}
}
