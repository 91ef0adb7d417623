/*
 * Wires five floor controls to one QuestInfo, numbers them 1 to 5, selects the first and sets the
 * quest's floor to 1. floors needs at least five entries, and questInfo must be set before Start
 * runs.
 */
using UnityEngine;

namespace Bellanor
{
	public class AdventureFloorsControl : Control 
	{
		public AdventureFloorControl[] floors;

		bool _initialized = false;

		QuestInfo _questInfo;

		public QuestInfo questInfo
		{
			get { return _questInfo; }
			set
			{
				_questInfo = value;
				// Before Start has run, setting the quest only stores it; afterwards it also
				// refreshes all five floors.
				if (_initialized)
				{
					UpdateUI();
				}
			}
		}

		protected override void Start () 
		{
			base.Start();

			//set individual floor data
			floors [0].floorIndex = 1;
			floors [0].data = questInfo;
			floors [0].selected = true;
			floors [0].floorButton.isToggled = true;

			questInfo.floor.Set(1);

			floors [1].floorIndex = 2;
			floors [1].data = questInfo;

			floors [2].floorIndex = 3;
			floors [2].data = questInfo;

			floors [3].floorIndex = 4;
			floors [3].data = questInfo;

			floors [4].floorIndex = 5;
			floors [4].data = questInfo;

			UpdateUI();

			_initialized = true;
		}

		void UpdateUI()
		{
			floors [0].UpdateUI();
			floors [1].UpdateUI();
			floors [2].UpdateUI();
			floors[3].UpdateUI();
			floors[4].UpdateUI();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}
	}
}
