using System;

namespace Bellanor
{
	/// <summary>
	/// Index of one bit of the player's flags (data records' flag, tutorial index). Converts to
	/// and from int both ways, so it goes wherever an int goes; JSON writes it as that number.
	/// </summary>
	[Serializable]
	public struct Flag : IEquatable<Flag>
	{
		int _index;

		public Flag(int index)
		{
			_index = index;
		}

		public int index { get { return _index; } }

		public static implicit operator int(Flag flag)
		{
			return flag._index;
		}

		public static implicit operator Flag(int index)
		{
			return new Flag(index);
		}

		public bool Equals(Flag other)
		{
			return _index == other._index;
		}

		public override bool Equals(object obj)
		{
			return obj is Flag && Equals((Flag)obj);
		}

		public override int GetHashCode()
		{
			return _index;
		}

		public override string ToString()
		{
			return _index.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
