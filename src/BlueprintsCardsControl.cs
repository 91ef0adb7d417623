/*
 * Shows at most three blueprint cards, one each for heavy, medium and light items, in that order.
 * Only items with rare 1 or 2 qualify, and only if the user has no matching inventory item or
 * cannot craft it. Each bucket is sorted by level, then uid, and only its first item becomes a
 * card. Start fills the list and subscribes to selection, which is forwarded through
 * onCardSelected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Bellanor
{
    public class BlueprintsCardsControl : Control
    {
        public ListView listView;

        public Action<InventoryItemCardControl.CardInfo> onCardSelected;

        private List<ItemData> _heavy;
        private List<ItemData> _medium;
        private List<ItemData> _light;

        protected override void Start()
        {
            base.Start();
            RefreshItems ();

            listView.onObjectSelected += OnSelectedObjectChange;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
			listView.onObjectSelected -= OnSelectedObjectChange;
        }

		public void RefreshItems()
		{
			// GenerateList rebuilds only when a list is null, so clearing this forces a fresh scan
			// on every refresh.
			_heavy = null;
			GenerateList();

			listView.DeleteAll();

			// Add in size order.
			if (_heavy.Count > 0)
				listView.AddItem (new InventoryItemCardControl.CardInfo (InventoryControl.Mode.Blueprint,
					_heavy[0],
					null,
					null,
					null,
					false,
					null));

			if (_medium.Count > 0)
				listView.AddItem (new InventoryItemCardControl.CardInfo (InventoryControl.Mode.Blueprint,
					_medium[0],
					null,
					null,
					null,
					false,
					null));

			if (_light.Count > 0)
				listView.AddItem (new InventoryItemCardControl.CardInfo (InventoryControl.Mode.Blueprint,
					_light[0],
					null,
					null,
					null,
					false,
					null));
		}

		private void GenerateList ()
		{
			if (_heavy == null || _medium == null || _light == null) 
			{
				_heavy = new List<ItemData>();
				_medium = new List<ItemData>();
				_light = new List<ItemData>();

				foreach(ItemData i in Game.instance.data.Items.Values)
				{
					if (i.rare > 0 && i.rare < 3) 
					{
						InventoryItem item = Game.instance.user.FindInventoryItemByUid (i.uid);
						if (item == null || !item.CanCraft)			// For Items without InventoryItem or below craftable level.
						{
							// Heavy is checked first, so a type found in several sets lands in the
							// first matching bucket.
							if (StaticData.BLUEPRINTS_HEAVY.Contains (i.type))
								_heavy.Add (i);
							else if (StaticData.BLUEPRINTS_MEDIUM.Contains (i.type))
								_medium.Add (i);
							else if (StaticData.BLUEPRINTS_LIGHT.Contains (i.type))
								_light.Add (i);
						}
					}
				}

				_heavy.Sort(SortByLevel);
				_medium.Sort(SortByLevel);
				_light.Sort(SortByLevel);
			}
		}

		/// <summary>
		/// Equal levels fall back to uid so the order is deterministic; levels 3 and 5 give -1,
		/// putting the level-3 item first.
		/// </summary>
		private int SortByLevel(ItemData x, ItemData y)
		{
			if (x.level == y.level)
				return x.uid.CompareTo (y.uid);
			else
				return x.level.CompareTo (y.level);
		}

		private void OnSelectedObjectChange()
		{
			// The "as" cast passes null when the selected object is not a CardInfo.
			Utils.Fire(onCardSelected, listView.SelectedObject as InventoryItemCardControl.CardInfo);
		}

		public bool HasBlueprint()
		{
			// True when any bucket produced a card.
			return listView.ItemCount > 0;
		}
    }
}
