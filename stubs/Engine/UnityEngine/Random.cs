// Stand-in for UnityEngine.Random (Unity engine random numbers; seeded, so runs repeat).
namespace UnityEngine
{
	public static class Random
	{
		private static System.Random _random = new System.Random(DefaultSeed);
		internal const int DefaultSeed = 12345;

		internal static void Reseed(int seed)
		{
			_random = new System.Random(seed);
		}

		/// <summary>A float in [0, 1] (inclusive, as Unity).</summary>
		public static float value { get { return (float)(_random.Next(0, 16777217) / 16777216.0); } }

		/// <summary>Min inclusive, max inclusive (floats, as Unity).</summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		/// <summary>Min inclusive, max exclusive (ints, as Unity); max &lt;= min gives min.</summary>
		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			return _random.Next(min, max);
		}
	}
}
