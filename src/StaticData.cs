/*
 * Loads all static game data from one binary stream and then indexes it. DeSerialize checks the
 * header, fills every public table in a fixed order through ReadTable, and checks the end marker.
 * Init then turns the lists into uid maps, level-ordered families and derived unlock records. The
 * Find and Get methods read those maps and tables and return null or a default rather than throw
 * on a missing key. Init also refills the static WORKERS and CUSTOMERS lists, shared by all
 * instances, so the last instance initialized decides their contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Bellanor
{
	/// <summary>
	/// Every static table of the game, read from one binary file. The file is a header (MAGIC,
	/// VERSION), then the tables in the order of DeSerialize below, each as a UInt16 record count
	/// followed by the records in their own DeSerialize layout (constants are single records), then
	/// END_MARKER. Init builds the lookup maps and must run before any Find/Get.
	/// </summary>
	public class StaticData
	{
		public const string MAGIC = "SDAT";
		public const int VERSION = 1;
		public const string END_MARKER = "END";

		/// <summary>
		/// ItemData declares one int field per resource; InventoryItem reads them by name.
		/// </summary>
		public static readonly List<string> RESOURCES = new List<string>()
		{
			"iron", "wood", "leather", "herbs", "steel", "hardwood", "fabric", "oil", "mana", "gems"
		};

		/// <summary>
		/// Read from Worker.DISCIPLINES on every access rather than kept here.
		/// </summary>
		public static List<string> DISCIPLINES { get { return Worker.DISCIPLINES; } }

		/// <summary>
		/// Worker and customer uids in file order; bit i+1 of the city unlock masks is entry i.
		/// Filled by Init.
		/// </summary>
		public static readonly List<string> WORKERS = new List<string>();
		public static readonly List<string> CUSTOMERS = new List<string>();

		/// <summary>
		/// The three blueprint lists are fixed sets of type codes written in code; none of them is
		/// read from the file.
		/// </summary>
		public static readonly List<string> BLUEPRINTS_HEAVY = new List<string>() { "ws", "wa", "wm", "ah", "hh", "gh", "bh", "s" };
		public static readonly List<string> BLUEPRINTS_MEDIUM = new List<string>() { "wd", "wp", "wb", "am", "uh", "up" };
		public static readonly List<string> BLUEPRINTS_LIGHT = new List<string>() { "wt", "wg", "al", "hl", "gl", "bl", "us", "uw", "xl", "xp", "xr" };

		// Tables, in file order.
		public ConstantsData constants;
		public CvcConstantsData cvcConstants;
		public List<ItemData> itemList;
		public List<ItemUnlockData> itemUnlocks;
		public List<ItemParentData> itemParents;
		public List<ModuleData> moduleList;
		public List<ModuleSpecialityData> moduleSpecialities;
		public List<WorkerData> workerList;
		public List<WorkerLevelData> workerLevels;
		public List<CustomerData> customerList;
		public List<HeroLevelData> heroLevels;
		public List<QuestData> quests;
		public List<AdventureData> adventureList;
		public List<AchievementData> achievements;
		public List<ImprovementData> improvementList;
		public List<FameLevelData> fameLevels;
		public List<ShopLevelData> shopLevels;
		public List<SlotData> craftSlots;
		public List<SlotData> questSlots;
		public List<SlotData> employeeSlots;
		public List<TutorialData> tutorialList;
		public List<CurveData> craftingCurves;
		public List<CurveData> goldCurves;
		public List<CurveData> energyCurves;
		public List<CurveData> investCurve;
		public List<CurveData> questCurves;
		public List<CurveData> repairCurves;
		public List<CurveData> resourceT1Curves;
		public List<CurveData> resourceT2Curves;
		public List<CurveData> resourceT3Curves;
		public List<GemPackageData> gemPackageList;
		public List<StarterPackageData> starterPackageList;
		public List<CharmsData> charmList;
		public List<ShopCustomizationData> shopCustomizationList;
		public List<ShopkeeperCustomizationData> shopkeeperCustomizationList;
		public List<CityCustomizationData> cityCustomizationList;
		public List<PowerData> powers;
		public List<PvpPowerData> pvpPowers;
		public List<PvPEloLevelData> pvpEloLevels;
		public List<PvPCoinLevelData> pvpCoinLevels;
		public List<PvPSeasonRewards2> pvPSeasonRewards2;
		public List<BulkData> bulks;
		public List<CvcData> cvcs;
		public List<CvcLeaderboardPrizesByUidData> cvcLeaderboardPrizes;
		public List<CvcLevelsData> cvcLevels;
		public List<CvcInvestGoldData> cvcGoldInvestRate;
		public List<CvcInvestGemsData> cvcGemsInvestRate;
		public List<CvcDominateGemsData> cvcDominateGemsRate;
		public List<CvcDominateMatchMakingData> cvcDominateMatchMakingData;
		public List<CvcContributeData> cvcContribute;
		public List<CvcContributeScalingData> cvcContributeScaling;
		public List<PveData> pves;
		public List<PveLevelData> pveLevels;
		public List<PveDifficultyData> pveDifficulties;
		public List<DailyGoalData> dailygoalList;
		public List<TransmuterData> transmuterList;
		public List<RouletteLevelData> rouletteLevels;
		public List<RouletteStreakData> rouletteStreaks;

		// Lookups built by Init.
		Dictionary<string, ItemData> _items;
		List<ItemData> _chests;
		List<ItemData> _specialItems;
		List<ItemData> _rouletteItems;
		Dictionary<string, ItemUnlockData> _itemUnlocks;
		Dictionary<string, ItemParentData> _itemParents;
		/// <summary>
		/// Family name to that family's records in ascending level.
		/// </summary>
		Dictionary<string, List<ModuleData>> _modules;
		Dictionary<string, ModuleSpecialityData> _moduleSpecialities;
		Dictionary<string, WorkerData> _workers;
		Dictionary<string, CustomerData> _customers;
		Dictionary<string, QuestData> _quests;
		Dictionary<string, AdventureData> _adventures;
		Dictionary<string, AchievementData> _achievements;
		Dictionary<string, List<AchievementData>> _achievementFamilies;
		Dictionary<string, ImprovementData> _improvements;
		Dictionary<string, List<ImprovementData>> _improvementFamilies;
		/// <summary>
		/// Improvement uid to the unlocks BuildImprovementUnlocks derives from its columns.
		/// Improvements with no filled column have no entry.
		/// </summary>
		Dictionary<string, List<ImprovementUnlockData>> _improvementUnlocks;
		Dictionary<string, TutorialData> _tutorials;
		Dictionary<string, GemPackageData> _gemPackages;
		Dictionary<string, StarterPackageData> _starterPackages;
		Dictionary<string, CharmsData> _charms;
		/// <summary>
		/// Keyed by texture rather than uid, so two customizations sharing a texture keep only the
		/// first.
		/// </summary>
		Dictionary<string, ShopCustomizationData> _shopCustomizationsMap;
		Dictionary<string, ShopkeeperCustomizationData> _shopkeeperCustomizations;
		Dictionary<string, CityCustomizationData> _cityCustomizations;
		Dictionary<string, PowerData> _powers;
		Dictionary<string, PvpPowerData> _pvpPowers;
		Dictionary<string, BulkData> _bulks;
		Dictionary<string, CvcData> _cvcs;
		Dictionary<string, PveData> _pves;
		Dictionary<string, DailyGoalData> _dailygoals;
		Dictionary<string, TransmuterData> _transmuter;

		public ConstantsData Constants { get { return constants; } }

		public Dictionary<string, ItemData> Items { get { return _items; } }
		/// <summary>
		/// Items and items return the same map.
		/// </summary>
		public Dictionary<string, ItemData> items { get { return _items; } }
		public List<ItemData> Chests { get { return _chests; } }
		/// <summary>
		/// SpecialItems and RouletteItems hand out their lists only as sequences.
		/// </summary>
		public IEnumerable<ItemData> SpecialItems { get { return _specialItems; } }
		public IEnumerable<ItemData> RouletteItems { get { return _rouletteItems; } }
		public Dictionary<string, List<ModuleData>> Modules { get { return _modules; } }
		public Dictionary<string, CustomerData> Customers { get { return _customers; } }
		public Dictionary<string, AdventureData> Adventures { get { return _adventures; } }
		public Dictionary<string, List<AchievementData>> AchievementFamilies { get { return _achievementFamilies; } }
		public Dictionary<string, ImprovementData> Improvements { get { return _improvements; } }
		public Dictionary<string, List<ImprovementData>> ImprovementFamilies { get { return _improvementFamilies; } }
		public Dictionary<string, List<ImprovementUnlockData>> ImprovementUnlocks { get { return _improvementUnlocks; } }
		public Dictionary<string, TutorialData> tutorials { get { return _tutorials; } }
		public Dictionary<string, GemPackageData> gemPackages { get { return _gemPackages; } }
		public IEnumerable<GemPackageData> GemPackages { get { return gemPackageList; } }
		public Dictionary<string, StarterPackageData> starterPackages { get { return _starterPackages; } }
		public Dictionary<string, CharmsData> charms { get { return _charms; } }
		public List<ShopCustomizationData> ShopCustomizations { get { return shopCustomizationList; } }
		public Dictionary<string, ShopCustomizationData> ShopCustomizationsMap { get { return _shopCustomizationsMap; } }
		public Dictionary<string, ShopkeeperCustomizationData> shopkeeperCustomizationsData { get { return _shopkeeperCustomizations; } }
		public Dictionary<string, CityCustomizationData> cityCustomizationsData { get { return _cityCustomizations; } }
		public Dictionary<string, DailyGoalData> dailygoals { get { return _dailygoals; } }
		public Dictionary<string, TransmuterData> transmuter { get { return _transmuter; } }

		public StaticData() { }

		/// <summary>
		/// Must run, and succeed, before Init, because Init walks every list it fills. A truncated
		/// stream throws EndOfStreamException from the reader partway through.
		/// </summary>
		public void DeSerialize(BinaryReader reader)
		{
			string magic = reader.ReadString();
			int version = reader.ReadInt32();
			// A wrong header stops before any table is read, so no field is half-filled from a
			// file of another layout.
			if (magic != MAGIC || version != VERSION)
				throw new InvalidDataException(string.Format("Static data header {0}/{1}, expected {2}/{3}", magic, version, MAGIC, VERSION));

			// The two constant records are read directly, with no count in front of them.
			constants = new ConstantsData();
			constants.DeSerialize(reader);
			cvcConstants = new CvcConstantsData();
			cvcConstants.DeSerialize(reader);
			itemList = ReadTable(reader, (ItemData x, BinaryReader r) => x.DeSerialize(r));
			itemUnlocks = ReadTable(reader, (ItemUnlockData x, BinaryReader r) => x.DeSerialize(r));
			itemParents = ReadTable(reader, (ItemParentData x, BinaryReader r) => x.DeSerialize(r));
			moduleList = ReadTable(reader, (ModuleData x, BinaryReader r) => x.DeSerialize(r));
			moduleSpecialities = ReadTable(reader, (ModuleSpecialityData x, BinaryReader r) => x.DeSerialize(r));
			workerList = ReadTable(reader, (WorkerData x, BinaryReader r) => x.DeSerialize(r));
			workerLevels = ReadTable(reader, (WorkerLevelData x, BinaryReader r) => x.DeSerialize(r));
			customerList = ReadTable(reader, (CustomerData x, BinaryReader r) => x.DeSerialize(r));
			heroLevels = ReadTable(reader, (HeroLevelData x, BinaryReader r) => x.DeSerialize(r));
			quests = ReadTable(reader, (QuestData x, BinaryReader r) => x.DeSerialize(r));
			adventureList = ReadTable(reader, (AdventureData x, BinaryReader r) => x.DeSerialize(r));
			achievements = ReadTable(reader, (AchievementData x, BinaryReader r) => x.DeSerialize(r));
			improvementList = ReadTable(reader, (ImprovementData x, BinaryReader r) => x.DeSerialize(r));
			fameLevels = ReadTable(reader, (FameLevelData x, BinaryReader r) => x.DeSerialize(r));
			shopLevels = ReadTable(reader, (ShopLevelData x, BinaryReader r) => x.DeSerialize(r));
			// The three slot tables share one record layout, so only their position in the stream
			// tells them apart.
			craftSlots = ReadTable(reader, (SlotData x, BinaryReader r) => x.DeSerialize(r));
			questSlots = ReadTable(reader, (SlotData x, BinaryReader r) => x.DeSerialize(r));
			employeeSlots = ReadTable(reader, (SlotData x, BinaryReader r) => x.DeSerialize(r));
			tutorialList = ReadTable(reader, (TutorialData x, BinaryReader r) => x.DeSerialize(r));
			// The nine curve tables likewise share CurveData and are told apart only by their
			// order here.
			craftingCurves = ReadTable(reader, (CurveData x, BinaryReader r) => x.DeSerialize(r));
			goldCurves = ReadTable(reader, (CurveData x, BinaryReader r) => x.DeSerialize(r));
			energyCurves = ReadTable(reader, (CurveData x, BinaryReader r) => x.DeSerialize(r));
			investCurve = ReadTable(reader, (CurveData x, BinaryReader r) => x.DeSerialize(r));
			questCurves = ReadTable(reader, (CurveData x, BinaryReader r) => x.DeSerialize(r));
			repairCurves = ReadTable(reader, (CurveData x, BinaryReader r) => x.DeSerialize(r));
			resourceT1Curves = ReadTable(reader, (CurveData x, BinaryReader r) => x.DeSerialize(r));
			resourceT2Curves = ReadTable(reader, (CurveData x, BinaryReader r) => x.DeSerialize(r));
			resourceT3Curves = ReadTable(reader, (CurveData x, BinaryReader r) => x.DeSerialize(r));
			gemPackageList = ReadTable(reader, (GemPackageData x, BinaryReader r) => x.DeSerialize(r));
			starterPackageList = ReadTable(reader, (StarterPackageData x, BinaryReader r) => x.DeSerialize(r));
			charmList = ReadTable(reader, (CharmsData x, BinaryReader r) => x.DeSerialize(r));
			shopCustomizationList = ReadTable(reader, (ShopCustomizationData x, BinaryReader r) => x.DeSerialize(r));
			shopkeeperCustomizationList = ReadTable(reader, (ShopkeeperCustomizationData x, BinaryReader r) => x.DeSerialize(r));
			cityCustomizationList = ReadTable(reader, (CityCustomizationData x, BinaryReader r) => x.DeSerialize(r));
			powers = ReadTable(reader, (PowerData x, BinaryReader r) => x.DeSerialize(r));
			pvpPowers = ReadTable(reader, (PvpPowerData x, BinaryReader r) => x.DeSerialize(r));
			pvpEloLevels = ReadTable(reader, (PvPEloLevelData x, BinaryReader r) => x.DeSerialize(r));
			pvpCoinLevels = ReadTable(reader, (PvPCoinLevelData x, BinaryReader r) => x.DeSerialize(r));
			pvPSeasonRewards2 = ReadTable(reader, (PvPSeasonRewards2 x, BinaryReader r) => x.DeSerialize(r));
			bulks = ReadTable(reader, (BulkData x, BinaryReader r) => x.DeSerialize(r));
			cvcs = ReadTable(reader, (CvcData x, BinaryReader r) => x.DeSerialize(r));
			cvcLeaderboardPrizes = ReadTable(reader, (CvcLeaderboardPrizesByUidData x, BinaryReader r) => x.DeSerialize(r));
			cvcLevels = ReadTable(reader, (CvcLevelsData x, BinaryReader r) => x.DeSerialize(r));
			cvcGoldInvestRate = ReadTable(reader, (CvcInvestGoldData x, BinaryReader r) => x.DeSerialize(r));
			cvcGemsInvestRate = ReadTable(reader, (CvcInvestGemsData x, BinaryReader r) => x.DeSerialize(r));
			cvcDominateGemsRate = ReadTable(reader, (CvcDominateGemsData x, BinaryReader r) => x.DeSerialize(r));
			cvcDominateMatchMakingData = ReadTable(reader, (CvcDominateMatchMakingData x, BinaryReader r) => x.DeSerialize(r));
			cvcContribute = ReadTable(reader, (CvcContributeData x, BinaryReader r) => x.DeSerialize(r));
			cvcContributeScaling = ReadTable(reader, (CvcContributeScalingData x, BinaryReader r) => x.DeSerialize(r));
			pves = ReadTable(reader, (PveData x, BinaryReader r) => x.DeSerialize(r));
			pveLevels = ReadTable(reader, (PveLevelData x, BinaryReader r) => x.DeSerialize(r));
			pveDifficulties = ReadTable(reader, (PveDifficultyData x, BinaryReader r) => x.DeSerialize(r));
			dailygoalList = ReadTable(reader, (DailyGoalData x, BinaryReader r) => x.DeSerialize(r));
			transmuterList = ReadTable(reader, (TransmuterData x, BinaryReader r) => x.DeSerialize(r));
			rouletteLevels = ReadTable(reader, (RouletteLevelData x, BinaryReader r) => x.DeSerialize(r));
			rouletteStreaks = ReadTable(reader, (RouletteStreakData x, BinaryReader r) => x.DeSerialize(r));

			// A writer whose layout drifted from a reader ends anywhere but on the marker.
			string end = reader.ReadString();
			if (end != END_MARKER)
				throw new InvalidDataException("Static data does not end on its marker: a table layout does not match");
		}

		static List<T> ReadTable<T>(BinaryReader reader, Action<T, BinaryReader> read) where T : new()
		{
			// The count is a UInt16, so a table holds at most 65535 records. A count of 0 yields
			// an empty list, never null.
			int count = reader.ReadUInt16();
			List<T> list = new List<T>(count);
			for (int i = 0; i < count; i++)
			{
				// Each record starts from its parameterless constructor and is then filled in
				// place by the table's own DeSerialize.
				T record = new T();
				read(record, reader);
				list.Add(record);
			}
			return list;
		}

		/// <summary>
		/// Builds the maps, derived records and the WORKERS/CUSTOMERS orders. On a duplicate key
		/// the first record wins.
		/// </summary>
		public void Init()
		{
			_items = ToMap(itemList, x => x.uid);
			// Items of type "ch" go into _chests sorted by level. _rouletteItems keeps every other
			// item, including those of type "si".
			_chests = itemList.Where(x => x.type == "ch").OrderBy(x => x.level).ToList();
			_specialItems = itemList.Where(x => x.type == "si").ToList();
			_rouletteItems = itemList.Where(x => x.type != "ch").ToList();
			_itemUnlocks = ToMap(itemUnlocks, x => ItemUnlockKey(x.item, x.level));
			_itemParents = ToMap(itemParents, x => x.item);

			_modules = new Dictionary<string, List<ModuleData>>();
			// Sorting before grouping makes every family list ascending by level. OrderBy is
			// stable, so equal levels keep their file order.
			foreach (ModuleData m in moduleList.OrderBy(x => x.level))
				Utils.AddValueToList(_modules, m.family, m);
			_moduleSpecialities = ToMap(moduleSpecialities, x => x.family);

			_workers = ToMap(workerList, x => x.uid);
			// Cleared before refilling, so calling Init again does not append a second copy of the
			// uids.
			WORKERS.Clear();
			WORKERS.AddRange(workerList.Select(x => x.uid));
			_customers = ToMap(customerList, x => x.uid);
			CUSTOMERS.Clear();
			CUSTOMERS.AddRange(customerList.Select(x => x.uid));

			_quests = ToMap(quests, x => x.uid);
			_adventures = ToMap(adventureList, x => x.uid);
			_achievements = ToMap(achievements, x => x.uid);
			_achievementFamilies = new Dictionary<string, List<AchievementData>>();
			foreach (AchievementData a in achievements.OrderBy(x => x.level))
				Utils.AddValueToList(_achievementFamilies, a.family, a);

			_improvements = ToMap(improvementList, x => x.uid);
			_improvementFamilies = new Dictionary<string, List<ImprovementData>>();
			foreach (ImprovementData i in improvementList.OrderBy(x => x.level))
				Utils.AddValueToList(_improvementFamilies, i.family, i);
			_improvementUnlocks = new Dictionary<string, List<ImprovementUnlockData>>();
			// Runs over the unsorted list, and the ContainsKey check keeps the first improvement
			// per uid, matching the first-wins rule of ToMap.
			foreach (ImprovementData i in improvementList)
			{
				List<ImprovementUnlockData> unlocks = BuildImprovementUnlocks(i);
				if (unlocks.Count > 0 && !_improvementUnlocks.ContainsKey(i.uid))
					_improvementUnlocks.Add(i.uid, unlocks);
			}

			_tutorials = ToMap(tutorialList, x => x.uid);
			_gemPackages = ToMap(gemPackageList, x => x.uid);
			_starterPackages = ToMap(starterPackageList, x => x.uid);
			_charms = ToMap(charmList, x => x.uid);
			// Build runs on every record before the map is made, including records whose texture
			// repeats an earlier one and so never enters the map.
			foreach (ShopCustomizationData s in shopCustomizationList)
				s.Build();
			_shopCustomizationsMap = ToMap(shopCustomizationList, x => x.texture);
			_shopkeeperCustomizations = ToMap(shopkeeperCustomizationList, x => x.uid);
			_cityCustomizations = ToMap(cityCustomizationList, x => x.uid);
			_powers = ToMap(powers, x => x.uid);
			_pvpPowers = ToMap(pvpPowers, x => x.uid);

			foreach (BulkData b in bulks)
				b.Build();
			_bulks = ToMap(bulks, x => x.uid);

			Dictionary<string, CvcLeaderboardPrizesByUidData> prizes = ToMap(cvcLeaderboardPrizes, x => x.uid);
			// Each CvcData takes its leaderboard rewards from the prize record with the same uid.
			// When no such record exists it gets an empty list, so leaderboardRewards is set
			// either way.
			foreach (CvcData c in cvcs)
			{
				c.Build();
				CvcLeaderboardPrizesByUidData p;
				if (prizes.TryGetValue(c.uid, out p))
					c.BuildLeaderboardRewards(p);
				else
					c.leaderboardRewards = new List<CvcLeaderboardPrizesData>();
			}
			_cvcs = ToMap(cvcs, x => x.uid);

			foreach (PveData p in pves)
				p.Build();
			_pves = ToMap(pves, x => x.uid);

			_dailygoals = ToMap(dailygoalList, x => x.uid);
			_transmuter = ToMap(transmuterList, x => x.uid);
			// Replaced by a copy sorted by streak, so the table no longer keeps file order after
			// Init.
			rouletteStreaks = rouletteStreaks.OrderBy(x => x.streak).ToList();
		}

		static Dictionary<string, T> ToMap<T>(List<T> list, Func<T, string> key)
		{
			// Records with a null key are left out entirely. Later duplicates are dropped
			// silently, so the map can hold fewer entries than the list.
			Dictionary<string, T> map = new Dictionary<string, T>();
			foreach (T record in list)
			{
				string k = key(record);
				if (k != null && !map.ContainsKey(k))
					map.Add(k, record);
			}
			return map;
		}

		static string ItemUnlockKey(string uid, long level)
		{
			// Example: item "x" at level 3 gives the key "x#3", so each level of an item is a
			// separate entry.
			return string.Format("{0}#{1}", uid, level);
		}

		/// <summary>
		/// An improvement lists what it opens in its own columns; each filled column is one unlock,
		/// unlocked at the improvement's level. A resource comes first: the module cards find the
		/// improvement of a resource by its first unlock.
		/// </summary>
		static List<ImprovementUnlockData> BuildImprovementUnlocks(ImprovementData i)
		{
			List<ImprovementUnlockData> unlocks = new List<ImprovementUnlockData>();
			// The remaining columns follow in a fixed order: hero, adventure, worker, then
			// population. Example: an improvement at level 4 with both resource and worker filled
			// yields two unlocks, both with unlockedAt 4.
			if (!string.IsNullOrEmpty(i.resource))
				unlocks.Add(new ImprovementUnlockData(ImprovementUnlockData.Type.Resource, i.resource, i.resourceRate) { unlockedAt = i.level });
			if (!string.IsNullOrEmpty(i.hero))
				unlocks.Add(new ImprovementUnlockData(ImprovementUnlockData.Type.Hero, i.hero, i.heroMaxLevel) { unlockedAt = i.level });
			if (!string.IsNullOrEmpty(i.adventure))
				unlocks.Add(new ImprovementUnlockData(ImprovementUnlockData.Type.Adventure, i.adventure, i.adventureMaxFloor) { unlockedAt = i.level });
			if (!string.IsNullOrEmpty(i.worker))
				unlocks.Add(new ImprovementUnlockData(ImprovementUnlockData.Type.Worker, i.worker, i.workerMaxLevel) { unlockedAt = i.level });
			if (i.population > 0)
				unlocks.Add(new ImprovementUnlockData(ImprovementUnlockData.Type.Population, "population", i.population) { unlockedAt = i.level });
			return unlocks;
		}

		static T AtLevel<T>(List<T> list, long level) where T : class
		{
			if (list == null || list.Count == 0)
				return null;
			// Levels past the table keep the last row (the maximum level).
			int index = (int)Math.Max(0, Math.Min(level, list.Count - 1));
			return list[index];
		}

		static T AtIndex<T>(List<T> list, long index) where T : class
		{
			// Unlike AtLevel, an out-of-range index returns null instead of clamping, which
			// callers read as nothing left.
			if (list == null || index < 0 || index >= list.Count)
				return null;
			return list[(int)index];
		}

		static T Find<T>(Dictionary<string, T> map, string key) where T : class
		{
			T value;
			// A null key returns null without touching the map, since Dictionary rejects null
			// keys.
			if (key != null && map.TryGetValue(key, out value))
				return value;
			return null;
		}

		public ItemData FindItem(string uid) { return Find(_items, uid); }

		public ItemParentData FindItemParent(string uid) { return Find(_itemParents, uid); }

		public ItemUnlockData FindItemUnlock(string uid, long level) { return Find(_itemUnlocks, ItemUnlockKey(uid, level)); }

		/// <summary>
		/// The level-th row of a module family (levels start at 1), null past the family's top.
		/// </summary>
		public ModuleData FindModule(string family, long level)
		{
			List<ModuleData> levels;
			if (family == null || !_modules.TryGetValue(family, out levels))
				return null;
			// Matches on the level field rather than position, so a level missing from the family
			// also returns null.
			return levels.FirstOrDefault(x => x.level == level);
		}

		public ModuleSpecialityData FindModuleSpeciality(ModuleData module)
		{
			return module == null ? null : Find(_moduleSpecialities, module.family);
		}

		/// <summary>
		/// The first level of the module family whose speciality is the given discipline.
		/// </summary>
		public ModuleData FindModuleByDiscipline(string discipline)
		{
			// Scans the specialities in file order and takes the first match; an unknown
			// discipline returns null.
			ModuleSpecialityData spec = moduleSpecialities.FirstOrDefault(x => x.speciality == ModuleSpecialityData.Speciality.Discipline && x.specialityUid == discipline);
			return spec == null ? null : FindModule(spec.family, 1);
		}

		public WorkerData FindWorker(string uid) { return Find(_workers, uid); }

		/// <summary>
		/// What opens a worker up to a level: the lowest improvement whose worker max level covers
		/// it, else the first achievement that unlocks the worker; null when nothing does.
		/// </summary>
		public WorkerUnlockData FindWorkerUnlock(string uid, long level)
		{
			// Example: improvements allowing a worker up to level 5 at improvement level 2 and up
			// to 10 at level 6. Asking for level 7 picks the level 6 improvement. The achievement
			// fallback ignores the requested level.
			ImprovementData improvement = improvementList
				.Where(x => x.worker == uid && x.workerMaxLevel >= level)
				.OrderBy(x => x.level)
				.FirstOrDefault();
			if (improvement != null)
				return new WorkerUnlockData(WorkerUnlockData.Type.Improvement, level, improvement);

			AchievementData achievement = achievements.Where(x => x.unlock == uid).OrderBy(x => x.level).FirstOrDefault();
			if (achievement != null)
				return new WorkerUnlockData(WorkerUnlockData.Type.Achievement, level, achievement);
			return null;
		}

		public CustomerData FindCustomer(string uid) { return Find(_customers, uid); }

		public HeroLevelData GetHeroLevel(long level) { return AtLevel(heroLevels, level); }

		public WorkerLevelData GetWorkerLevel(long level) { return AtLevel(workerLevels, level); }

		public FameLevelData GetFameLevel(long level) { return AtLevel(fameLevels, level); }

		public ShopLevelData GetShopLevelData(long level) { return AtLevel(shopLevels, level); }

		/// <summary>
		/// Slot tables are indexed by the number of slots already unlocked; null when none is left.
		/// </summary>
		public SlotData FindCraftSlot(int unlocked) { return AtIndex(craftSlots, unlocked); }

		public SlotData FindQuestSlot(int unlocked) { return AtIndex(questSlots, unlocked); }

		public SlotData FindEmployeeSlot(long index) { return AtIndex(employeeSlots, index); }

		public AdventureData FindAdventure(string uid) { return Find(_adventures, uid); }

		/// <summary>
		/// Floors count from 1 (QuestInfo, the floor buttons, the tavern card's reward slots);
		/// floor n pays the adventure's reward n (the first one below floor 1, the last past the
		/// fifth).
		/// </summary>
		public AdventureRewardData FindAdventureRewardData(string uid, long floor)
		{
			AdventureData adventure = FindAdventure(uid);
			if (adventure == null)
				return null;
			string[] rewards = { adventure.reward1, adventure.reward2, adventure.reward3, adventure.reward4, adventure.reward5 };
			// Example: floor 0 gives reward1, floor 3 gives reward3, and floor 7 gives reward5.
			int index = (int)Math.Max(0, Math.Min(floor - 1, rewards.Length - 1));
			return ParseAdventureReward(rewards[index]);
		}

		/// <summary>
		/// "uid:q1-q2,n1-n2" an item (qualities, quantities), "gold,n1-n2" or "gems,n1-n2", and
		/// "uid|alt" a recipe; a single number stands for both ends of its range.
		/// </summary>
		static AdventureRewardData ParseAdventureReward(string reward)
		{
			// An empty column gives a None reward with zero amounts rather than null.
			if (string.IsNullOrEmpty(reward))
				return new AdventureRewardData(AdventureRewardData.Type.None, string.Empty, 0, 0, 0, 0);

			string[] recipe = reward.Split('|');
			// Only a string with exactly one '|' becomes a recipe, with uid taken from the part
			// before it and quantity 1.
			if (recipe.Length == 2)
				return new AdventureRewardData(AdventureRewardData.Type.Recipe, recipe[0], 1, 1, 0, 0);

			long min, max, minQ, maxQ;
			string[] item = reward.Split(':');
			if (item.Length == 2)
			{
				// Example: "x:2-3,5" gives qualities 2 to 3 and quantity 5 to 5. Without a comma
				// the quantity is 1.
				string[] values = item[1].Split(',');
				ParseRange(values[0], out minQ, out maxQ);
				ParseRange(values.Length > 1 ? values[1] : "1", out min, out max);
				return new AdventureRewardData(AdventureRewardData.Type.Item, item[0], min, max, minQ, maxQ);
			}

			string[] currency = reward.Split(',');
			ParseRange(currency.Length > 1 ? currency[1] : "0", out min, out max);
			// Any currency name other than "gems" is treated as gold; "gold,10-20" gives 10 to 20.
			AdventureRewardData.Type type = currency[0] == "gems" ? AdventureRewardData.Type.Gems : AdventureRewardData.Type.Gold;
			return new AdventureRewardData(type, currency[0], min, max, 0, 0);
		}

		static void ParseRange(string text, out long min, out long max)
		{
			string[] ends = text.Split('-');
			// Convert.ToInt64 throws FormatException on text that is not a number. A single number
			// such as "5" gives 5 to 5.
			min = Convert.ToInt64(ends[0]);
			max = ends.Length > 1 ? Convert.ToInt64(ends[1]) : min;
		}

		/// <summary>
		/// Quest uids are the hero uid followed by the two-digit story index.
		/// </summary>
		public QuestData FindQuest(string uid) { return Find(_quests, uid); }

		public QuestRewardData FindQuestRewardData(string uid)
		{
			QuestData quest = FindQuest(uid);
			// The reward string is parsed again on every call; an unknown quest uid returns null.
			return quest == null ? null : QuestRewardData.Parse(quest.reward);
		}

		public AchievementData FindAchievement(string uid) { return Find(_achievements, uid); }

		public string FindImprovementName(ImprovementData improvement, bool withLevel = false)
		{
			if (improvement == null)
				return string.Empty;
			if (withLevel)
				return string.Format("{0} {1}", improvement.name, improvement.level);
			return improvement.name;
		}

		public IEnumerable<ImprovementUnlockData> FindImprovementUnlocks(ImprovementData improvement)
		{
			List<ImprovementUnlockData> unlocks;
			// Improvements with no derived unlocks, and null, both give an empty sequence rather
			// than null.
			if (improvement != null && _improvementUnlocks.TryGetValue(improvement.uid, out unlocks))
				return unlocks;
			return Enumerable.Empty<ImprovementUnlockData>();
		}

		/// <summary>
		/// A city PvE tier opens when the city's PvE level reaches the tier's mLevel.
		/// </summary>
		public ImprovementUnlockData GetPveUnlock(int tier)
		{
			// The tier is a 0-based row of pveLevels; a tier past the table returns null.
			PveLevelData level = AtIndex(pveLevels, tier);
			if (level == null)
				return null;
			return new ImprovementUnlockData(ImprovementUnlockData.Type.Building, "pve", tier) { unlockedAt = level.mLevel };
		}

		public CvcData FindCvc(string uid) { return Find(_cvcs, uid); }

		public PveData FindPve(string uid) { return Find(_pves, uid); }

		public PvpPowerData FindPvPPower(string uid) { return Find(_pvpPowers, uid); }

		public PowerData FindPower(string uid) { return Find(_powers, uid); }

		public BulkData FindBulk(string uid) { return Find(_bulks, uid); }

		public CharmsData GetCharmData(string uid) { return Find(_charms, uid); }

		/// <summary>
		/// Season reward rows hold the bottom rank of their band in ascending order (row 0 is the
		/// player's own); a rank gets the first band that reaches it, null past the last.
		/// </summary>
		public PvPSeasonRewards GetRankReward(long rank)
		{
			PvPSeasonRewards2 row = FindRankRow(rank);
			if (row == null)
				return null;
			return new PvPSeasonRewards() { rank = row.rank, gems = row.gems, iconName = row.iconName };
		}

		public string GetLevelIconName(long rank)
		{
			// Ranks at or below the constant pvpNoIconRanking get no icon, even when a band covers
			// them.
			if (rank <= constants.pvpNoIconRanking)
				return string.Empty;
			PvPSeasonRewards2 row = FindRankRow(rank);
			return row == null ? string.Empty : row.iconName;
		}

		PvPSeasonRewards2 FindRankRow(long rank)
		{
			if (rank <= 0)
				return null;
			// Row 0 is skipped. Example with band ranks 10, 100 and 1000 in rows 1 to 3: rank 50
			// gets row 2, and rank 5000 gets null.
			for (int i = 1; i < pvPSeasonRewards2.Count; i++)
			{
				if (rank <= pvPSeasonRewards2[i].rank)
					return pvPSeasonRewards2[i];
			}
			return null;
		}

		/// <summary>
		/// Contribution points by item level (levels start at 1), the top row past the table.
		/// </summary>
		public float GetCvcContributeItemDpPoints(int itemLevel)
		{
			// Item level 1 reads row 0; levels past the table keep the top row, and an empty table
			// gives 0 points.
			CvcContributeData row = AtLevel(cvcContribute, itemLevel - 1);
			return row == null ? 0f : row.points;
		}

		public float GetCvcContributeScaleFactor(int index)
		{
			CvcContributeScalingData row = AtLevel(cvcContributeScaling, index);
			// An empty scaling table gives a factor of 1, so contributions are left unscaled.
			return row == null ? 1f : row.scaling;
		}

		public long GetCvcContributePurchaseSlotCost(int index)
		{
			CvcContributeScalingData row = AtLevel(cvcContributeScaling, index);
			// An empty scaling table falls back to the single gem cost in cvcConstants.
			return row == null ? cvcConstants.cvcContributePurchaseGemCost : row.cost;
		}

		public string GetText(string key)
		{
			// Both text lookups go to the game's text service and do not depend on any table here.
			return Game.instance.text.GetText(key);
		}

		public string GetDialog(string key, bool format = false)
		{
			return Game.instance.text.GetDialogsText(key, format);
		}
	}
}
