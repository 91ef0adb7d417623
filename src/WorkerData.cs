using System.IO;

namespace Bellanor
{
	/// <summary>
	/// Worker definition read from the binary game data in the field order below. One int per
	/// discipline (Worker.DISCIPLINES) holds the worker's base skill; Worker compares its skills
	/// against them by name.
	/// </summary>
	public class WorkerData
	{
		public string uid;
		public int flag;
		public float xpScale;
		public long payBase;
		public float payScale;
		public int pointsPerLevel;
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
			get { return Game.instance.text.GetText("worker_" + uid); }
		}

		public WorkerData() { }

		public void DeSerialize(BinaryReader reader)
		{
			uid = reader.ReadString();
			flag = reader.ReadInt32();
			xpScale = reader.ReadSingle();
			payBase = reader.ReadInt64();
			payScale = reader.ReadSingle();
			pointsPerLevel = reader.ReadByte();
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
