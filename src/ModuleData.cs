/*
 * Holds one level of a module family as read from the static game data. StaticData creates one
 * record per entry of its module table, calls DeSerialize on it, then groups the records by family
 * in ascending level. The name property asks the game's text service for the display string each
 * time it is read instead of storing it.
 */
using System.IO;

namespace Bellanor
{
	/// <summary>
	/// One level of a shop module (furniture) family, read from the binary game data in the field
	/// order below. One int per discipline holds the crafting speed the module adds; the detail
	/// screens read the one named by the module's speciality.
	/// </summary>
	public class ModuleData
	{
		public string uid;
		public string family;
		public string type;
		public int level;
		public int maximum;
		public long levelRequirement;
		public long cost;
		public long costGold;
		public long time;
		public int width;
		public int height;
		public string anchor;
		public string resource;
		public int resourceIndex;
		public long capacity;
		public long storage;
		public long resStorage;
		public long energyCapacity;
		public long energyBonus;
		public string energyItemtype;
		public long fusionMax;
		public int appealScore;
		public string DisciplineUid;
		public int disciplineIndex;
		public int DisciplineQuantity;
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
		public int mastery;
		public string hash;

		public string name
		{
			get { return Game.instance.text.GetModuleText(this); }
		}

		public ModuleData() { }

		/// <summary>
		/// The read order and the width of each read are the file layout, and each value is widened
		/// into a larger field. Changing an order or a width shifts every later field and the
		/// records after it, so StaticData then fails its end-marker check.
		/// </summary>
		public void DeSerialize(BinaryReader reader)
		{
			uid = reader.ReadString();
			family = reader.ReadString();
			type = reader.ReadString();
			// level, maximum, width and height are unsigned bytes, so each holds 0 to 255.
			level = reader.ReadByte();
			maximum = reader.ReadByte();
			// Stored as a UInt16, so the requirement ranges from 0 to 65535 even though the field
			// is a long.
			levelRequirement = reader.ReadUInt16();
			cost = reader.ReadInt64();
			costGold = reader.ReadInt64();
			time = reader.ReadInt64();
			width = reader.ReadByte();
			height = reader.ReadByte();
			anchor = reader.ReadString();
			resource = reader.ReadString();
			// resourceIndex and disciplineIndex are signed bytes, so negative values from -128 up
			// are possible.
			resourceIndex = reader.ReadSByte();
			capacity = reader.ReadInt64();
			storage = reader.ReadInt64();
			resStorage = reader.ReadInt64();
			energyCapacity = reader.ReadInt64();
			energyBonus = reader.ReadInt64();
			energyItemtype = reader.ReadString();
			// fusionMax is stored as four bytes and widened into a long, so the file needs four
			// bytes here, not eight.
			fusionMax = reader.ReadInt32();
			appealScore = reader.ReadInt32();
			DisciplineUid = reader.ReadString();
			disciplineIndex = reader.ReadSByte();
			DisciplineQuantity = reader.ReadInt32();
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
			mastery = reader.ReadInt32();
			hash = reader.ReadString();
		}
	}
}
