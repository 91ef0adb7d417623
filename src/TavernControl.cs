/*
 * Builds the tavern dialog screen. It clones a cards list with a TavernCardsControl inside it,
 * loads an HD character asset asynchronously (the hero's dialog asset or "barman_hd"), and runs a
 * speech bubble. With a hero or an available adventure, lines are looked up by a key built from
 * the hero's story or the latest adventure uid plus a counter, which advances after a short delay
 * and on each bubble click. Otherwise a random idle barman line is shown. OnDestroy unhooks
 * listeners, unloads the asset and closes the ViewTavernPatron view.
 */
using System;

namespace Bellanor
{
    using UnityEngine;

    public class TavernControl : Control
    {
        public Customer hero { get; set; }

        public CardsListShortControl cardsListPrefab;

        private CardsListShortControl cardsList;

        public TavernCardsControl tavernCardsPrefab;

        private TavernCardsControl tavernCards;

        /// <summary>
        /// Starts at 0, and UpdateQuestDialog increments it before the lookup, so the first line
        /// shown uses index 1.
        /// </summary>
        private int _currentDialog;

        public Action<object> onTavernCardSelected;

        private LoadingReference _hdReference;
        /// <summary>
        /// Null when the user has no available adventures. That case switches the bubble to idle
        /// barman lines.
        /// </summary>
        private string _latestAdventureUid;

        private void OnHdLoad(LoadResult result)
        {
            if (result == LoadResult.Success)
            {
                var obj = _hdReference.Instanciate<GameObject>();
                // Attaches the loaded object only while hdRoot is still empty, so at most one HD
                // instance is parented there.
                if (obj != null && cardsList.hdRoot.childCount == 0)
                {
                    obj.transform.SetParent(cardsList.hdRoot, false);

                    var sorting = obj.GetComponentInChildren<IsoSorting>();
                    if (sorting != null)
                    {
                        // Forces a fixed sorting order on the loaded character so it draws with
                        // that order inside the cards list.
                        sorting.ForceSortingOrder = 100;
                    }
                }
            }
        }

        private void FindLatestAdventure()
        {
            var adventures = Game.instance.user.availableAdventures;
            adventures.Reverse();

            // After the reverse, element 0 is the last entry in the original availableAdventures
            // order.
            _latestAdventureUid = adventures.Count > 0 ? adventures[0].uid : null;

        }

        protected override void Start()
        {
            base.Start();

            _hdReference = new LoadingReference();
            _hdReference.OnAsyncResult += OnHdLoad;
            cardsList = Clone<CardsListShortControl>(cardsListPrefab, false);
            cardsList.SetParent(this);
            cardsList.backgroundExitButton.onClick.AddListener(OnCloseClick);
            cardsList.exitButton.onClick.AddListener(OnCloseClick);
            // The hero's own dialog asset is loaded when a hero is set, and the barman asset
            // otherwise.
            var hdName = hero != null ? hero.dialogAssetName : "barman_hd";
            _hdReference.LoadAsync(hdName, typeof(GameObject));

            cardsList.contextTextContainer.gameObject.SetActive(true);
            cardsList.nextBubbleArrow.gameObject.SetActive(false);

            FindLatestAdventure();

            if (hero != null || _latestAdventureUid != null)
            {
                cardsList.contextTextContainer.gameObject.SetActive(false);
                // The first dialog line is shown 0.25 s after Start, and later lines advance on
                // each context-text click.
                StartCoroutine(TimerUtils.CallbackIn(0.25f, () =>
                {
                    UpdateQuestDialog();
                }));

                cardsList.contextTextButton.onClick.AddListener(UpdateQuestDialog);
            }
            else
            {
                cardsList.contextTextContainer.gameObject.SetActive(true);
                StartCoroutine(TimerUtils.CallbackIn(0.25f, () =>
                {
                    // Random.Range with int bounds excludes the maximum, so this picks
                    // "barman_idle1" to "barman_idle3".
                    cardsList.contextText.text = Game.instance.data.GetDialog("barman_idle" + UnityEngine.Random.Range(1, 4));

                }));
            }

            tavernCards = Clone<TavernCardsControl>(tavernCardsPrefab, false);
            tavernCards.SetParent(cardsList.cardsPanel);
            tavernCards.onTavernCardSelected += OnTavernCardSelected;
            // Assigned right after cloning, before the TavernCardsControl's own Start builds its
            // list from hero.
            tavernCards.hero = hero;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _hdReference.OnAsyncResult -= OnHdLoad;
            _hdReference.Unload();

            var tavernPatronView = Game.instance.views.GetView<ViewTavernPatron>();

            if (tavernPatronView != null)
            {
                tavernPatronView.ViewClose();
            }

            cardsList.exitButton.onClick.RemoveListener(OnCloseClick);
            cardsList.backgroundExitButton.onClick.RemoveListener(OnCloseClick);
            cardsList.contextTextButton.onClick.RemoveListener(UpdateQuestDialog);
            tavernCards.onTavernCardSelected -= OnTavernCardSelected;
        }



        protected override void OnEnable()
        {
            base.OnEnable();
            if (hero != null || _latestAdventureUid != null)
            {
                var dialog = GetCurrentDialog();

                // Hides the bubble when the current line is missing or starts with '['. Such lines
                // are treated as not for display, the same as in UpdateQuestDialog.
                if (string.IsNullOrEmpty(dialog) || dialog[0] == '[')
                {
                    cardsList.contextTextContainer.gameObject.SetActive(false);
                }
            }
        }

        void OnCloseClick()
        {
            Game.instance.views.GetView<ViewTavernPatron>().ViewClose();
        }

        private void OnTavernCardSelected(object cardData)
        {
            if (onTavernCardSelected != null)
            {
                Utils.Fire<object>(onTavernCardSelected, cardData);
            }
        }

        void UpdateQuestDialog()
        {
            _currentDialog++;

            var content = GetCurrentDialog();
            var contentNext = GetCurrentDialog(1);
            // The next-bubble arrow is shown only if a line exists one step ahead of the current
            // one.
            var isNextActive = !string.IsNullOrEmpty(contentNext);

            if (!string.IsNullOrEmpty(content) && content[0] != '[')
            {
                cardsList.contextTextContainer.gameObject.SetActive(true);
                cardsList.contextTextContainer.GetComponent<Animator>().SetTrigger("BubbleIn");
                cardsList.contextText.text = content;
                cardsList.nextBubbleArrow.gameObject.SetActive(isNextActive);

                // The bubble sound plays only while the views report idle.
                if (Game.instance.views.IsIdle())
                {
                    Game.instance.soundManager.PlaySound(eSoundId.eSFX_Bubble);
                }
            }
            else
            {
                // Resets BubbleIn before triggering BubbleOut so that a still-pending in-trigger
                // cannot replay after the bubble closes.
                cardsList.contextTextContainer.GetComponent<Animator>().ResetTrigger("BubbleIn");
                cardsList.contextTextContainer.GetComponent<Animator>().SetTrigger("BubbleOut");
                cardsList.contextText.text = string.Empty;
            }
        }

        string GetCurrentDialog(int delta= 0)
        {
            var dialogName = "";

            if (hero != null)
            {
                // The story is padded to two digits, so a hero uid "h" at Story 2 with counter 1
                // gives "h03_intro_1".
                dialogName = string.Format("{0}{1,2:00}_intro_{2}", hero.Uid, hero.Story.value + 1, _currentDialog + delta);
            }
            else
            {
                // For an adventure uid "a" and counter 2 the key is "a_02".
                dialogName = string.Format("{0}_{1,2:00}", _latestAdventureUid, _currentDialog + delta);
            }

           return Game.instance.data.GetDialog(dialogName);
        }
    }
}
