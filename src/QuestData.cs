/*
 * Reads a quest record: an id, small numeric fields, an Int64 duration, then a hero slot, five
 * companion slots and a final reward string. The hero slot is an equipment string and a byte,
 * while each companion slot is a companion string, an equipment string and a byte, read in that
 * order.
 */
using System.IO;

namespace Bellanor {
	public class QuestData {
		public string uid;
		public int index;
		public int difficulty;
		public int level;
		public long duration;
		public string hero;
		public string equipment0;
		public int q0;
		public string companion1;
		public string equipment1;
		public int q1;
		public string companion2;
		public string equipment2;
		public int q2;
		public string companion3;
		public string equipment3;
		public int q3;
		public string companion4;
		public string equipment4;
		public int q4;
		public string companion5;
		public string equipment5;
		public int q5;
		public string reward;

		// Default Constructor
		public QuestData() {
		}

		public void DeSerialize( BinaryReader reader ) {
			this.uid = reader.ReadString();
			// index is one byte while difficulty and level are UInt16, so after widening they
			// range 0 to 255 and 0 to 65535.
			this.index = reader.ReadByte();
			this.difficulty = reader.ReadUInt16();
			this.level = reader.ReadUInt16();
			this.duration = reader.ReadInt64();
			this.hero = reader.ReadString();
			this.equipment0 = reader.ReadString();
			this.q0 = reader.ReadByte();
			this.companion1 = reader.ReadString();
			this.equipment1 = reader.ReadString();
			this.q1 = reader.ReadByte();
			this.companion2 = reader.ReadString();
			this.equipment2 = reader.ReadString();
			this.q2 = reader.ReadByte();
			this.companion3 = reader.ReadString();
			this.equipment3 = reader.ReadString();
			this.q3 = reader.ReadByte();
			this.companion4 = reader.ReadString();
			this.equipment4 = reader.ReadString();
			this.q4 = reader.ReadByte();
			this.companion5 = reader.ReadString();
			this.equipment5 = reader.ReadString();
			this.q5 = reader.ReadByte();
			this.reward = reader.ReadString();
		}
	}
}
