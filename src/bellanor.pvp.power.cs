/*
 * Holds one PvP power definition read from a binary stream in fixed field order, and derives an
 * asset name shared by numbered variants of a power.
 */
using System.IO;
using UnityEngine;

namespace Bellanor
{
	public class PvpPowerData 
	{
		public string uid;
		public float probability;
		public int max;
		public string triggers;
		public string triggerTeam;
		public string triggerOffsets;
		public string targetTeam;
		public string targetOffsets;
		public string effect;
		public float value;

		public string assetName
		{
			get
			{
				// When uid ends in a digit, that digit is replaced by 1, so "fire3" gives "fire1".
				// Only the last character is checked, so "fire12" gives "fire11"; an empty uid
				// throws.
				return char.IsDigit(uid[uid.Length-1]) ? uid.Substring(0, uid.Length - 1) + "1" : uid;
			}
		}

		public void DeSerialize(BinaryReader reader)
		{
			uid = reader.ReadString();
			probability = reader.ReadSingle();
			max = reader.ReadInt32();
			triggers = reader.ReadString();
			triggerTeam = reader.ReadString();
			triggerOffsets = reader.ReadString();
			targetTeam = reader.ReadString();
			targetOffsets = reader.ReadString();
			effect = reader.ReadString();
			value = reader.ReadSingle();
		}
	}
}
