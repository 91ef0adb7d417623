namespace Bellanor
{
	/// <summary>
	/// 512 server flags in eight 64-bit words ("f1".."f8"): flag n is bit n % 64 of word n / 64.
	/// Flag 0 means "no flag" and is never set. Setting or clearing a flag here changes the local
	/// copy only; the command that tells the server is the caller's.
	/// </summary>
	[NetworkObjectMetaData]
	public class Flags : NetworkObject
	{
		public const int FLAG_COUNT = 512;

		[NetworkObjectAttributeAlias("f1")]
		public Field<long> Flag1;
		[NetworkObjectAttributeAlias("f2")]
		public Field<long> Flag2;
		[NetworkObjectAttributeAlias("f3")]
		public Field<long> Flag3;
		[NetworkObjectAttributeAlias("f4")]
		public Field<long> Flag4;
		[NetworkObjectAttributeAlias("f5")]
		public Field<long> Flag5;
		[NetworkObjectAttributeAlias("f6")]
		public Field<long> Flag6;
		[NetworkObjectAttributeAlias("f7")]
		public Field<long> Flag7;
		[NetworkObjectAttributeAlias("f8")]
		public Field<long> Flag8;

		public Flags()
		{
		}

		Field<long> Word(int flag)
		{
			switch (flag / 64)
			{
				case 0: return Flag1;
				case 1: return Flag2;
				case 2: return Flag3;
				case 3: return Flag4;
				case 4: return Flag5;
				case 5: return Flag6;
				case 6: return Flag7;
				case 7: return Flag8;
				default: return null;
			}
		}

		static long Bit(int flag)
		{
			return 1L << (flag % 64);
		}

		public bool HasFlag(int flag)
		{
			if (flag <= 0 || flag >= FLAG_COUNT)
				return false;

			return (Word(flag).value & Bit(flag)) != 0;
		}

		public void SetFlag(int flag)
		{
			if (flag <= 0 || flag >= FLAG_COUNT)
				return;

			Field<long> word = Word(flag);
			word.Set(word.value | Bit(flag));
		}

		public void UnsetFlag(int flag)
		{
			if (flag <= 0 || flag >= FLAG_COUNT)
				return;

			Field<long> word = Word(flag);
			word.Set(word.value & ~Bit(flag));
		}
	}
}
