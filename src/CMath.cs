using System;

namespace Bellanor
{
	public static class CMath
	{
		/// <summary>
		/// Clamps value into [min, max] in place.
		/// </summary>
		public static void LimitRange<T>(T min, ref T value, T max) where T : IComparable<T>
		{
			if (value.CompareTo(min) < 0)
				value = min;
			else if (value.CompareTo(max) > 0)
				value = max;
		}
	}
}
