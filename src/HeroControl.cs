/*
 * Builds the hero picker at Start. It creates a cards-list frame whose buttons close the heroes
 * view, and a HeroCardsControl inside its cards panel that reads this control's mode, restriction,
 * exclusions and quest data. Those properties should be set before the list builds, so the first
 * list reflects them. A card selection travels from the list to
 * HeroCardsControl.onHeroCardSelected and is raised again here through onHeroSelected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Bellanor
{
    /// <summary>
    /// Control to handle heroes
    /// NOTE: does not use ListView directly but it uses one to parent the CardControl(s)
    /// </summary>
    public class HeroControl : Control
    {
        /// <summary>
        /// Different modes.
        /// </summary>
        public enum Mode {
            Inspector,
            Selector,
            eViewHeroes,
            PvPSelector,
            LeaderSelector,
            FollowerSelector,
            TeamRedeploy
        };

        // Exposed
        public CardsListShortControl cardsListPrefab;
        public HeroCardsControl heroCardsPrefab;
        private CardsListShortControl cardsList;

        public Mode mode { get; set; }
        public string heroRestriction { get; set; }
        /// <summary>
        /// Raised with the CardInfo of the selected card.
        /// </summary>
        public Action<HeroCardControl.CardInfo> onHeroSelected;
        public HeroCardsControl heroCards { get; set; }
        public List<string> excludedHeroes { get; set; }
        public QuestData questData { get; set; }

        //
        // Unity messages
        //

        // Use this for initialization
        protected override void Start()
        {
            base.Start();

            cardsList = Clone<CardsListShortControl>(cardsListPrefab);
            cardsList.SetParent(this);
            cardsList.backgroundExitButton.onClick.AddListener(OnCloseClick);
            cardsList.exitButton.onClick.AddListener(OnCloseClick);

            heroCards = Clone<HeroCardsControl>(heroCardsPrefab);
            heroCards.SetParent(cardsList.cardsPanel);
            // Assigned right after cloning so the list can read this control's settings when it
            // builds.
            heroCards.heroControl = this;
            heroCards.onHeroCardSelected += OnHeroSelected;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Destroying this control also closes the heroes view if one is open.
            ViewHeroes view = Game.instance.views.GetView<ViewHeroes>();
            if (view != null)
            {
                view.ViewClose();
            }
            cardsList.backgroundExitButton.onClick.RemoveListener(OnCloseClick);
            cardsList.exitButton.onClick.RemoveListener(OnCloseClick);
            heroCards.onHeroCardSelected -= OnHeroSelected;
        }

        private void OnCloseClick()
        {
            // Both the background and the exit button close the heroes view.
            Game.instance.views.GetView<ViewHeroes>().ViewClose();
        }

        private void OnHeroSelected(HeroCardControl.CardInfo cardInfo)
        {
            Utils.Fire<HeroCardControl.CardInfo>(onHeroSelected, cardInfo);
        }
    }
}
