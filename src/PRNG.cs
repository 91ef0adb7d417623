using System;

namespace Bellanor
{
	/// <summary>
	/// The seeded generator the roulette contents come from; the server derives them from the
	/// same seed, so the algorithm is part of the client/server contract. It is the 64-bit linear
	/// congruential generator of Knuth's MMIX:
	///   state(0) = seed (as an unsigned 64-bit number)
	///   state(n+1) = state(n) * 6364136223846793005 + 1442695040888963407  (mod 2^64)
	/// Each draw advances the state once and takes its 31 high bits: bits = state >> 33.
	/// nextRange(min, max) = min + bits % (max - min + 1) (both ends included); a range wider
	/// than 2^31 draws twice and uses (bits1 &lt;&lt; 31 | bits2) instead. An empty range
	/// (max &lt;= min) gives min without drawing.
	/// </summary>
	public class PRNG
	{
		const ulong MULTIPLIER = 6364136223846793005UL;
		const ulong INCREMENT = 1442695040888963407UL;

		ulong _state;

		public PRNG(long seed)
		{
			_state = unchecked((ulong)seed);
		}

		/// <summary>
		/// The next 31 random bits.
		/// </summary>
		public long next()
		{
			_state = unchecked(_state * MULTIPLIER + INCREMENT);
			return (long)(_state >> 33);
		}

		public long nextRange(long min, long max)
		{
			if (max <= min)
				return min;

			ulong span = unchecked((ulong)(max - min)) + 1UL;
			ulong bits = (ulong)next();
			if (span == 0 || span > (1UL << 31))
				bits = (bits << 31) | (ulong)next();
			if (span == 0)
				return unchecked((long)bits);
			return unchecked(min + (long)(bits % span));
		}
	}
}
