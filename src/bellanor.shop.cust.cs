/*
 * Holds a shop floor or wall customization read from a binary stream; Build, run after
 * DeSerialize, derives its Type and exclusive flag from the raw strings.
 */
using System.IO;
using UnityEngine;

namespace Bellanor
{
	public class ShopCustomizationData 
	{
		public enum Type
		{
			Floor,
			Wall
		}

		public string uid;
		public string family;
		public string identifier;
		public int cost;
		public int costGold;
		public string isExclusive;
		public string name;
		
		public Type type { get; private set; }	// Generated
		public bool exclusive { get; private set; } // Generated

		public string texture { get { return string.Format("{0}", uid); } }

		public void Build()
		{
			// Any family other than exactly "floor", including a differently cased one, becomes
			// Wall.
			if(family == "floor")
				type = Type.Floor;
			else
				type = Type.Wall;

			// Only the exact string "x" sets exclusive.
			if(isExclusive == "x")
				exclusive = true;
			else
				exclusive = false;
		}

		public void DeSerialize(BinaryReader reader)
		{
			uid = reader.ReadString();
			family = reader.ReadString();
			identifier = reader.ReadString();
			cost = reader.ReadInt32();
			costGold = reader.ReadInt32();
			isExclusive = reader.ReadString();
			name = reader.ReadString();
		}
	}
}
