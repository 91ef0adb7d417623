/*
 * Shows the city's fame star total on the HUD, adding stars earned in a running PvE event to the
 * stored count. A change to the city's PvE uid, PvE item or fame stars triggers a redraw, and a
 * uid change also drops the cached PvE info so the next read rebuilds it.
 */
using System;
using UnityEngine;
using TMPro;

namespace Bellanor
{
    public class CityFameHudControl : Control
    {
        public TextMeshProUGUI fameStarts;
        private PveInfo _pveInfo;

        protected override void Start()
        {
            base.Start();

            Game.instance.user.City.pveUid.onChange += OnCityPveUidChange;
            Game.instance.user.City.pveItem.onChange += OnCityChange;
            Game.instance.user.City.fameStars.onChange += OnCityChange;

            UpdateUI();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Game.instance.user.City.pveUid.onChange -= OnCityPveUidChange;
            Game.instance.user.City.pveItem.onChange -= OnCityChange;
            Game.instance.user.City.fameStars.onChange -= OnCityChange;
        }

        private PveInfo pveInfo
        {
            get
            {
                // Built lazily, and only while the city has a non-empty PvE uid that has not
                // ended; otherwise it stays null and the check repeats on the next read.
                if (_pveInfo == null && !string.IsNullOrEmpty(Game.instance.currentCity.pveUid) && !Game.instance.currentCity.pveEnded)
                    _pveInfo = new PveInfo(Game.instance.data.FindPve(Game.instance.currentCity.pveUid));
                return _pveInfo;
            }
        }

        private void OnCityPveUidChange(object sender, CallbackArg e)
        {
            _pveInfo = null;
            UpdateUI();
        }

        private void OnCityChange(object sender, CallbackArg e)
        {
            UpdateUI();
        }

        private void UpdateUI()
        {
            Int64 fameStartsCount = Game.instance.currentCity.fameStars;
            if (pveInfo != null)
            {
                // One extra star per five tiers, by integer division: tier 12 gives (12 - 1) / 5 =
                // 2, and tiers 1 to 5 give 0.
                fameStartsCount += (pveInfo.currentTier - 1) / 5;
                if (pveInfo.currentTier > pveInfo.pveLevels.Count)
                {
                    // Past the last defined level the run is endless, and each endless level after
                    // the first adds one star: endless level 3 adds 2.
                    fameStartsCount += pveInfo.endlessLevel - 1;
                }
            }

            fameStarts.text = Utils.FormatNumber(fameStartsCount);
        }
    }
}
