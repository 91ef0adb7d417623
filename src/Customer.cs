using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Bellanor
{
	/// <summary>
	/// A hero of the player. QuestAt is negative while the hero is out on a quest;
	/// LocalNextQuestAt is when the hero can go again (resting, or injured when Injured is set).
	/// Proficiencies are the hero data's fields named after the item types ("ws", "ah"...), each a
	/// rank "A" to "D" or empty when the hero cannot use that type. The seven equipment slots are
	/// the server's "wp", "bd", "ht", "gv", "bt", "us" and "jw" (the "equip" key of the hero
	/// commands).
	/// </summary>
	[NetworkObjectMetaData]
	public class Customer : BaseNpc
	{
		public enum EquipmentType
		{
			Weapon,
			BodyArmor,
			HelmetArmor,
			GloveArmor,
			BootArmor,
			Usable,
			Jewelry,
			NUM_EQUIPMENT
		}

		/// <summary>
		/// The proficiency ranks, best first.
		/// </summary>
		public static readonly List<string> PROFICIENCIES = new List<string>() { "A", "B", "C", "D" };

		static readonly string[] EQUIPMENT_KEYS = { "wp", "bd", "ht", "gv", "bt", "us", "jw" };

		public class Proficiency
		{
			public string type;
			public string rank;

			public Proficiency(string type, string rank)
			{
				this.type = type;
				this.rank = rank ?? string.Empty;
			}
		}

		public class PowerInfo
		{
			public PowerData power;
			public long levelReq;

			public PowerInfo(PowerData power, long levelReq)
			{
				this.power = power;
				this.levelReq = levelReq;
			}
		}

		public class PvpPowerInfo
		{
			public PvpPowerData pvpPowerData;
			public long storyReq;

			public PvpPowerInfo(PvpPowerData pvpPowerData, long storyReq)
			{
				this.pvpPowerData = pvpPowerData;
				this.storyReq = storyReq;
			}
		}

		public class HeroPowerInfo
		{
			/// <summary>
			/// Total power, boosts included.
			/// </summary>
			public double power;

			/// <summary>
			/// The part of power that comes from powers and boosts.
			/// </summary>
			public double boostPower;
		}

		/// <summary>
		/// Modifiers of one hero (or of the whole party): AddValue sums a power's modifierValue
		/// into its modifierField. party_survival is the one the quest screens read directly;
		/// "power" multiplies the hero's power (0.1 is +10%).
		/// </summary>
		public class Powers
		{
			public string heroUid;
			public double party_survival;

			Dictionary<string, double> _values = new Dictionary<string, double>();

			public Powers()
			{
			}

			/// <summary>
			/// The hero's own powers ("hero" target) reached by level; leader-only ones count for
			/// the leader alone.
			/// </summary>
			public Powers(Customer customer, bool isLeader)
			{
				heroUid = customer.Uid;
				foreach (PowerInfo info in customer.PowersInfo)
				{
					if (info.power == null || info.levelReq > customer.Level)
						continue;
					if (info.power.target != "hero")
						continue;
					if (info.power.condition == "leader" && !isLeader)
						continue;

					AddValue(info.power.modifierField, info.power.modifierValue);
				}
			}

			public void AddValue(string field, double value)
			{
				if (string.IsNullOrEmpty(field))
					return;

				if (field == "party_survival")
				{
					party_survival += value;
					return;
				}

				double current;
				_values.TryGetValue(field, out current);
				_values[field] = current + value;
			}

			public double GetValue(string field)
			{
				if (field == "party_survival")
					return party_survival;

				double value;
				return _values.TryGetValue(field, out value) ? value : 0d;
			}
		}

		[NetworkObjectAttributeAlias("questAt")]
		public Field<long> QuestAt;

		[NetworkObjectAttributeAlias("story")]
		public Field<long> Story;

		[NetworkObjectAttributeAlias("secondsNextQuestIn")]
		public FieldTime LocalNextQuestAt;

		[NetworkObjectAttributeAlias("locked")]
		public Field<bool> Locked;

		[NetworkObjectAttributeAlias("injured")]
		public Field<bool> Injured;

		/// <summary>
		/// The story step whose pvp power the hero uses (0: none chosen).
		/// </summary>
		[NetworkObjectAttributeAlias("pvpPower")]
		public Field<long> PvpPower;

		[NetworkObjectAttributeAlias("wp")]
		public CustomerEquipment Weapon;
		[NetworkObjectAttributeAlias("bd")]
		public CustomerEquipment BodyArmor;
		[NetworkObjectAttributeAlias("ht")]
		public CustomerEquipment HelmetArmor;
		[NetworkObjectAttributeAlias("gv")]
		public CustomerEquipment GloveArmor;
		[NetworkObjectAttributeAlias("bt")]
		public CustomerEquipment BootArmor;
		[NetworkObjectAttributeAlias("us")]
		public CustomerEquipment Usable;
		[NetworkObjectAttributeAlias("jw")]
		public CustomerEquipment Jewel;

		/// <summary>
		/// Level and xp before the last hero update (0: not recorded), for the result screens.
		/// </summary>
		public long oldLevel;
		public long oldXp;

		CustomerData _data;
		List<PowerInfo> _powersInfo;
		Powers _powers;

		public Customer()
		{
		}

		#region Data
		public CustomerData data
		{
			get
			{
				if (_data == null && !string.IsNullOrEmpty(Uid.value))
					_data = Game.instance.data.FindCustomer(Uid.value);
				return _data;
			}
		}

		/// <summary>
		/// The hero's class ("fighter", "rogue", "magic").
		/// </summary>
		public string Type
		{
			get { return data != null ? data.classtype : string.Empty; }
		}

		public string headTextureName
		{
			get { return (string)Uid + "_head"; }
		}

		public string dialogAssetName
		{
			get { return data != null && !string.IsNullOrEmpty(data.hdAsset) ? data.hdAsset : (string)Uid + "_hd"; }
		}

		public override long nextLevelXp
		{
			get { return LevelXp(Level.value + 1); }
		}

		public long oldNextLevelXp
		{
			get { return LevelXp(oldLevel + 1); }
		}

		long LevelXp(long level)
		{
			HeroLevelData levelData = Game.instance.data.GetHeroLevel(level);
			if (levelData == null)
				return 0;

			float scale = data != null && data.multiplier > 0 ? data.multiplier : 1f;
			return Convert.ToInt64(Math.Floor(levelData.xp * (double)scale));
		}

		/// <summary>
		/// The level the hero can reach now: a "uid_max_level" modifier when the city gives one,
		/// else the game's maximum.
		/// </summary>
		public long maxLevel
		{
			get
			{
				var modifier = Game.instance.user != null ? Game.instance.user.Modifier.value : null;
				string key = (string)Uid + "_max_level";
				if (modifier != null && modifier.ContainsKey(key))
					return Convert.ToInt64(modifier[key]);
				return Game.instance.data.Constants.maximumHeroLevel;
			}
		}

		/// <summary>
		/// What opens the next levels: the lowest city improvement of this hero covering the
		/// level, else the achievement unlocking it.
		/// </summary>
		public HeroUnlockData unlock
		{
			get
			{
				long level = Level.value;
				string uid = Uid.value;
				ImprovementData improvement = Game.instance.data.improvementList
					.Where(x => x.hero == uid && x.heroMaxLevel >= level)
					.OrderBy(x => x.level)
					.FirstOrDefault();
				if (improvement != null)
					return new HeroUnlockData(HeroUnlockData.Type.City, improvement.heroMaxLevel, improvement);

				AchievementData achievement = Game.instance.data.achievements.FirstOrDefault(x => x.unlock == uid && x.level >= level);
				if (achievement != null)
					return new HeroUnlockData(HeroUnlockData.Type.Achievement, achievement.level, achievement);
				return null;
			}
		}

		/// <summary>
		/// The hero's story quests, in order.
		/// </summary>
		public List<QuestData> allQuestsData
		{
			get
			{
				string uid = Uid.value;
				return Game.instance.data.quests.Where(x => x.hero == uid).OrderBy(x => x.index).ToList();
			}
		}

		/// <summary>
		/// The hero's next story quest (Story counts the ones done); the last one once all are
		/// done, null for a hero without story.
		/// </summary>
		public QuestData availableQuestData
		{
			get
			{
				List<QuestData> quests = allQuestsData;
				if (quests.Count == 0)
					return null;

				QuestData next = quests.FirstOrDefault(x => x.index >= Story.value);
				return next ?? quests[quests.Count - 1];
			}
		}

		/// <summary>
		/// How many companions the hero can lead: one per companionNLevel constant reached.
		/// </summary>
		public int maximumQuestCompanions
		{
			get
			{
				ConstantsData c = Game.instance.data.Constants;
				int[] levels = { c.companion1Level, c.companion2Level, c.companion3Level, c.companion4Level, c.companion5Level };
				int count = 0;
				for (int i = 0; i < levels.Length && i < Quest.MAX_COMPANIONS; ++i)
				{
					if (Level.value >= levels[i])
						++count;
				}
				return count;
			}
		}
		#endregion

		#region State
		public bool isLocked { get { return Locked.value; } }

		/// <summary>
		/// A locked hero the player's level allows to recruit.
		/// </summary>
		public bool isRecruitable
		{
			get { return Locked.value && data != null && Game.instance.user != null && Game.instance.user.Level >= data.recruit; }
		}

		public bool InQuest { get { return QuestAt.value < 0; } }

		public bool IsBusy { get { return InQuest || LocalNextQuestAt.Get() > DateTime.Now; } }

		public bool IsReady { get { return !isLocked && !IsBusy; } }

		public bool IsInjured { get { return !InQuest && Injured.value && LocalNextQuestAt.Get() > DateTime.Now; } }

		/// <summary>
		/// Gems to end the rest now, priced on the quest curve over the seconds left.
		/// </summary>
		public long healGemCost
		{
			get
			{
				double seconds = Math.Ceiling((LocalNextQuestAt.Get() - DateTime.Now).TotalSeconds);
				if (seconds <= 0)
					return 0;
				return (long)Math.Ceiling(Game.instance.data.questCurves.applySegmentedCurve((long)seconds));
			}
		}
		#endregion

		#region Equipment
		public CustomerEquipment GetEquipment(EquipmentType type)
		{
			switch (type)
			{
				case EquipmentType.Weapon: return Weapon;
				case EquipmentType.BodyArmor: return BodyArmor;
				case EquipmentType.HelmetArmor: return HelmetArmor;
				case EquipmentType.GloveArmor: return GloveArmor;
				case EquipmentType.BootArmor: return BootArmor;
				case EquipmentType.Usable: return Usable;
				case EquipmentType.Jewelry: return Jewel;
				default: return null;
			}
		}

		public Dictionary<EquipmentType, CustomerEquipment> equipments
		{
			get
			{
				var result = new Dictionary<EquipmentType, CustomerEquipment>();
				for (int i = 0; i < (int)EquipmentType.NUM_EQUIPMENT; ++i)
					result.Add((EquipmentType)i, GetEquipment((EquipmentType)i));
				return result;
			}
		}

		/// <summary>
		/// The server's slot key ("wp"...) of a slot.
		/// </summary>
		public string GetEquipmentType(EquipmentType type)
		{
			int i = (int)type;
			return i >= 0 && i < EQUIPMENT_KEYS.Length ? EQUIPMENT_KEYS[i] : null;
		}

		/// <summary>
		/// The slot key of an item type ("ws" gives "wp"), or the key itself.
		/// </summary>
		public string GetEquipmentType(string itemTypeOrKey)
		{
			CustomerEquipment equipment;
			EquipmentType slot;
			if (TryGetSlot(itemTypeOrKey, out slot, out equipment))
				return GetEquipmentType(slot);
			return null;
		}

		bool TryGetSlot(string typeOrKey, out EquipmentType slot, out CustomerEquipment equipment)
		{
			slot = EquipmentType.NUM_EQUIPMENT;
			equipment = null;
			if (string.IsNullOrEmpty(typeOrKey))
				return false;

			int index = Array.IndexOf(EQUIPMENT_KEYS, typeOrKey);
			if (index >= 0)
			{
				slot = (EquipmentType)index;
			}
			else
			{
				foreach (var kv in InventoryItem.ITEM_TYPES)
				{
					if (kv.Value.Contains(typeOrKey))
					{
						slot = kv.Key;
						break;
					}
				}
			}

			equipment = GetEquipment(slot);
			return equipment != null;
		}

		public bool HasEquipedType(string typeOrKey)
		{
			EquipmentType slot;
			CustomerEquipment equipment;
			return TryGetSlot(typeOrKey, out slot, out equipment) && !string.IsNullOrEmpty(equipment.uid.value);
		}

		public bool HasBrokenEquipmentByType(string typeOrKey)
		{
			EquipmentType slot;
			CustomerEquipment equipment;
			return TryGetSlot(typeOrKey, out slot, out equipment) && !string.IsNullOrEmpty(equipment.uid.value) && equipment.broken.value;
		}

		IEnumerable<CustomerEquipment> Equipped()
		{
			for (int i = 0; i < (int)EquipmentType.NUM_EQUIPMENT; ++i)
			{
				CustomerEquipment equipment = GetEquipment((EquipmentType)i);
				if (equipment != null && !string.IsNullOrEmpty(equipment.uid.value))
					yield return equipment;
			}
		}

		public bool HasBrokenItems
		{
			get { return Equipped().Any(x => x.broken.value); }
		}

		/// <summary>
		/// An equipped item the hero is not adequate enough for (below the set threshold).
		/// </summary>
		public bool HasInadequateItems
		{
			get
			{
				foreach (CustomerEquipment equipment in Equipped())
				{
					ItemData item = Game.instance.data.FindItem(equipment.uid.value);
					if (item != null && GetItemAdequacy(item.level, item.type) < Game.instance.data.Constants.equipmentAdequacyThreshold)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Gold to repair every broken item the hero wears.
		/// </summary>
		public long BrokenItemsRepairCost
		{
			get
			{
				long cost = 0;
				foreach (CustomerEquipment equipment in Equipped())
				{
					if (equipment.broken.value)
						cost += InventoryItem.CalculateRepairCost(equipment.uid.value, (int)equipment.quality.value);
				}
				return cost;
			}
		}
		#endregion

		#region Proficiency
		/// <summary>
		/// The hero's rank for an item type, "" when the hero cannot use it.
		/// </summary>
		public string GetProficiencyForType(string type)
		{
			if (string.IsNullOrEmpty(type) || data == null)
				return string.Empty;

			FieldInfo field = typeof(CustomerData).GetField(type);
			if (field == null || field.FieldType != typeof(string))
				return string.Empty;

			return (field.GetValue(data) as string) ?? string.Empty;
		}

		public Proficiency GetWeaponProficiency(string type)
		{
			return new Proficiency(type, GetProficiencyForType(type));
		}

		/// <summary>
		/// The item types the hero holds at a rank.
		/// </summary>
		public List<string> GetWeaponsProficiencies(string rank)
		{
			var result = new List<string>();
			foreach (var types in InventoryItem.ITEM_TYPES.Values)
			{
				foreach (string type in types)
				{
					if (GetProficiencyForType(type) == rank && !result.Contains(type))
						result.Add(type);
				}
			}
			return result;
		}

		public bool CanUseItemType(string type)
		{
			return PROFICIENCIES.Contains(GetProficiencyForType(type));
		}

		static float ProficiencyMultiplier(string rank)
		{
			ConstantsData c = Game.instance.data.Constants;
			switch (rank)
			{
				case "A": return c.weaponProficiencyMultiplierA;
				case "B": return c.weaponProficiencyMultiplierB;
				case "C": return c.weaponProficiencyMultiplierC;
				case "D": return c.weaponProficiencyMultiplierD;
				default: return 0f;
			}
		}

		/// <summary>
		/// How well the hero fits an item, 0 to 1: rank A starts at 1 and each rank below loses
		/// itemAdequacyProficiencyValue; every level the item is above the hero loses
		/// itemAdequacyLevelDeltaValue. A type the hero cannot use is 0.
		/// </summary>
		public float GetItemAdequacy(long itemLevel, string type)
		{
			int rank = PROFICIENCIES.IndexOf(GetProficiencyForType(type));
			if (rank < 0)
				return 0f;

			ConstantsData c = Game.instance.data.Constants;
			float adequacy = 1f - rank * c.itemAdequacyProficiencyValue;
			long delta = itemLevel - Level.value;
			if (delta > 0)
				adequacy -= delta * c.itemAdequacyLevelDeltaValue;

			return Math.Max(0f, Math.Min(1f, adequacy));
		}

		/// <summary>
		/// The chance an item breaks on a quest: none from zeroBreakChanceThreshold up, else
		/// (1 - adequacy)^itemAdequacyToBreakChancePower, at least minimumBreakChance, scaled by the
		/// item quality's multiplier.
		/// </summary>
		public float GetItemBreakChance(float adequacy, int quality)
		{
			ConstantsData c = Game.instance.data.Constants;
			if (adequacy >= c.zeroBreakChanceThreshold)
				return 0f;

			float chance = (float)Math.Pow(Math.Max(0f, 1f - adequacy), c.itemAdequacyToBreakChancePower);
			chance = Math.Max(chance, c.minimumBreakChance);

			switch (quality)
			{
				case 1: chance *= c.breakChanceQuality1Mult; break;
				case 2: chance *= c.breakChanceQuality2Mult; break;
				case 3: chance *= c.breakChanceQuality3Mult; break;
				case 4: chance *= c.breakChanceQuality4Mult; break;
				case 5: chance *= c.breakChanceQuality5Mult; break;
			}

			return Math.Max(0f, Math.Min(1f, chance));
		}
		#endregion

		#region Quests
		/// <summary>
		/// The item (uid, minimum quality) the quest asks this hero to carry; an empty uid when it
		/// asks none.
		/// </summary>
		public KeyValuePair<string, long> GetRequiredItem(QuestData questData)
		{
			if (questData == null)
				return new KeyValuePair<string, long>(string.Empty, 0);

			string uid = Uid.value;
			if (questData.hero == uid)
				return new KeyValuePair<string, long>(questData.equipment0 ?? string.Empty, questData.q0);

			for (int j = 1; j <= Quest.MAX_COMPANIONS; j++)
			{
				var companion = typeof(QuestData).GetField("companion" + j);
				if (companion != null && (companion.GetValue(questData) as string) == uid)
				{
					var equipment = typeof(QuestData).GetField("equipment" + j);
					var quality = typeof(QuestData).GetField("q" + j);
					string itemUid = equipment != null ? equipment.GetValue(questData) as string : null;
					long itemQuality = quality != null ? Convert.ToInt64(quality.GetValue(questData)) : 0;
					return new KeyValuePair<string, long>(itemUid ?? string.Empty, itemQuality);
				}
			}

			return new KeyValuePair<string, long>(string.Empty, 0);
		}

		/// <summary>
		/// True when the hero wears the item at the quality or better (nothing asked: true).
		/// </summary>
		public bool HasRequiredItem(string itemUid, long quality)
		{
			if (string.IsNullOrEmpty(itemUid))
				return true;

			return Equipped().Any(x => x.uid.value == itemUid && x.quality.value >= quality);
		}
		#endregion

		#region Powers
		/// <summary>
		/// The powers of the hero's data (l1/l1P...) with the level each needs, then those the
		/// worn items grant at their quality. Cached until ResetHeroPowers.
		/// </summary>
		public List<PowerInfo> PowersInfo
		{
			get
			{
				if (_powersInfo == null)
					_powersInfo = BuildPowersInfo();
				return _powersInfo;
			}
		}

		List<PowerInfo> BuildPowersInfo()
		{
			var result = new List<PowerInfo>();
			CustomerData d = data;
			if (d != null)
			{
				AddPower(result, d.l1P, d.l1);
				AddPower(result, d.l2P, d.l2);
				AddPower(result, d.l3P, d.l3);
			}

			User owner = Game.instance.user;
			if (owner != null)
			{
				foreach (CustomerEquipment equipment in Equipped())
				{
					InventoryItem item = owner.FindInventoryItemByUid(equipment.uid.value);
					if (item == null)
						continue;

					for (long level = 1; level <= item.Level.value; ++level)
					{
						ItemUnlockData unlockData = item.GetUnlock(level);
						if (unlockData != null && unlockData.type == ItemUnlockData.Type.Power && unlockData.bonusQuantity <= equipment.quality.value)
							AddPower(result, unlockData.bonus, 0);
					}
				}
			}
			return result;
		}

		static void AddPower(List<PowerInfo> list, string powerUid, long levelReq)
		{
			if (string.IsNullOrEmpty(powerUid))
				return;

			PowerData power = Game.instance.data.FindPower(powerUid);
			if (power != null)
				list.Add(new PowerInfo(power, levelReq));
		}

		/// <summary>
		/// The hero's own powers (as a leader), cached until ResetHeroPowers.
		/// </summary>
		public Powers powers
		{
			get
			{
				if (_powers == null)
					_powers = new Powers(this, true);
				return _powers;
			}
		}

		public void ResetHeroPowers()
		{
			_powersInfo = null;
			_powers = null;
		}

		/// <summary>
		/// Pvp powers come from the hero data each time; nothing is cached, so a reset only
		/// tells the listeners of the pvp power choice.
		/// </summary>
		public void ResetHeroPvPPowers()
		{
			PvpPower.FireChangeEvent();
		}

		/// <summary>
		/// Hero power: the level's base power plus every unbroken worn item's power (by quality)
		/// scaled by the hero's rank for it, plus the equipment set bonus when all seven slots
		/// fit; then the "power" modifier of the given powers adds boostPower.
		/// </summary>
		public HeroPowerInfo GetHeroPowerInfo(Powers heroPowers)
		{
			ConstantsData c = Game.instance.data.Constants;
			HeroLevelData levelData = Game.instance.data.GetHeroLevel(Level.value);
			double total = levelData != null ? levelData.power : 0;

			int fitting = 0;
			foreach (CustomerEquipment equipment in Equipped())
			{
				ItemData item = Game.instance.data.FindItem(equipment.uid.value);
				if (item == null)
					continue;

				if (GetItemAdequacy(item.level, item.type) >= c.equipmentAdequacyThreshold)
					++fitting;

				if (equipment.broken.value)
					continue;

				double itemPower = item.power * EquipQualityMultiplier((int)equipment.quality.value);
				total += itemPower * ProficiencyMultiplier(GetProficiencyForType(item.type));
			}

			if (fitting == (int)EquipmentType.NUM_EQUIPMENT)
				total *= 1d + c.equipmentSetBonus;

			var info = new HeroPowerInfo();
			double bonus = heroPowers != null ? heroPowers.GetValue("power") : 0d;
			info.boostPower = total * bonus;
			info.power = total + info.boostPower;
			return info;
		}

		static double EquipQualityMultiplier(int quality)
		{
			ConstantsData c = Game.instance.data.Constants;
			switch (quality)
			{
				case 1: return c.quality1EquipMultiplier;
				case 2: return c.quality2EquipMultiplier;
				case 3: return c.quality3EquipMultiplier;
				case 4: return c.quality4EquipMultiplier;
				case 5: return c.quality5EquipMultiplier;
				default: return 1d;
			}
		}
		#endregion
	}
}
