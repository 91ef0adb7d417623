/*
 * Defines city customization entries and the boosts each one grants, both read from a binary
 * stream. CityCustomizationData.DeSerialize reads a count and then that many boost records through
 * CityCustomizationBoostData.DeSerialize, so the two read orders are coupled. Each boost maps its
 * integer type onto BoostType and computes its icon name and more specific asset name on first
 * access, then caches them.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Bellanor
{
	public class CityCustomizationBoostData
	{
		public enum BoostType
		{
			Upgrade,
			Quest,
			Power,
			Discipline,
			Resource
		}

		public string modifies; 
		public float val;
		public string op; 
		public int type;

		/* Cached references for efficiency */
		private string _assetName;

		private string _specificAssetName;
		/// <summary>
		/// The raw int is cast with no range check, so a value outside 0–4 matches no case in
		/// assetName, which then stays null.
		/// </summary>
		public BoostType boostType { get { return (BoostType)type; } }

		/// <summary>
		/// Get the texture name for the Boost being used
		/// </summary>
		public string assetName
		{
			get
			{
				if (_assetName == null)
				{
					switch (boostType)
					{
						case BoostType.Upgrade:
							_assetName = "icon_upgrade";
							break;

						case BoostType.Quest:
							_assetName = "icon_adventure";
							break;

						case BoostType.Power:
							_assetName = "level_power";
							break;

						case BoostType.Discipline:
							_assetName = "icon_crafting";
							break;

						case BoostType.Resource:

							_assetName = modifies.Split('_')[0]; // Strip the '_gem' bit to get a shorter prefix like 'coin' or 'gem'
							break;
					}
				}
				return _assetName;
			}
		}

		/// <summary>
		/// Get the specific asset name for the boost.
		/// This is for boosts where there is a better and more specific asset than just an icon
		/// </summary>
		public string specificAssetName
		{
			get
			{
				// Only Power and Discipline have a specific asset; every other type caches an
				// empty string, so the switch runs only once.
				if (_specificAssetName == null)
				{
					switch (boostType)
					{
						case BoostType.Power:
							// For Power, modifies is split on '.' and its second part is the
							// customer key, so it needs at least one dot and a matching entry in
							// Customers.
							CustomerData customer = Game.instance.data.Customers[modifies.Split('.')[1]];
							_specificAssetName = customer.hdAsset + "_head"; // Hero head texture
							break;

						case BoostType.Discipline:
							_specificAssetName = modifies; // Weapon + HD Suffix
							break;

						default:
							_specificAssetName = string.Empty;
							break;
					}
				}

				return _specificAssetName;
			}
		}

		public void DeSerialize(BinaryReader reader)
		{
			modifies = reader.ReadString();
			val = reader.ReadSingle();
			op = reader.ReadString();
			type = reader.ReadInt32();
		}
	}

	public class CityCustomizationData 
	{
		public string uid;
		public string family;
		public int level;
		public string kind; 
		public int cost;
		public int fame;
		public List<CityCustomizationBoostData> upgrades;
		public string hash;
		
		public void DeSerialize(BinaryReader reader)
		{
			uid = reader.ReadString();
			family = reader.ReadString();
			level = reader.ReadInt32();
			kind = reader.ReadString();
			cost = reader.ReadInt32();
			fame = reader.ReadInt32();
			// The stored count becomes the capacity of the new list, and the loop reads exactly
			// that many boosts; a count of 0 reads none.
			upgrades = new List<CityCustomizationBoostData>(reader.ReadUInt16());
			for (int i = 0; i < upgrades.Capacity; i++)
			{
				var u = new CityCustomizationBoostData();
				u.DeSerialize(reader);
				upgrades.Add(u);
			}
			// hash follows the boost records in the stream, so it can only be read after all of
			// them.
			hash = reader.ReadString();
		}
	}
}
