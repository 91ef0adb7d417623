/*
 * Fills a ListView with hero cards for its owning HeroControl, reading that control's exclusion
 * list, restriction and mode. It forwards list selections as CardInfo through onHeroCardSelected.
 * heroControl must be assigned before Start, because Start builds the list immediately.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Bellanor
{
    public class HeroCardsControl : Control
    {
        private List<string> excludedHeroes { get { return heroControl.excludedHeroes; } }
        private string heroRestriction { get { return heroControl.heroRestriction; } }
        private HeroControl.Mode mode { get { return heroControl.mode; } }

        // Exposed
        public ListView listView;

        public HeroControl heroControl { get; set; }

        public Action<HeroCardControl.CardInfo> onHeroCardSelected;

        //
		// Unity messages
		//

		// Use this for initialization
		protected override void Start()
        {
            base.Start();
            RefreshItems();
            listView.onObjectSelected += OnSelectedObjectChange;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            listView.onObjectSelected -= OnSelectedObjectChange;
        }

        //
        // Public methods
        //
        public void RefreshItems()
        {
            // Rebuilding always starts from an empty list.
            listView.DeleteAll();

            // If we have heroRestriction, we add just one
            if (string.IsNullOrEmpty(heroRestriction) == false
                && Game.instance.data.Customers.ContainsKey(heroRestriction))
            {
                // A restriction that names a known customer gives at most one card, always in
                // Selector mode, and only if the user owns that customer. The exclusion list is
                // ignored in this case.
                Customer customer = Game.instance.user.FindCustomerByUid(heroRestriction);
                if(customer != null)
                {
                    listView.AddItem(new HeroCardControl.CardInfo(HeroControl.Mode.Selector, customer, heroControl.questData));
                }
            }
            else
            {
                // A null exclusion list means no hero is excluded.
                List<string> excluded = excludedHeroes == null ? new List<string>() : excludedHeroes;
                // Only unlocked heroes whose uid is not excluded are listed, ordered by
                // SortCustomerByLocked.
                Customer[] availableHeroes = Game.instance.user.Customers
                                                .Where(x => x.isLocked == false && !excluded.Contains((string)x.Uid)).ToArray<Customer>();
                Utils.Quicksort(availableHeroes, SortingUtils.SortCustomerByLocked);
                foreach (Customer hero in availableHeroes)
                {
                    listView.AddItem(new HeroCardControl.CardInfo(mode, hero, heroControl.questData));
                }
            }
        }

        private void OnSelectedObjectChange()
        {
            if (onHeroCardSelected != null)
            {
                // The selected object is cast with as, so a selection that is not a CardInfo is
                // reported as null.
                Utils.Fire<HeroCardControl.CardInfo>(onHeroCardSelected, listView.SelectedObject as HeroCardControl.CardInfo);
            }
        }
    }
}
