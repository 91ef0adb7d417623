/*
 * Builds the editor's card list from all city customization data and forwards list selections.
 * RefreshItems keeps entries that match the editor's current filter and a family the city has,
 * with one card per family. It sorts them by cost and swaps them into the ListView. Selecting an
 * entry fires onCardSelected with the selected object.
 */
using System;
using System.Collections.Generic;

namespace Bellanor
{
    public class CityEditorCardsControl : Control
    {
        /// <summary>
        /// Must be set before RefreshItems runs, since currentFilter reads through it;
        /// CityEditorControl assigns it in its Start.
        /// </summary>
        public CityEditorControl editorControl { get; set; }
        public ListView listView;

        public Action<object> onCardSelected;

        private string currentFilter { get { return editorControl.filters.currentFilter; } }

        protected override void Start()
        {
            base.Start();
            listView.onObjectSelected += OnSelectedObjectChange;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            listView.onObjectSelected -= OnSelectedObjectChange;
        }

		private void OnSelectedObjectChange()
		{
            // The selected object may be null, for example after RefreshItems clears the
            // selection.
            Utils.Fire(onCardSelected, listView.SelectedObject);
		}

		public void RefreshItems()
		{
            List<object> items = new List<object>();
            Dictionary<string, bool> addedFamily = new Dictionary<string, bool>();
            foreach (CityCustomizationData data in Game.instance.data.cityCustomizationsData.Values)
            {
                if (Game.instance.user.City.improvements.ContainsFamily(data.family))
                {
                    // The key all keeps every kind; any other filter must equal the entry's kind.
                    if (currentFilter != "all" && data.kind != currentFilter) continue;
                    // Keeps the first entry per family that is either not equipped or at the
                    // maximum level. For example, with level 1 equipped, the next non-equipped
                    // level reached for that family becomes the card and later ones are skipped.
                    // Which entry comes first depends on the dictionary's enumeration order.
                    if ( (!Game.instance.user.City.IsCustomizationEquiped(data) && !addedFamily.ContainsKey(data.family)) || 
                         (data.level == Game.instance.data.Constants.cityCustomizationLevels && !addedFamily.ContainsKey(data.family)))
                    {
                        addedFamily.Add(data.family, true);
                        items.Add(data);
                    }
                }
            }
            // The selection is cleared before the new data is swapped in, so no object from the
            // old list stays selected.
            listView.SelectedObject = null;
            editorControl.cardsInCategory = items.Count;
            // Sorts by ascending cost; items with equal cost may end up in any order.
            items.Sort(delegate (object x, object y) {
                CityCustomizationData xC = x as CityCustomizationData;
                CityCustomizationData yC = y as CityCustomizationData;
                return xC.cost.CompareTo(yC.cost);
            });
            listView.SwapData(items);
        }
    }
}
