/*
 * Reads three Int32 values in order, a fixed 12 bytes per record, from the reader's current
 * position.
 */
using System.IO;

namespace Bellanor {
	public class FameLevelData {
		public int xp;
		public int investment;
		public int gems;

		// Default Constructor
		public FameLevelData() {
		}

		public void DeSerialize( BinaryReader reader ) {
			this.xp = reader.ReadInt32();
			this.investment = reader.ReadInt32();
			this.gems = reader.ReadInt32();
		}
	}
}
