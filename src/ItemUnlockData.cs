using System.IO;

namespace Bellanor
{
	/// <summary>
	/// What an item's recipe gains at one of its levels: reached after `required` crafts, it
	/// gives `bonus` (a power, resource or recipe uid, or nothing) `bonusQuantity` times.
	/// Read from the binary game data in the field order below.
	/// </summary>
	public class ItemUnlockData
	{
		public enum Type
		{
			Quality = 0,
			Resource = 1,
			Price = 2,
			Recipe = 3,
			Time = 4,
			TimeReduced = 5,
			Power = 6,
			PvPPower = 7
		}

		public string item;
		public int level;
		public Type type;
		public string bonus;
		public long bonusQuantity;
		public long required;
		public string hash;

		public ItemUnlockData() { }

		public void DeSerialize(BinaryReader reader)
		{
			item = reader.ReadString();
			level = reader.ReadByte();
			type = (Type)reader.ReadByte();
			bonus = reader.ReadString();
			bonusQuantity = reader.ReadInt64();
			required = reader.ReadInt64();
			hash = reader.ReadString();
		}
	}
}
