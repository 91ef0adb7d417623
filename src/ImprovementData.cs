/*
 * Defines one level of a building improvement and its boosts, read from a binary stream.
 * DeSerialize reads the scalar fields, then a count-prefixed list of collective boosts, then one
 * of individual boosts, then the hash. Each BoostData reads its own four fields from the same
 * reader, so the writer must follow that exact order.
 */
using System.Collections.Generic;
using System.IO;

namespace Bellanor
{
	public class BoostData 
	{
		public enum CollectiveBoostType
		{
			None = 0,
			CustomerPower = 1,
			Discipline = 2,
			DisciplineCapacity = 3,
			QuestTime = 4,
			ResourceRate = 5,
			WorkerXp = 6,
			PlayerXp = 7,
			Upgrade = 8
		}

		public enum IndividualBoostType
		{
			None = 0,
			CustomerXp = 1,
			QuestTime = 2,
			ResourceQuantity = 3,
			WorkerXp = 4,
			PlayerXp = 5,
			Energy = 6,
			Upgrade = 7
		}

		public string modifies;
		public float val;
		public string op;
		/// <summary>
		/// One raw int is viewed through either enum. For example, 4 reads as QuestTime through
		/// collectiveBoostType but as WorkerXp through individualBoostType, so callers must pick
		/// the view that matches the list.
		/// </summary>
		public int type;

		public CollectiveBoostType collectiveBoostType
		{ 
			// Casting an int outside the enum's range gives an unnamed value rather than an error.
			get { return (CollectiveBoostType)type; }
		}

		public IndividualBoostType individualBoostType
		{ 
			get { return (IndividualBoostType)type; }
		}


		public void DeSerialize(BinaryReader reader)
		{
			modifies = reader.ReadString();
			val = reader.ReadSingle();
			op = reader.ReadString();
			type = reader.ReadInt32();
		}
	}


	public class ImprovementData
	{
		public string uid;
		public string family;
		public int level;
		public long amount;
		public string parent;
		public int population;
		public int tavern;
		public string resource;
		public int resourceRate;
		public string worker;
		public int workerMaxLevel;
		public string hero;
		public int heroMaxLevel;
		public string adventure;
		public int adventureMaxFloor;
		public string collective;
		public string individual;
		public List<BoostData> collectives;
		public List<BoostData> individuals;
		public string hash;

		public string name
		{ 
			get { return Game.instance.text.GetImprovementsText(this); }
		}

		// Every level of a building shares its family's art.
		public string assetName
		{
			get { return family; }
		}

		public void DeSerialize(BinaryReader reader)
		{
			uid = reader.ReadString ();
			family = reader.ReadString ();
			level = reader.ReadInt32 ();
			// amount is a full 64-bit value; the counts and levels that follow are narrower,
			// 16-bit or single bytes.
			amount = reader.ReadInt64 ();
			parent = reader.ReadString ();
			population = (int)reader.ReadInt16 ();
			tavern = (int)reader.ReadByte ();
			resource = reader.ReadString ();
			resourceRate = (int)reader.ReadInt16 ();
			worker = reader.ReadString ();
			workerMaxLevel = (int)reader.ReadByte ();
			hero = reader.ReadString ();
			heroMaxLevel = (int)reader.ReadByte ();
			adventure = reader.ReadString ();
			adventureMaxFloor = (int)reader.ReadByte ();
			collective = reader.ReadString ();
			individual = reader.ReadString ();
			uint collectiveCount = (uint)reader.ReadUInt16 ();
			collectives = new List<BoostData> ((int)collectiveCount);
			// The count is unsigned 16-bit. The loop bound is Capacity, which equals that count
			// for a list just built with it, so a count of zero reads no boosts.
			for (int i = 0; i < collectives.Capacity; i++) 
			{
				var boost = new BoostData ();
				boost.DeSerialize (reader);
				collectives.Add (boost);
			}
			uint individualCount = (uint)reader.ReadUInt16 ();
			individuals = new List<BoostData> ((int)individualCount);
			for (int i = 0; i < individuals.Capacity; i++) 
			{
				var boost = new BoostData ();
				boost.DeSerialize (reader);
				individuals.Add (boost);
			}
			hash = reader.ReadString ();
		}
	}
}
