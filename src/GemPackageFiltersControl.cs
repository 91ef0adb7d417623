/*
 * Manages the store's four filter toggles: it labels them with localized text, picks the starting
 * filter, and on every change saves the selection under a per-user key and calls RefreshCallback.
 * RefreshFilters chooses gems when ForceFilterGems is set, then clears the flag. Otherwise it
 * restores the saved filter, falling back to the first toggle.
 */
using System;
using System.Linq;

using UnityEngine;
using TMPro;

namespace Bellanor
{
	public class GemPackageFiltersControl : Control
	{
		public ButtonsToggleController toggleGroup;

        /// <summary>
        /// One-shot request consumed by the next RefreshFilters.
        /// </summary>
        public static bool ForceFilterGems = false;

        public string currentFilter {
            // The selected toggle's userData, which GemPackageFilterControl sets from its object
            // name.
            get { return toggleGroup.selected.userData; }
        }

        public Action RefreshCallback;

        public const string FEATURED = "featured";
        public const string PACKS = "packs";
        public const string GEMS = "gems";
        public const string EXTRAS = "extras";

        protected override void Start() {
            base.Start();

            toggleGroup.OnChange += OnSelectedFilterChange;

            int defaultIndex = 0;
            if (Game.instance.adNetworksManager.isEnabled && !Game.instance.user.HasBoughtGems) {
                defaultIndex++;
            }

            // Toggles are indexed in the order featured, packs, gems, extras, so at least four are
            // needed.
            toggleGroup.toggles[0].text = Game.instance.text.GetText("store_featured", true, true, false);
            toggleGroup.toggles[1].text = Game.instance.text.GetText("store_packs", true, true, false);
            toggleGroup.toggles[2].text = Game.instance.text.GetText("store_gems", true, true, false);
            toggleGroup.toggles[3].text = Game.instance.text.GetText("store_extras", true, true, false);

            RefreshFilters();
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            toggleGroup.OnChange -= OnSelectedFilterChange;
        }

        private void OnSelectedFilterChange() {
            // The key is the user Id followed by ":PackagesFilter", e.g. "42:PackagesFilter";
            // Flush is called after every change.
            Game.instance.gameCookie.SetString(String.Format("{0}:PackagesFilter", Game.instance.user.Id), currentFilter);
            Game.instance.gameCookie.Flush();

            Utils.Fire(RefreshCallback);
        }

        public void RefreshFilters() {
            // All toggles are re-enabled before a selection is made.
            foreach (var toggle in toggleGroup.toggles) {
                toggle.isEnabled = true;
            }

            if (ForceFilterGems) {
                toggleGroup.OnToggle(toggleGroup.toggles[2]);
                ForceFilterGems = false;

                return;
            }

            String cookieFilter = Game.instance.gameCookie.GetString(String.Format("{0}:PackagesFilter", Game.instance.user.Id), String.Empty);
            if (!String.IsNullOrEmpty(cookieFilter)) {
                // Find the toggle with this filter.
                var cookieToggle = toggleGroup.toggles.SingleOrDefault(x => x.userData == cookieFilter);
                if (cookieToggle != null) {
                    toggleGroup.OnToggle(cookieToggle);
                } else {
                    // In case the cookie was for a filter we no longer have.
                    toggleGroup.OnToggle(toggleGroup.toggles[0]);
                }
            } else {
                toggleGroup.OnToggle(toggleGroup.toggles[0]);
            }
        }
	}
}
