/*
 * Reads a fixed 14-byte record: an Int64 cost, an Int32 gem count and two single bytes.
 */
using System.IO;

namespace Bellanor {
	public class ShopLevelData {
		public long cost;
		public int gems;
		public int maximumVisitors;
		public int maximumFurniture;

		// Default Constructor
		public ShopLevelData() {
		}

		public void DeSerialize( BinaryReader reader ) {
			this.cost = reader.ReadInt64();
			this.gems = reader.ReadInt32();
			// Both maximums are single bytes, capped at 255.
			this.maximumVisitors = reader.ReadByte();
			this.maximumFurniture = reader.ReadByte();
		}
	}
}
