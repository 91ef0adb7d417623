/*
 * Loads a city layout from a binary stream, namely its size plus named building and improvement
 * rectangles, and then indexes them by name. DeSerialize must run before Initialize, and
 * Initialize must run before either lookup, since the maps stay null until then. In debug builds
 * Initialize also compares the layout with the game's improvement families. It adds placeholder
 * tiles for families the layout lacks and logs layout buildings whose names match no family key.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Bellanor
{
	public class BuildingCityData
	{
		public string name;
		public int x;
		public int y;
		public int w;
		public int h;

		public BuildingCityData() { }

		public static BuildingCityData CreateBuildingCityData(string name, int x, int y, int w, int h)
		{
			return new BuildingCityData() { 
				name = name,
				x = x,
				y = y,
				w = w,
				h = h
			};
		}

		public void DeSerialize(BinaryReader reader)
		{
			name = reader.ReadString();
			// Position and size are signed 16-bit values, so each falls within -32768 to 32767.
			x = reader.ReadInt16();
			y = reader.ReadInt16();
			w = reader.ReadInt16();
			h = reader.ReadInt16();
		}
	}

	public class ImprovementCityData
	{
		public string name;
		public bool show;
		public int x;
		public int y;
		public int w;
		public int h;

		public ImprovementCityData() { }

		public void DeSerialize(BinaryReader reader)
		{
			name = reader.ReadString();
			// Any nonzero byte means shown.
			show = reader.ReadByte() == 0 ? false : true;
			x = reader.ReadInt16();
			y = reader.ReadInt16();
			w = reader.ReadInt16();
			h = reader.ReadInt16();
		}
	}

	public class CityData
    {
		public string name;
		public int w;
		public int h;
		public List<BuildingCityData> buildings;
		public List<ImprovementCityData> improvements;
		Dictionary<string, BuildingCityData> _buildingsMap;
		Dictionary<string, ImprovementCityData> _improvementsMap;

	  public CityData() {}

		public BuildingCityData GetBuildingData(string family)
		{
			BuildingCityData bData = null;
			// Returns null when the name is absent; before Initialize the map is null and this
			// throws.
			_buildingsMap.TryGetValue(family, out bData);
			return bData;
		}

		public ImprovementCityData GetImprovementData(string name)
		{
			ImprovementCityData bData = null;
			_improvementsMap.TryGetValue(name, out bData);
			return bData;
		}

		public void Initialize(Dictionary<string, List<ImprovementData>> improvementFamilies)
		{
			_buildingsMap = new Dictionary<string, BuildingCityData>();
			foreach (BuildingCityData bdata in buildings)
			{
				// The first building with a given name wins; later duplicates stay in the list but
				// are only logged, never mapped.
				if (!_buildingsMap.Keys.Contains(bdata.name))
				{
					_buildingsMap.Add(bdata.name, bdata);
				}
				else
				{
					Logger.Log(LogCategory.Data, "Duplicated building name: {0}", bdata.name);
				}
			}

			_improvementsMap = new Dictionary<string, ImprovementCityData>();
			foreach (ImprovementCityData bdata in improvements)
			{
				if (!_improvementsMap.Keys.Contains(bdata.name))
				{
					_improvementsMap.Add(bdata.name, bdata);
				}
				else
				{
					Logger.Log(LogCategory.Data, "Duplicated improvement name: {0}", bdata.name);
				}
			}

			if (UnityEngine.Debug.isDebugBuild)
			{
				int INIT_X = 600;
				int INIT_Y = 350;
				int STACK = 8;
				int startX = INIT_X, startY = INIT_Y;
				int buildingSize = 24;
				string missing = string.Empty;
				foreach(var improvements in improvementFamilies.Values)
				{
					// Only the first improvement's family is checked, so an empty family list
					// throws here.
					var firstImprovement = improvements[0];
					var fam = firstImprovement.family;
					if (!_buildingsMap.Keys.Contains(fam))
					{
						missing += String.Format(" \"{0}\" ", fam);
						BuildingCityData newBuilding = BuildingCityData.CreateBuildingCityData(fam, startX, startY, buildingSize, buildingSize);
						// Placeholders tile from (600, 350) in 24-unit squares. startX wraps once
						// it passes 600 + 8 × 24 = 792, so a row holds tiles at 600, 624 … 792,
						// nine in all, before moving down 24.
						startX += buildingSize;
						if (startX > INIT_X + STACK * buildingSize)
						{
							startX = INIT_X;
							startY += buildingSize;
						}
						buildings.Add(newBuilding);
						// Added to both the list and the map so lookups find placeholders like
						// real entries.
						_buildingsMap.Add(fam, newBuilding);
					}
				}
				if (missing != string.Empty)
				{
					Logger.Log(LogCategory.Data, "Building in game not exist in city.json: \n{0}", missing);
				}

				missing = string.Empty;
				foreach(string name in _buildingsMap.Keys)
				{
					if (!improvementFamilies.Keys.Contains(name))
					{
						missing += String.Format(" \"{0}\" ", name);
					}
				}
				if (missing != string.Empty)
				{
					Logger.Log(LogCategory.Data, "Building in city.json not exist in game: \n{0}", missing);
				}
			}
		}

		public void DeSerialize(BinaryReader reader)
		{
			name = reader.ReadString();
			w = reader.ReadInt16();
			h = reader.ReadInt16();

			uint buildingCount = (uint)reader.ReadUInt16();
			buildings = new List<BuildingCityData>((int)buildingCount);
			// Counts are unsigned 16-bit, at most 65535. The loop bound is Capacity, which equals
			// the count for a list just created with it, so a count of zero reads nothing.
			for (int i = 0; i < buildings.Capacity; i++)
			{
				BuildingCityData building = new BuildingCityData();
				building.DeSerialize(reader);
				buildings.Add(building);
			}

			uint improvementCount = (uint)reader.ReadUInt16();
			improvements = new List<ImprovementCityData>((int)improvementCount);
			for (int j = 0; j < improvements.Capacity; j++)
			{
				ImprovementCityData improvement = new ImprovementCityData();
				improvement.DeSerialize(reader);
				improvements.Add(improvement);
			}
		}
	}
}
