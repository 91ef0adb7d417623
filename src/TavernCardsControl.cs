/*
 * Fills a ListView with the hero's quest cards, or with the user's available adventures when no
 * hero is set, and relays the list's selection through onTavernCardSelected. The list is built
 * once in Start, so hero has to be assigned before Start runs.
 */
using System;

namespace Bellanor
{
    public class TavernCardsControl : Control
    {
        public Customer hero { get; set; }

        public ListView listView;

        public Action<object> onTavernCardSelected;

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

        void RefreshItems()
        {
            listView.DeleteAll();

            if (hero != null)
            {
                foreach (var questData in hero.allQuestsData)
                {
                    listView.AddItem(questData);
                }
            }
            else
            {
                var adventures = Game.instance.user.availableAdventures;
                // Reverses the list before adding, so cards appear in the opposite order of
                // availableAdventures. TavernControl.FindLatestAdventure makes the same call.
                adventures.Reverse();

                foreach (var adventureData in adventures)
                {
                    listView.AddItem(adventureData);
                }
            }
        }

        void OnSelectedObjectChange()
        {
            if (onTavernCardSelected != null)
            {
                // Passes on the selected list object, which is the QuestData or AdventureData that
                // was added as an item.
                Utils.Fire<object>(onTavernCardSelected, listView.SelectedObject);
            }
        }
    }
}
