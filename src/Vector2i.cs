using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Bellanor
{
	/// <summary>
	/// Integer 2D position or size on the iso grid.
	/// </summary>
	[Serializable]
	public struct Vector2i
	{
		public int x;
		public int y;

		public Vector2i(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public Vector2i(long x, long y)
		{
			this.x = (int)x;
			this.y = (int)y;
		}

		static readonly Regex _numbers = new Regex(@"-?\d+", RegexOptions.CultureInvariant);

		/// <summary>
		/// From the data's text form: the first two integers in it ("1,2", "1x2", "(1;2)");
		/// missing ones are 0.
		/// </summary>
		public Vector2i(string text)
		{
			x = 0;
			y = 0;
			if (string.IsNullOrEmpty(text))
				return;
			MatchCollection matches = _numbers.Matches(text);
			if (matches.Count > 0)
				x = int.Parse(matches[0].Value, CultureInfo.InvariantCulture);
			if (matches.Count > 1)
				y = int.Parse(matches[1].Value, CultureInfo.InvariantCulture);
		}

		public static Vector2i operator +(Vector2i a, Vector2i b)
		{
			return new Vector2i(a.x + b.x, a.y + b.y);
		}

		public static Vector2i operator -(Vector2i a, Vector2i b)
		{
			return new Vector2i(a.x - b.x, a.y - b.y);
		}

		public static Vector2i operator +(Vector2i a, int b)
		{
			return new Vector2i(a.x + b, a.y + b);
		}

		public static Vector2i operator -(Vector2i a, int b)
		{
			return new Vector2i(a.x - b, a.y - b);
		}

		public static bool operator ==(Vector2i a, Vector2i b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(Vector2i a, Vector2i b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Raises each coordinate to at least the other's.
		/// </summary>
		public void Max(Vector2i other)
		{
			x = Math.Max(x, other.x);
			y = Math.Max(y, other.y);
		}

		/// <summary>
		/// Lowers each coordinate to at most the other's.
		/// </summary>
		public void Min(Vector2i other)
		{
			x = Math.Min(x, other.x);
			y = Math.Min(y, other.y);
		}

		public int SquareLenght()
		{
			return x * x + y * y;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2i && this == (Vector2i)obj;
		}

		public override int GetHashCode()
		{
			return x * 397 ^ y;
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", x, y);
		}
	}
}
