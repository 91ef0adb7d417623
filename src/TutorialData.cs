using System.IO;

namespace Bellanor
{
	/// <summary>
	/// One tutorial step: index is its bit in the player's tutorial flags, level the player level
	/// it waits for, and order its place in the sequence (0 for steps started by a trigger).
	/// Read from the binary game data in the field order below.
	/// </summary>
	public class TutorialData
	{
		public string uid;
		public int index;
		public long level;
		public int order;
		public bool hideObjectivesPanel;

		public TutorialData() { }

		public void DeSerialize(BinaryReader reader)
		{
			uid = reader.ReadString();
			index = reader.ReadUInt16();
			level = reader.ReadUInt16();
			order = reader.ReadUInt16();
			hideObjectivesPanel = reader.ReadByte() != 0;
		}
	}
}
