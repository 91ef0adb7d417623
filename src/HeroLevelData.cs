/*
 * Reads two Int32 values, xp then power, 8 bytes per record.
 */
using System.IO;

namespace Bellanor {
	public class HeroLevelData {
		public int xp;
		public int power;

		// Default Constructor
		public HeroLevelData() {
		}

		public void DeSerialize( BinaryReader reader ) {
			this.xp = reader.ReadInt32();
			this.power = reader.ReadInt32();
		}
	}
}
