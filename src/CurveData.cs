/*
 * Reads a fixed 24-byte record: two little-endian Int64 values followed by one double.
 */
using System.IO;

namespace Bellanor {
	public class CurveData {
		public long value;
		public long target;
		public double unit;

		// Default Constructor
		public CurveData() {
		}

		public void DeSerialize( BinaryReader reader ) {
			this.value = reader.ReadInt64();
			this.target = reader.ReadInt64();
			this.unit = reader.ReadDouble();
		}
	}
}
