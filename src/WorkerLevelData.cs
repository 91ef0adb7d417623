/*
 * Reads a single Int32 xp value, four bytes per record.
 */
using System.IO;

namespace Bellanor {
	public class WorkerLevelData {
		public int xp;

		// Default Constructor
		public WorkerLevelData() {
		}

		public void DeSerialize( BinaryReader reader ) {
			this.xp = reader.ReadInt32();
		}
	}
}
