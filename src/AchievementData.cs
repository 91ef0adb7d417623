/*
 * Fills an achievement record from a BinaryReader, reading length-prefixed strings, single bytes
 * and an Int32 in the exact order below, so the writer must use the same order.
 */
using System.IO;

namespace Bellanor {
	public class AchievementData {
		public string uid;
		public string parent;
		public string family;
		public int level;
		public bool hidden;
		public string unlock;
		public int threshold;
		public string reward;
		public string hash;

		// Default Constructor
		public AchievementData() {
		}

		public void DeSerialize( BinaryReader reader ) {
			this.uid = reader.ReadString();
			this.parent = reader.ReadString();
			this.family = reader.ReadString();
			this.level = reader.ReadByte();
			// Any nonzero byte counts as true.
			this.hidden = reader.ReadByte() != 0;
			this.unlock = reader.ReadString();
			this.threshold = reader.ReadInt32();
			this.reward = reader.ReadString();
			this.hash = reader.ReadString();
		}
	}
}
