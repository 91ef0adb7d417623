/*
 * Network-synced achievement records and per-player statistic counters, filled by NetworkObject
 * from server data under the short keys in the alias attributes. Achievement resolves its static
 * definition from game data by uid on demand. AchievementStats can look up any counter by field
 * name at run time.
 */
using UnityEngine;

namespace Bellanor {
	[NetworkObjectMetaData]
	public class Achievement : NetworkObject {
		public static readonly string UNLOCK_HERO = "hero";
		public static readonly string UNLOCK_ADVENTURE = "adventure";
		public static readonly string UNLOCK_WORKER = "worker";

		[NetworkObjectAttributeAlias("uid")]
		public string uid;
		[NetworkObjectAttributeAlias("claimed")]
		public bool claimed;

		private AchievementData _data;
		public AchievementData data {
			get {
				// Looked up on first read and cached. While FindAchievement gives null, the lookup
				// repeats on each read, so uid must be set before the first read or data stays
				// tied to the old uid.
				if (_data == null) {
					_data = Game.instance.data.FindAchievement(uid);
				}
				return _data;
			}
		}
	}

	[NetworkObjectMetaData]
	public class AchievementStats : NetworkObject {

		/// <summary>
		/// Each alias is the key in the server data, while the C# field name is what GetValue
		/// takes.
		/// </summary>
		[NetworkObjectAttributeAlias("gold")]
		public Field<long> gold;
		[NetworkObjectAttributeAlias("layt")]
		public Field<long> layout;

		[NetworkObjectAttributeAlias("blds")]
		public Field<long> blades;
		[NetworkObjectAttributeAlias("stck")]
		public Field<long> sticks;
		[NetworkObjectAttributeAlias("rang")]
		public Field<long> range;
		[NetworkObjectAttributeAlias("tank")]
		public Field<long> tank;
		[NetworkObjectAttributeAlias("spel")]
		public Field<long> spell;
		[NetworkObjectAttributeAlias("rogu")]
		public Field<long> rogue;
		[NetworkObjectAttributeAlias("royl")]
		public Field<long> royals;
		[NetworkObjectAttributeAlias("qust")]
		public Field<long> questgiver;
		[NetworkObjectAttributeAlias("jobm")]
		public Field<long> jobmaker;
		[NetworkObjectAttributeAlias("invt")]
		public Field<long> investor;
		[NetworkObjectAttributeAlias("trdr")]
		public Field<long> trader;
		[NetworkObjectAttributeAlias("stng")]
		public Field<long> silvertongue;
		[NetworkObjectAttributeAlias("hagg")]
		public Field<long> haggler;
		[NetworkObjectAttributeAlias("fact")]
		public Field<long> factory;
		[NetworkObjectAttributeAlias("trnr")]
		public Field<long> trainer;
		[NetworkObjectAttributeAlias("heal")]
		public Field<long> healer;
		[NetworkObjectAttributeAlias("supp")]
		public Field<long> supplies;
		[NetworkObjectAttributeAlias("mrch")]
		public Field<long> merchant;
		[NetworkObjectAttributeAlias("deco")]
		public Field<long> decorator;
		[NetworkObjectAttributeAlias("equp")]
		public Field<long> equipment;
		[NetworkObjectAttributeAlias("hoar")]
		public Field<long> hoarder;
		[NetworkObjectAttributeAlias("deal")]
		public Field<long> dealer;
		[NetworkObjectAttributeAlias("good")]
		public Field<long> good;
		[NetworkObjectAttributeAlias("grat")]
		public Field<long> great;
		[NetworkObjectAttributeAlias("flaw")]
		public Field<long> flawless;
		[NetworkObjectAttributeAlias("epic")]
		public Field<long> epic;
		[NetworkObjectAttributeAlias("legd")]
		public Field<long> legendary;
		[NetworkObjectAttributeAlias("fixr")]
		public Field<long> fixer;
		[NetworkObjectAttributeAlias("sped")]
		public Field<long> speedster;
		[NetworkObjectAttributeAlias("loot")]
		public Field<long> looter;
		[NetworkObjectAttributeAlias("styl")]
		public Field<long> stylish;

		[NetworkObjectAttributeAlias("xp")]
		public Field<long> experience;
		[NetworkObjectAttributeAlias("mast")]
		public Field<long> mastery;
		[NetworkObjectAttributeAlias("tp")]
		public Field<long> timePlayed;
		[NetworkObjectAttributeAlias("lc")]
		public Field<long> loginCount;
		[NetworkObjectAttributeAlias("pvpr")]
		public Field<long> pvpSeasonRank;
		[NetworkObjectAttributeAlias("pvpb")]
		public Field<long> pvpBattles;
		[NetworkObjectAttributeAlias("apls")]
		public Field<long> appealScore;


		/// <summary>
		/// family must be the C# field name, not the alias: GetValue("trader") returns trader's
		/// value, while GetValue("trdr") or an unknown name finds no field and returns -1. GetField
		/// matches public fields of the runtime type and is case-sensitive.
		/// </summary>
		public long GetValue(string family) {
			System.Reflection.FieldInfo info = GetType().GetField(family);
			return info != null ? (info.GetValue(this) as Field<long>).value : -1;
		}
	}
}
