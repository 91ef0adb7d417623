using System.Collections.Generic;
using System.IO;

namespace Bellanor
{
	/// <summary>
	/// The roulette wheel of one player level: base gems, gold and item level, the key item uid,
	/// and the wheel's slots. Read from the binary game data in the field order below, the slots
	/// as a UInt16 count and then (type byte, add Int64, mult Double, weight Int64) each; a slot's
	/// weight is its share of the wheel.
	/// </summary>
	public class RouletteLevelData
	{
		public class Item
		{
			public enum Type
			{
				Gems = 0,
				Gold = 1,
				Item = 2,
				Key = 3,
				Si = 4,
				Spin = 5
			}

			public Type type;
			public long add;
			public double mult;
			public long weight;

			public void DeSerialize(BinaryReader reader)
			{
				type = (Type)reader.ReadByte();
				add = reader.ReadInt64();
				mult = reader.ReadDouble();
				weight = reader.ReadInt64();
			}
		}

		public long gems;
		public long gold;
		public long item;
		public string key;
		public List<Item> Items;

		public RouletteLevelData() { }

		public void DeSerialize(BinaryReader reader)
		{
			gems = reader.ReadInt64();
			gold = reader.ReadInt64();
			item = reader.ReadInt64();
			key = reader.ReadString();
			int count = reader.ReadUInt16();
			Items = new List<Item>(count);
			for (int i = 0; i < count; i++)
			{
				Item slot = new Item();
				slot.DeSerialize(reader);
				Items.Add(slot);
			}
		}
	}
}
