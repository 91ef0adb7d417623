/*
 * Reads a record of length-prefixed strings around an Int64 duration and an Int32 cost, in the
 * fixed stream order below.
 */
using System.IO;

namespace Bellanor {
	public class TemporaryPowerData {
		public string uid;
		public string key;
		public long duration;
		public string power;
		public int cost;
		public string hash;

		// Default Constructor
		public TemporaryPowerData() {
		}

		public void DeSerialize( BinaryReader reader ) {
			this.uid = reader.ReadString();
			this.key = reader.ReadString();
			// The duration is stored as a raw Int64 with no unit conversion.
			this.duration = reader.ReadInt64();
			this.power = reader.ReadString();
			this.cost = reader.ReadInt32();
			this.hash = reader.ReadString();
		}
	}
}
