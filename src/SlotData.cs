/*
 * Reads a 9-byte record: an Int32, one byte for level, then another Int32.
 */
using System.IO;

namespace Bellanor {
	public class SlotData {
		public int gold;
		public int level;
		public int gems;

		// Default Constructor
		public SlotData() {
		}

		public void DeSerialize( BinaryReader reader ) {
			this.gold = reader.ReadInt32();
			this.level = reader.ReadByte();
			this.gems = reader.ReadInt32();
		}
	}
}
