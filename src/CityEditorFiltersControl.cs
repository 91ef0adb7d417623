/*
 * Manages the editor's filter toggles. Start labels the five toggles and maps each key to its
 * CityEditorFilterControl. A toggle change saves the chosen filter per user and fires
 * RefreshCallback, so the editor rebuilds its card list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor
{
    public class CityEditorFiltersControl : Control
    {
        public ButtonsToggleController toggleGroup;
        public Action RefreshCallback;

        public Dictionary<string, CityEditorFilterControl> filters;

        /// <summary>
        /// Reads the key that CityEditorFilterControl stored on the selected toggle, so a toggle
        /// must be selected whenever this is read.
        /// </summary>
        public string currentFilter { get { return toggleGroup.selected.userData; } }

        protected override void Start()
        {
            base.Start();
            toggleGroup.OnChange += OnSelectedFilterChange;
            // Toggle indices 0 to 4 must match the order of the keys added below.
            toggleGroup.toggles[0].text = Game.instance.text.GetText("city_customization_all");
            toggleGroup.toggles[1].text = Game.instance.text.GetText("city_customization_town");
            toggleGroup.toggles[2].text = Game.instance.text.GetText("city_customization_workers");
            toggleGroup.toggles[3].text = Game.instance.text.GetText("city_customization_heroes");
            toggleGroup.toggles[4].text = Game.instance.text.GetText("city_customization_resources");

            filters = new Dictionary<string, CityEditorFilterControl>();
            filters.Add("all", toggleGroup.toggles[0].GetComponent<CityEditorFilterControl>());
            filters.Add("town", toggleGroup.toggles[1].GetComponent<CityEditorFilterControl>());
            filters.Add("workers", toggleGroup.toggles[2].GetComponent<CityEditorFilterControl>());
            filters.Add("heroes", toggleGroup.toggles[3].GetComponent<CityEditorFilterControl>());
            filters.Add("resources", toggleGroup.toggles[4].GetComponent<CityEditorFilterControl>());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            toggleGroup.OnChange -= OnSelectedFilterChange;
        }

        private void OnSelectedFilterChange()
        {
            // The filter is saved per user under the user id followed by :CityEditorFilter. It is
            // flushed at once so the choice is written straight away.
            Game.instance.gameCookie.SetString(Game.instance.user.Id + ":CityEditorFilter", currentFilter);
            Game.instance.gameCookie.Flush();
            Utils.Fire(RefreshCallback);
        }
    }
}
