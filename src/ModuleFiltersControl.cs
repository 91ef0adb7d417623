/*
 * The filter bar above the module cards labels nine toggles, keeps the user's last choice in the
 * game cookie, and fires RefreshCallback whenever the selection changes. RefreshFilters runs once
 * at Start: it enables every toggle and reselects the saved filter, or falls back to the first
 * toggle.
 */
using UnityEngine;
using System;
using System.Linq;

namespace Bellanor
{
    public class ModuleFiltersControl : Control
    {
        /// <summary>
        /// Filter keys that ModuleCardsControl compares against the selected toggle's userData.
        /// </summary>
        public const string T_WORKSTATIONS = "workstation";
        public const string T_RESOURCES = "resource";
        public const string T_STORAGE = "storage";
        public const string T_RACKS = "rack";
        public const string T_FLOOR = "floor";
        public const string T_OBJECT = "object";
        public const string T_WALL = "wall";
        public const string T_EXTERIOR = "exterior";
        public const string T_LIMBO = "limbo";

        public ButtonsToggleController toggleGroup;

        public Action RefreshCallback;

        public string currentFilter { get { return toggleGroup.selected.userData; } }

        protected override void Start()
        {
            base.Start();

            toggleGroup.OnChange += OnSelectedFilterChange;

            // Labels are assigned by position, so the toggle group needs at least nine toggles in
            // this order.
            toggleGroup.toggles[0].text = Game.instance.text.GetText("modules", true);
            toggleGroup.toggles[1].text = Game.instance.text.GetText("resources", true);
            toggleGroup.toggles[2].text = Game.instance.text.GetText(T_STORAGE, true);
            toggleGroup.toggles[3].text = Game.instance.text.GetText("racks", true);
            toggleGroup.toggles[4].text = Game.instance.text.GetText("floordeco", true);
            toggleGroup.toggles[5].text = Game.instance.text.GetText("furnituredeco", true);
            toggleGroup.toggles[6].text = Game.instance.text.GetText("walldeco", true);
            toggleGroup.toggles[7].text = Game.instance.text.GetText("exteriordeco", true);
            toggleGroup.toggles[8].text = Game.instance.text.GetText(T_LIMBO, true);

            RefreshFilters();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            toggleGroup.OnChange -= OnSelectedFilterChange;
        }

        private void OnSelectedFilterChange()
        {
            // Saved per user under the key user id plus :ModulesFilter and flushed at once, so
            // RefreshFilters can restore it later; RefreshCallback then lets ModuleControl rebuild
            // the cards.
            Game.instance.gameCookie.SetString(Game.instance.user.Id + ":ModulesFilter", currentFilter);
            Game.instance.gameCookie.Flush();

            RefreshCallback.Fire();
        }

        public void RefreshFilters()
        {
            foreach (var toggle in toggleGroup.toggles)
            {
                toggle.isEnabled = true;
            }

            string cookieFilter = Game.instance.gameCookie.GetString(Game.instance.user.Id + ":ModulesFilter", string.Empty);
            if (string.IsNullOrEmpty(cookieFilter) == false)
            {
                // SingleOrDefault throws if two toggles share the saved userData; a saved value
                // that matches no toggle falls through to the first toggle.
                var filterToggle = toggleGroup.toggles.SingleOrDefault(x => x.userData == cookieFilter);
                if (filterToggle != null)
                {
                    toggleGroup.OnToggle(filterToggle);

                    return;
                }
            }

            toggleGroup.OnToggle(toggleGroup.toggles[0]);
        }
    }
}
