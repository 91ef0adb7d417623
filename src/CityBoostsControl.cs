/*
 * Lists the city's active boosts in the HUD. It rebuilds the whole list whenever the boosts
 * collection, one of its children or the improvements change. Each rebuild clears content and
 * clones one CityBoostControl per shown boost entry, up to maxDisplayedBoost.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	//----------------------------------------------------------------------------------------
	public class CityBoostsControl : Control
	{
        public CityBoostControl cityBoostPrefab;
        public RectTransform content;
        public TextMeshProUGUI title;
        /// <summary>
        /// Caps entries, not boosts: each collective shown counts once.
        /// </summary>
        public int maxDisplayedBoost = 10;

        protected override void Start()
        {
            base.Start();

            Game.instance.user.City.boosts.onChange += OnBoostsChange;
            Game.instance.user.City.boosts.onChildChange += OnBoostsChange;
            Game.instance.user.City.improvements.callbackContext.onChanges += OnImprovementChanges;

			title.text = Game.instance.text.GetText("boost_hud_title");

            UpdateUI();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Game.instance.user.City.boosts.onChange -= OnBoostsChange;
            Game.instance.user.City.boosts.onChildChange -= OnBoostsChange;
            Game.instance.user.City.improvements.callbackContext.onChanges -= OnImprovementChanges;
        }
        //------------------------------------------------------
        void OnImprovementChanges(object sender, CallbackArgs e)
        {
            UpdateUI();
        }

        //------------------------------------------------------
        void OnBoostsChange(object sender, CallbackArg e)
        {
            UpdateUI();
        }

        //------------------------------------------------------
        void UpdateUI()
        {
            // Clearing first keeps rebuilds from duplicating entries.
            Utils.DestroyChildren(content, true);
            // Keeps active boosts that have improvement data, in ascending improvement amount, so
            // lower amounts come first and survive the cap.
            List<CityBoost> activeBoosts = Game.instance.user.City.boosts.Where(x => x.isActive && x.improvementData != null).OrderBy(x => x.improvementData.amount).ToList();
            int displayed = 0;
            foreach (CityBoost cityBoost in activeBoosts)
            {
                foreach (BoostData boostData in cityBoost.improvementData.collectives)
                {
                    // do not display DisciplineBoost and only for this display
                    if (boostData.collectiveBoostType != BoostData.CollectiveBoostType.DisciplineCapacity)
                    {
                        CityBoostControl cityBoostControl = Clone(cityBoostPrefab);
                        cityBoostControl.data = new CityBoostControl.BoostInfo(cityBoost, boostData);
                        cityBoostControl.SetParent(content);
                        displayed++;

                        // Ends the whole rebuild at the cap. With the default 10 and boosts of 4
                        // collectives each, the first two give 8 and the third stops after 2. A
                        // cap of 0 or less still shows one entry, since the check follows the
                        // first add.
                        if (displayed >= maxDisplayedBoost)
                        {
                            return;
                        }
                    }
                }
            }
        }
	}
}
