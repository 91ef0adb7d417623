/*
 * Reads a customization record of strings, two Int32 values and a flag byte, in the stream order
 * below ending with a hash string.
 */
using System.IO;

namespace Bellanor {
	public class ShopkeeperCustomizationData {
		public string uid;
		public string gender;
		public string family;
		public int cost;
		public int level;
		public string assetName;
		public bool fullHead;
		public string hasIcon;
		public string hash;

		// Default Constructor
		public ShopkeeperCustomizationData() {
		}

		public void DeSerialize( BinaryReader reader ) {
			this.uid = reader.ReadString();
			this.gender = reader.ReadString();
			this.family = reader.ReadString();
			this.cost = reader.ReadInt32();
			this.level = reader.ReadInt32();
			this.assetName = reader.ReadString();
			// Any nonzero byte sets fullHead.
			this.fullHead = reader.ReadByte() != 0;
			// "x" when the customization has its own card icon.
			this.hasIcon = reader.ReadString();
			this.hash = reader.ReadString();
		}
	}
}
