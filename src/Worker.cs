/*
 * Network-synced worker whose skill points per discipline are fields filled from server aliases.
 * Static worker data, the user's modifiers and the level tables give its xp target, pay, reset
 * cost, max level and unlocked status. DISCIPLINES names the discipline fields, which are read by
 * name through reflection. Each entry therefore has to match a public long field here and, for the
 * change checks, a field of the same name on WorkerData.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Bellanor
{
	[NetworkObjectMetaData()]
	public class Worker : BaseNpc
	{
		[NetworkObjectAttributeAlias("free")]
		public Field<long> free;

		[NetworkObjectAttributeAlias("earned")]
		public long earned;
		[NetworkObjectAttributeAlias("metalworking")]
		public long metalworking;
		[NetworkObjectAttributeAlias("woodworking")]
		public long woodworking;
		[NetworkObjectAttributeAlias("textileworking")]
		public long textileworking;
		[NetworkObjectAttributeAlias("alchemy")]
		public long alchemy;
		[NetworkObjectAttributeAlias("channeling")]
		public long channeling;
		[NetworkObjectAttributeAlias("weaponcrafting")]
		public long weaponcrafting;
		[NetworkObjectAttributeAlias("armormaking")]
		public long armormaking;
		[NetworkObjectAttributeAlias("craftsmanship")]
		public long craftsmanship;
		[NetworkObjectAttributeAlias("jewelry")]
		public long jewelry;
		[NetworkObjectAttributeAlias("enchanting")]
		public long enchanting;
		[NetworkObjectAttributeAlias("tinkering")]
		public long tinkering;
		[NetworkObjectAttributeAlias("mastery")]
		public long mastery;

		/// <summary>
		/// Cached after the first non-null lookup; a null result is looked up again on the next
		/// read.
		/// </summary>
		WorkerData _data;
		/// <summary>
		/// This order sets the order of Disciplines and of the remaining disciplines in
		/// OrderedDisciplines.
		/// </summary>
		public static readonly List<string> DISCIPLINES = new List<string>()
		{
			"metalworking", 
			"woodworking", 
			"textileworking", 
			"alchemy", 
			"channeling", 
			"weaponcrafting", 
			"armormaking", 
			"craftsmanship", 
			"jewelry", 
			"enchanting", 
			"tinkering", 
			"mastery"
		};

		public WorkerData data
		{
			get 
			{
				if (_data == null)
				{
					_data = Game.instance.data.FindWorker((string)(Uid));
				}
				return _data;
			}

		}

		public override long nextLevelXp 
		{
			get 
			{
				// The next level's xp from the table, scaled by the worker's xpScale and rounded
				// by Convert.ToInt64.
				return Convert.ToInt64(Game.instance.data.GetWorkerLevel(Level.value + 1).xp * data.xpScale);
			}
		}	

		/// <summary>
		/// Read from the user's modifier named by Uid plus _max_level, and 0 when that modifier is
		/// absent.
		/// </summary>
		public long maxLevel {
			get {
				if (Game.instance.user.Modifier.value.ContainsKey ((string)(Uid) + "_max_level")) {
					return Convert.ToInt64(Game.instance.user.Modifier.value [(string)(Uid) + "_max_level"]);
				} else {
					return 0;
				}
			}
		}

		/// <summary>
		/// True when Uid appears among the string entries of the user's workers modifier list.
		/// </summary>
		public bool isUnlocked 
		{
			get
			{
				return (Game.instance.user.Modifier.value["workers"] as List<object>).OfType<string>().Contains((string)(Uid));
			}
		}

		public WorkerUnlockData unlock
		{
			get
			{
				return Game.instance.data.FindWorkerUnlock((string)(Uid), Level.value);
			}
		}

		/// <summary>
		/// payBase plus floor((level - 1) ^ hireLevelPower * payBase * payScale), passed through
		/// Utils.roundToNiceNumber. At level 1 the added part is 0 for any positive power.
		/// </summary>
		public long pay 
		{
			get 
			{
				WorkerLevelData levelData = Game.instance.data.GetWorkerLevel(Level.value);
				long baseCost =  data.payBase;
				baseCost += (long)(Mathf.Floor(Mathf.Pow(Level.value - 1, Game.instance.data.Constants.hireLevelPower) * data.payBase * data.payScale));
				
				return Utils.roundToNiceNumber(baseCost);
			}
		}

		/// <summary>
		/// The pay multiplied by workerResetSkillsFactor, floored.
		/// </summary>
		public long resetCost {
			get {
				return (long)Mathf.Floor(pay * Game.instance.data.Constants.workerResetSkillsFactor);
			}
		}

		/// <summary>
		/// Yields every discipline with its current value, in DISCIPLINES order.
		/// </summary>
		public IEnumerable<KeyValuePair<string, long>> Disciplines {
			get {
				foreach (string disc in DISCIPLINES) {
					FieldInfo field = this.GetType ().GetField (disc);
					yield return new KeyValuePair<string, long> (disc, (long)(field.GetValue (this)));
				}
			}
		}

		/// <summary>
		/// Only disciplines with a positive value.
		/// </summary>
		public IEnumerable<string> SpecificDisciplines {
			get {
				foreach (string disc in DISCIPLINES) {
					FieldInfo field = this.GetType ().GetField (disc);
					if ((long)(field.GetValue (this)) > 0) {
						yield return disc;
					}
				}
			}
		}

		/// <summary>
		/// Positive disciplines first, then the rest, each group in DISCIPLINES order. For example,
		/// if only alchemy and jewelry are positive, the result is alchemy, jewelry, metalworking,
		/// woodworking, and so on.
		/// </summary>
		public IEnumerable<string> OrderedDisciplines {
			get {
				List<string> specific = new List<string> ();
				foreach (string disc in SpecificDisciplines) {
					specific.Add (disc);
					yield return disc;
				}
				foreach (string disc in DISCIPLINES) {
					if (!specific.Contains (disc)) {
						yield return disc;
					}
				}
			}
		}

		/// <summary>
		/// Names not in DISCIPLINES return 0 without reflection.
		/// </summary>
		public long GetDiscipline(string discipline) {
			if(DISCIPLINES.Contains(discipline)) {
				FieldInfo field = this.GetType ().GetField (discipline);
				return (long)(field.GetValue (this));
			} else {
				return 0;
			}
		}

		/// <summary>
		/// True if any discipline differs from the WorkerData field of the same name. The data
		/// field is read as int and compared with the long value.
		/// </summary>
		public bool HasDisciplinesBeenChanged
		{
			get
			{
				foreach(KeyValuePair<string, long> pair in Disciplines)
				{
					FieldInfo field = data.GetType().GetField(pair.Key);
					if ((int)field.GetValue(data) != GetDiscipline(pair.Key)) {
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Compares one discipline against its WorkerData field in the same way.
		/// </summary>
		public bool HasDisciplineBeenChanged(string discipline)
		{
			FieldInfo field = data.GetType().GetField(discipline);
			return !((int)field.GetValue(data) == GetDiscipline(discipline));	
		}

		/// <summary>
		/// Texture name built from Uid with a _head suffix.
		/// </summary>
		public string headTextureName {
			get {
				return (string)Uid + "_head";
			}
		}
	}
}//namespace
