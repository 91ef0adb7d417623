using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Bellanor
{
    /// <summary>
    /// A class for Module. 
    /// </summary>
	[NetworkObjectMetaData]
	public class Module : NetworkObject
	{
		// string identifier
		public const string LAYOUT = "layout";
		public const string STOREFRONT = "storefront";
		public const string WORKSHOP = "workshop";
		public const string LIMBO = "limbo";
		public const string ALL = "all";

		public const string OBJECT_TYPE = "object";
		public const string FLOOR_TYPE = "floor";
		public const string WALL_TYPE = "wall";
		public const string EXTERIOR_TYPE = "exterior";


		// Important note: please do not tell Client/Server to serialize and distribute forbidden attribute names. 
		//   Specify the property/attribute name on the right. Don't change capitalization under any circumstance! 
		//   Name alisases are based on implementation of .NET attribute and custom class inheriting Attribute as the base. 
		//   Then, readonly properties in subclass can be more illustrative: e.g. myObj.Class instead of myObj.Alias.Class

        [NetworkObjectAttributeAlias("id")]
		public string Id;

        [NetworkObjectAttributeAlias("family")]
		public Field<String> Family;

        [NetworkObjectAttributeAlias("level")]
		public Field<Int64> Level;

        [NetworkObjectAttributeAlias("inLimbo")]
		public Field<bool> inLimbo;

        [NetworkObjectAttributeAlias("x")]
		public Field<long> X;

        [NetworkObjectAttributeAlias("y")]
		public Field<long> Y;

        [NetworkObjectAttributeAlias("o")]
		public Field<long> O;

		// flag used to flag we want to put this in limbo if placement validation fails.
		public bool tryPlace = false; 

		eModuleType _type = eModuleType.eInvalid;

		private ModuleData _Data;
		long _dataLevel;
        public ModuleData Data
        {
            get
            {
				// The cached data is reloaded whenever Level changes, because each level has its
				// own module data.
				if (_Data == null || _dataLevel != Level) {
					_Data = Game.instance.data.FindModule (Family, Level);
					_dataLevel = Level;
				}
                return _Data;
            }
        }

		public ModuleSpecialityData speciality {
			get
			{
				return Game.instance.data.FindModuleSpeciality (Data);
			}
		}

		public string Discipline
		{
			get
			{
				return Data.DisciplineUid;
			}
		}

		public bool IsBoosted
		{
			get
			{
				// Only active boosts that carry improvement data are checked.
				foreach(CityBoost cityBoost in Game.instance.user.City.boosts.Where(x => x.isActive && x.improvementData != null)){
					foreach (var boost in cityBoost.improvementData.collectives) {
						// Only discipline boosts and discipline capacity boosts count. A match
						// needs the boost to modify this module's discipline.
						if (boost.collectiveBoostType == BoostData.CollectiveBoostType.Discipline || boost.collectiveBoostType == BoostData.CollectiveBoostType.DisciplineCapacity) {
							if (Utils.FastIndexOf(boost.modifies, Discipline) >= 0) {
								return true;
							}
						}
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Gets the name of this Module's asset based on it's level.
		/// </summary>
		public string GetAssetName()
		{
			return GetAssetName(Family, Level);
		}

		/// <summary>
		/// Number of upgrade tiers between module prefab changes
		/// </summary>
		private static int ASSET_CHANGE_STEP = 5;

		/// <summary>
		/// Determine which asset level there is for this module level.
		/// </summary>
		/// <param name="level">The level of the module for determining the asset level.</param>
		/// <returns>The asset level to use for the given module level.</returns>
		public static Int64 GetAssetLevel(Int64 level)
		{
			// Every 5 levels share one asset. Levels 1 to 5 give 1 and levels 6 to 10 give 2, and
			// integer division also maps level 0 to 1.
			return ((level - 1) / ASSET_CHANGE_STEP) + 1;
		}

		public static String GetAssetName(String family, Int64 level)
		{
			// The asset level is padded to two digits, so family "x" at level 7 gives "x02".
			return family +  String.Format("{0,2:00}", GetAssetLevel(level));
		}

		public static String GetAssetName(ModuleData data)
		{
			return GetAssetName(data.family, data.level);
		}
		private static Dictionary<int, Material> _materials = new Dictionary<int, Material>();
		public static Material GetUiMaterial(ModuleData moduleData)
		{
			// The cache is keyed by the data's hash code. Each entry holds its own material
			// instance, so changes to it do not touch the loaded asset.
			if (_materials.ContainsKey(moduleData.GetHashCode()))
			{
				return _materials[moduleData.GetHashCode()];
			}
			else
			{
				string matName = String.Format("Materials/ModuleCard{0}x{1}", moduleData.width, moduleData.height);
				Material material = Resources.Load<Material>(matName);
				if (material == null)
					material = Resources.Load<Material>("Materials/ModuleCardDefault");
				Material materialInstance = (Material)GameObject.Instantiate(material);
				_materials[moduleData.GetHashCode()] = materialInstance;
				return materialInstance;
			}
		}

		public eModuleType type
		{
			get 
			{
				// Only a resolved type is cached. An unrecognized type stays eInvalid and is
				// resolved again on every access.
				if (_type != eModuleType.eInvalid) {
					return _type;
				}

				if (Data.type == OBJECT_TYPE) {
					_type = eModuleType.eObject;
				}
				else if (Data.type == FLOOR_TYPE) {
					_type = eModuleType.eFloor;
				}
				else if (Data.type == WALL_TYPE) {
					_type = eModuleType.eWall;
				}
				else if (Data.type == EXTERIOR_TYPE) {
					_type = eModuleType.eExterior;
				}

				Debug.Assert( _type != eModuleType.eInvalid );
				return _type;
			}
		}

		/// <summary>
		/// Gets the cost to purchase a module with premium currency.
		/// </summary>
		public static Int64 GetPurchaseGemCost(ModuleData moduleData)
		{
			// Modules with an appeal score are charged their cost as it stands, without going
			// through the gold curve.
			if (moduleData.appealScore > 0)
			{
				//this is an NPC
				return moduleData.cost;
			}
			Int64 goldCost = moduleData.cost;
			double modifiedPurchaseCost = Utils.applySegmentedCurve(Game.instance.data.goldCurves, goldCost);
			// The curve result is rounded up to a whole amount of premium currency.
			return (Int64)Math.Ceiling(modifiedPurchaseCost);
		}

		/// <summary>
		/// Gets the cost to upgrade a module with premium currency.
		/// </summary>
		public static Int64 GetUpgradeGemCost(ModuleData moduleData)
		{
			Int64 purchaseGemCost = GetPurchaseGemCost(moduleData);
			// The upgrade cost is the purchase cost plus the crafting curve applied to the
			// module's time, and the total is rounded up.
			double modifiedUpgradeCost = Utils.applySegmentedCurve(Game.instance.data.craftingCurves, moduleData.time);
			return (Int64)Math.Ceiling(purchaseGemCost + modifiedUpgradeCost);
		}
	}

	public enum eModuleType : int 
	{
		eInvalid = 0,
		eObject,
		eWall,
		eFloor,
		eExterior,
		eMaxModuleType  
	}
}
