using System.IO;

namespace Bellanor
{
	/// <summary>
	/// What a module family is for. specialityUid names the resource or discipline it serves
	/// (a ModuleData int field for a discipline). Read from the binary game data in the field
	/// order below.
	/// </summary>
	public class ModuleSpecialityData
	{
		public enum Speciality
		{
			Resource = 0,
			Appeal = 1,
			Discipline = 2,
			EnergyBonus = 3,
			EnergyCapacity = 4,
			Storage = 5,
			Fusion = 6
		}

		public string family;
		public Speciality speciality;
		public string specialityUid;

		public ModuleSpecialityData() { }

		public void DeSerialize(BinaryReader reader)
		{
			family = reader.ReadString();
			speciality = (Speciality)reader.ReadByte();
			specialityUid = reader.ReadString();
		}
	}
}
