/*
 * Reads a recipe record made only of length-prefixed strings: an id, seven item and quality pairs,
 * one reward pair and a trailing hash string. Fields are read strictly in sequence, so the stream
 * must hold all eighteen strings for every record.
 */
using System.IO;

namespace Bellanor {
	public class FusionRecipeData {
		public string uid;
		public string itemUid1;
		public string itemQuality1;
		public string itemUid2;
		public string itemQuality2;
		public string itemUid3;
		public string itemQuality3;
		public string itemUid4;
		public string itemQuality4;
		public string itemUid5;
		public string itemQuality5;
		public string itemUid6;
		public string itemQuality6;
		public string itemUid7;
		public string itemQuality7;
		public string rewardUid;
		public string rewardQuality;
		public string hash;

		// Default Constructor
		public FusionRecipeData() {
		}

		public void DeSerialize( BinaryReader reader ) {
			this.uid = reader.ReadString();
			// Pairs alternate item id then quality for slots 1 through 7; a stream laid out as all
			// ids first would be misread.
			this.itemUid1 = reader.ReadString();
			this.itemQuality1 = reader.ReadString();
			this.itemUid2 = reader.ReadString();
			this.itemQuality2 = reader.ReadString();
			this.itemUid3 = reader.ReadString();
			this.itemQuality3 = reader.ReadString();
			this.itemUid4 = reader.ReadString();
			this.itemQuality4 = reader.ReadString();
			this.itemUid5 = reader.ReadString();
			this.itemQuality5 = reader.ReadString();
			this.itemUid6 = reader.ReadString();
			this.itemQuality6 = reader.ReadString();
			this.itemUid7 = reader.ReadString();
			this.itemQuality7 = reader.ReadString();
			this.rewardUid = reader.ReadString();
			this.rewardQuality = reader.ReadString();
			this.hash = reader.ReadString();
		}
	}
}
