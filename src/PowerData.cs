using System.IO;

namespace Bellanor
{
	/// <summary>
	/// A hero power: it adds modifierValue to modifierField of its target ("hero", "global",
	/// "male", "female"), under its condition ("leader" or none). Read from the binary game data
	/// in the field order below.
	/// </summary>
	public class PowerData
	{
		public string uid;
		public string target;
		public string condition;
		public string modifierField;
		public double modifierValue;
		public string hash;

		public PowerData() { }

		public void DeSerialize(BinaryReader reader)
		{
			uid = reader.ReadString();
			target = reader.ReadString();
			condition = reader.ReadString();
			modifierField = reader.ReadString();
			modifierValue = reader.ReadDouble();
			hash = reader.ReadString();
		}
	}
}
