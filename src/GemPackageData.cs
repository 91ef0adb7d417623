/*
 * Reads a package record of mixed strings and Int32 values; the order below is the stream layout.
 */
using System.IO;

namespace Bellanor {
	public class GemPackageData {
		public string uid;
		public int gems;
		public int days;
		public string usd;
		public int kreds;
		public string hash;

		// Default Constructor
		public GemPackageData() {
		}

		public void DeSerialize( BinaryReader reader ) {
			this.uid = reader.ReadString();
			this.gems = reader.ReadInt32();
			this.days = reader.ReadInt32();
			// usd stays a string and is not parsed as a number.
			this.usd = reader.ReadString();
			this.kreds = reader.ReadInt32();
			this.hash = reader.ReadString();
		}
	}
}
