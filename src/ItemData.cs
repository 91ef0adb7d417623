using System.IO;

namespace Bellanor
{
	/// <summary>
	/// Item (recipe) definition read from the binary game data; the field order below is the file
	/// layout. One int per resource (StaticData.RESOURCES) and per crafting discipline
	/// (Worker.DISCIPLINES but mastery) holds the amount the recipe needs; InventoryItem reads them
	/// by name; lN is the crafted count that reaches item level N (DetailItemControl reads them by
	/// name).
	/// </summary>
	public class ItemData
	{
		public string uid;
		public string type;
		public int level;
		public int rare;
		public long price;
		public long power;
		public string item1;
		public long i1c;
		public int i1q;
		public string i1t;
		public string item2;
		public long i2c;
		public int i2q;
		public string i2t;
		public int iron;
		public int wood;
		public int leather;
		public int herbs;
		public int steel;
		public int hardwood;
		public int fabric;
		public int oil;
		public int mana;
		public int gems;
		public int metalworking;
		public int woodworking;
		public int textileworking;
		public int alchemy;
		public int channeling;
		public int weaponcrafting;
		public int armormaking;
		public int craftsmanship;
		public int jewelry;
		public int enchanting;
		public int tinkering;
		public int l1;
		public int l2;
		public int l3;
		public int l4;
		public int l5;
		public string hash;

		public string name
		{
			get { return Game.instance.text.GetItemNameByUid(uid); }
		}

		public ItemData() { }

		/// <summary>
		/// Component slots are (uid, count, quality, type); an empty uid is an unused slot.
		/// </summary>
		public void DeSerialize(BinaryReader reader)
		{
			uid = reader.ReadString();
			type = reader.ReadString();
			level = reader.ReadUInt16();
			rare = reader.ReadByte();
			price = reader.ReadInt64();
			power = reader.ReadInt64();
			item1 = reader.ReadString();
			i1c = reader.ReadInt32();
			i1q = reader.ReadByte();
			i1t = reader.ReadString();
			item2 = reader.ReadString();
			i2c = reader.ReadInt32();
			i2q = reader.ReadByte();
			i2t = reader.ReadString();
			iron = reader.ReadInt32();
			wood = reader.ReadInt32();
			leather = reader.ReadInt32();
			herbs = reader.ReadInt32();
			steel = reader.ReadInt32();
			hardwood = reader.ReadInt32();
			fabric = reader.ReadInt32();
			oil = reader.ReadInt32();
			mana = reader.ReadInt32();
			gems = reader.ReadInt32();
			metalworking = reader.ReadInt32();
			woodworking = reader.ReadInt32();
			textileworking = reader.ReadInt32();
			alchemy = reader.ReadInt32();
			channeling = reader.ReadInt32();
			weaponcrafting = reader.ReadInt32();
			armormaking = reader.ReadInt32();
			craftsmanship = reader.ReadInt32();
			jewelry = reader.ReadInt32();
			enchanting = reader.ReadInt32();
			tinkering = reader.ReadInt32();
			l1 = reader.ReadInt32();
			l2 = reader.ReadInt32();
			l3 = reader.ReadInt32();
			l4 = reader.ReadInt32();
			l5 = reader.ReadInt32();
			hash = reader.ReadString();
		}
	}
}
