using System.Collections.Generic;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// The city's iso map: one building per improvement family the city owns (at its highest
	/// level) and per active city customization, laid out in a fixed order. New buildings spawn
	/// and upgraded ones level up with their effects; a construction almost paid for plays its
	/// boost. The city editor focuses buildings and previews upgrades. A tap on an improvement
	/// building opens its detail.
	/// </summary>
	public class ViewCityMap : View
	{
		public class BuildingInfo
		{
			/// <summary>
			/// While false (the city editor is open), city changes do not refresh the upgrade
			/// previews.
			/// </summary>
			public static bool ON_CITY_CHANGE_EDIT_UPGRADE = true;

			public string family;
			public string uid;
			public int level;
			public bool isImprovement;
			public GameObject building;
			public GameObject upgradePreview;
		}

		public const string BUILDING_ASSET = "city_";
		public const int GRID_COLUMNS = 4;
		public const int GRID_STEP = 12;
		/// <summary>
		/// Share of the next level's cost invested from which the construction plays its boost.
		/// </summary>
		public const float BOOST_RATIO = 0.9f;
		public const float FOCUS_ZOOM = 10f;

		Transform _root;
		IsoCamera _isoCamera;
		City _city;
		bool _dirty;
		Dictionary<string, BuildingInfo> _buildings = new Dictionary<string, BuildingInfo>();
		List<string> _order = new List<string>();
		string _focused;
		float _zoomBeforeFocus;
		Vector3 _positionBeforeFocus;

		public override bool poolView
		{
			get { return true; }
		}

		public IsoCamera isoCamera
		{
			get { return _isoCamera; }
		}

		public BuildingInfo GetBuilding(string family)
		{
			BuildingInfo info;
			return _buildings.TryGetValue(family, out info) ? info : null;
		}

		protected override void OnViewShow()
		{
			base.OnViewShow();
			_city = Game.instance.currentCity;
			if (_root == null)
			{
				_root = new GameObject("CityMap").transform;
				_root.SetParent(transform, false);
				GameObject cameraObject = new GameObject("IsoCamera");
				cameraObject.transform.SetParent(transform, false);
				cameraObject.AddComponent<Camera>();
				_isoCamera = cameraObject.AddComponent<IsoCamera>();
				cameraObject.transform.position = new Vector3(0f, GRID_STEP, -100f);
				_isoCamera.SetZoom(25f);
			}
			if (_isoCamera != null)
			{
				_isoCamera.gameObject.SetActive(true);
			}
			Refresh(true);
			Subscribe();
		}

		protected override void OnViewHide()
		{
			Unsubscribe();
			if (_isoCamera != null)
			{
				_isoCamera.gameObject.SetActive(false);
			}
			base.OnViewHide();
		}

		protected override void OnViewShutdown()
		{
			Unsubscribe();
			foreach (BuildingInfo info in _buildings.Values)
			{
				DestroyBuilding(info);
			}
			_buildings.Clear();
			_order.Clear();
			base.OnViewShutdown();
		}

		void OnDestroy()
		{
			Unsubscribe();
		}

		void Subscribe()
		{
			if (_city == null)
			{
				return;
			}
			_city.improvements.data.onChange += OnCityChange;
			_city.investments.data.onChange += OnCityChange;
			_city.customizations.onChange += OnCityChange;
			_city.customizations.onChildChange += OnCityChange;
		}

		void Unsubscribe()
		{
			if (_city == null)
			{
				return;
			}
			_city.improvements.data.onChange -= OnCityChange;
			_city.investments.data.onChange -= OnCityChange;
			_city.customizations.onChange -= OnCityChange;
			_city.customizations.onChildChange -= OnCityChange;
		}

		void OnCityChange(object sender, CallbackArg e)
		{
			_dirty = true;
		}

		void Update()
		{
			if (_dirty && visible)
			{
				_dirty = false;
				Refresh(false);
				// With the city editor closed, a city change drops the upgrade previews.
				if (BuildingInfo.ON_CITY_CHANGE_EDIT_UPGRADE)
				{
					ResetBuildingsUpgrades();
				}
			}
		}

		/// <summary>
		/// Brings the buildings in line with the city.
		/// </summary>
		void Refresh(bool initial)
		{
			if (_city == null)
			{
				return;
			}

			Dictionary<string, KeyValuePair<string, int>> wanted = new Dictionary<string, KeyValuePair<string, int>>();
			HashSet<string> improvementFamilies = new HashSet<string>();
			foreach (string uid in _city.improvements.GetEnumerable())
			{
				ImprovementData data;
				if (!Game.instance.data.Improvements.TryGetValue(uid, out data))
				{
					continue;
				}
				KeyValuePair<string, int> known;
				if (!wanted.TryGetValue(data.family, out known) || known.Value < data.level)
				{
					wanted[data.family] = new KeyValuePair<string, int>(data.uid, data.level);
				}
				improvementFamilies.Add(data.family);
			}
			foreach (CityCustomization customization in _city.customizations)
			{
				CityCustomizationData data = customization.data;
				if (!customization.active || data == null || wanted.ContainsKey(data.family))
				{
					continue;
				}
				wanted[data.family] = new KeyValuePair<string, int>(data.uid, data.level);
			}

			// Gone buildings go.
			foreach (string family in new List<string>(_buildings.Keys))
			{
				if (!wanted.ContainsKey(family))
				{
					DestroyBuilding(_buildings[family]);
					_buildings.Remove(family);
				}
			}

			foreach (KeyValuePair<string, KeyValuePair<string, int>> entry in wanted)
			{
				string family = entry.Key;
				BuildingInfo info = GetBuilding(family);
				if (info == null)
				{
					info = new BuildingInfo { family = family, isImprovement = improvementFamilies.Contains(family) };
					_buildings[family] = info;
					if (!_order.Contains(family))
					{
						_order.Add(family);
					}
				}
				if (info.uid == entry.Value.Key && info.building != null)
				{
					continue;
				}

				bool levelUp = info.building != null && entry.Value.Value > info.level;
				DestroyBuilding(info);
				info.uid = entry.Value.Key;
				info.level = entry.Value.Value;
				info.building = CreateBuilding(info, BUILDING_ASSET + info.uid, PositionOf(family));
				if (!initial)
				{
					if (levelUp)
					{
						Game.instance.fxManager.BuildingPlayLevelUp(info.building);
					}
					else
					{
						Game.instance.fxManager.BuildingSpawn(info.building);
					}
				}
			}

			UpdateBoosts();
		}

		/// <summary>
		/// A building whose next level is almost paid for plays its boost.
		/// </summary>
		void UpdateBoosts()
		{
			foreach (BuildingInfo info in _buildings.Values)
			{
				if (!info.isImprovement || info.building == null)
				{
					continue;
				}
				GameCityObject cityObject = info.building.GetComponent<GameCityObject>();
				ImprovementData next = _city.GetNextFamilyImprovementData(info.family);
				bool almostDone = next != null && next.amount > 0
					&& _city.investments.GetInvestment(info.family) >= next.amount * BOOST_RATIO;
				if (almostDone && !cityObject.boosting)
				{
					Game.instance.fxManager.BuildingStartBuildingBoost(info.building);
				}
				else if (!almostDone && cityObject.boosting)
				{
					Game.instance.fxManager.BuildingStopBuildingBoost(info.building);
				}
			}
		}

		Vector3 PositionOf(string family)
		{
			int index = _order.IndexOf(family);
			if (index < 0)
			{
				_order.Add(family);
				index = _order.Count - 1;
			}
			int x = (index / GRID_COLUMNS) * GRID_STEP;
			int y = (index % GRID_COLUMNS) * GRID_STEP;
			return Floor.GetLocalPosFromIsoPos(x, y);
		}

		/// <summary>
		/// A building: a root holding the map behaviour, with the building's asset under it.
		/// </summary>
		GameObject CreateBuilding(BuildingInfo info, string assetName, Vector3 localPosition)
		{
			GameObject building = new GameObject(assetName);
			building.transform.SetParent(_root, false);
			building.transform.localPosition = localPosition;
			building.AddComponent<BoxCollider2D>();
			building.AddComponent<IsoSorting>();

			GameObject art = Game.instance.assets.CloneGameObject(assetName);
			if (art != null)
			{
				art.name = assetName;
				art.transform.SetParent(building.transform, false);
			}

			GameCityObject cityObject = building.AddComponent<GameCityObject>();
			if (cityObject.anim == null && art != null)
			{
				cityObject.anim = art.GetComponentInChildren<Animation>();
			}
			cityObject.family = info.family;
			cityObject.onClick += OnBuildingClick;
			return building;
		}

		void DestroyBuilding(BuildingInfo info)
		{
			if (info.building != null)
			{
				GameCityObject cityObject = info.building.GetComponent<GameCityObject>();
				if (cityObject != null)
				{
					cityObject.onClick -= OnBuildingClick;
				}
				Destroy(info.building);
				info.building = null;
			}
			if (info.upgradePreview != null)
			{
				Destroy(info.upgradePreview);
				info.upgradePreview = null;
			}
		}

		/// <summary>
		/// An improvement building opens its detail: the owned level, maxed when no higher one
		/// exists.
		/// </summary>
		void OnBuildingClick(GameCityObject cityObject)
		{
			if (!canClick || _city == null)
			{
				return;
			}
			BuildingInfo info = GetBuilding(cityObject.family);
			if (info == null || !info.isImprovement)
			{
				return;
			}
			ViewCity viewCity = Game.instance.views.GetLayoutView<ViewCity>();
			if (viewCity == null)
			{
				return;
			}
			ImprovementData current = _city.GetImprovementData(info.family);
			ImprovementData next = _city.GetNextFamilyImprovementData(info.family);
			if (current == null)
			{
				return;
			}
			viewCity.OnImprovementControlClick(current, next == null);
		}

		/// <summary>
		/// Centres and zooms on a building (or where it would stand).
		/// </summary>
		public void FocusOnBuilding(string family)
		{
			if (_isoCamera == null)
			{
				return;
			}
			if (_focused == null)
			{
				_zoomBeforeFocus = _isoCamera.zoom;
				_positionBeforeFocus = _isoCamera.localPosition;
			}
			_focused = family;
			Vector3 target = _root.position + PositionOf(family);
			_isoCamera.SetWantedZoomAndPosition(FOCUS_ZOOM, target.x, target.y, -1f);
		}

		public void UnFocusBuilding()
		{
			if (_focused == null || _isoCamera == null)
			{
				return;
			}
			_focused = null;
			_isoCamera.SetWantedZoomAndPosition(_zoomBeforeFocus, _positionBeforeFocus.x, _positionBeforeFocus.y, -1f);
		}

		/// <summary>
		/// Shows (or takes away) what the family's building would look like at its next level.
		/// </summary>
		public void ShowBuildingUpgrade(string family, bool show)
		{
			BuildingInfo info = GetBuilding(family);
			if (info == null)
			{
				if (!show)
				{
					return;
				}
				info = new BuildingInfo { family = family, level = 0 };
				_buildings[family] = info;
			}
			if (info.upgradePreview != null)
			{
				Destroy(info.upgradePreview);
				info.upgradePreview = null;
			}
			if (!show)
			{
				if (info.building != null)
				{
					info.building.SetActive(true);
				}
				if (info.building == null && info.uid == null)
				{
					_buildings.Remove(family);
				}
				return;
			}

			ImprovementData next = _city != null ? _city.GetNextFamilyImprovementData(family) : null;
			string previewUid = next != null ? next.uid : family + "01";
			info.upgradePreview = CreateBuilding(info, BUILDING_ASSET + previewUid, PositionOf(family));
			info.upgradePreview.name = "Preview_" + previewUid;
			if (info.building != null)
			{
				info.building.SetActive(false);
			}
		}

		/// <summary>
		/// Takes every upgrade preview away and shows the buildings again.
		/// </summary>
		public void ResetBuildingsUpgrades()
		{
			foreach (string family in new List<string>(_buildings.Keys))
			{
				BuildingInfo info = _buildings[family];
				if (info.upgradePreview != null)
				{
					Destroy(info.upgradePreview);
					info.upgradePreview = null;
				}
				if (info.building != null)
				{
					info.building.SetActive(true);
				}
				else if (info.uid == null)
				{
					_buildings.Remove(family);
				}
			}
		}
	}
}
