/*
 * Shows a popup offering to upgrade one crafting, trade, quest or fusion slot to premium for gems.
 * OnUpdateUI works out the slot kind and index from data, then fills in the title and price.
 * Confirming through confirmControl marks the slot premium locally, sends UnlockPremiumSlot to the
 * server and fires OnBuyNow. Start and OnDestroy adjust HUD counters in matching pairs, and they
 * save and then restore the gem and inventory display. Quest slots also load a knight card body,
 * shown in idle and injured poses.
 */
using System;
using Spine.Unity;
using TMPro;
using UnityEngine;

namespace Bellanor
{
    public class PremiumSlotsPopupControl : ObjectControl
    {
        /// <summary>
        /// Separates crafting slots from fusion slots, since both arrive as Slot data; it must be
        /// set before OnUpdateUI runs.
        /// </summary>
        public bool isFusion { get; set; }

        public TextMeshProControl topTitle;
        public ButtonController payButton;
        public ButtonControllerCurrencyConfirm confirmControl;
        public ButtonController exitButton;
        public TextMeshProUGUI extraInfo;
        public RectTransform idleBodyRoot;
        public RectTransform injuredBodyRoot;
        public Action OnBuyNow;

        private GameObject _heroBodyInjured;
        private GameObject _heroBodyIdle;

        private SkeletonAnimation _skeletonAnimInjured;
        private SkeletonAnimation _skeletonAnimIdle;

        /// <summary>
        /// Created only for quest slots, which is why OnDestroy releases it only when questSlot is
        /// non-null.
        /// </summary>
        private LoadingReference _bodyReference;

        /// <summary>
        /// Zero-based index in the user's collection for _slotType; the title shows it plus one, so
        /// index 0 reads as slot 1.
        /// </summary>
        private long _slotIndex;
        private string _slotType;

        /// <summary>
        /// Snapshot of the HUD display taken in Start and written back in OnDestroy.
        /// </summary>
        private bool _wasShowingGems;
        private bool _wasShowingInventory;

        /// <summary>
        /// craftingSlot and fusionSlot are the same cast; isFusion decides which one the branches
        /// below use.
        /// </summary>
        private Slot craftingSlot
        {
            get { return data is Slot ? data as Slot : null; }
        }

        private Trade tradeSlot
        {
            get { return data is Trade ? data as Trade : null; }
        }

        private Quest questSlot
        {
            get { return data is Quest ? data as Quest : null; }
        }

        private Slot fusionSlot
        {
            get { return data is Slot ? data as Slot : null; }
        }

        protected override void Start()
        {
            base.Start();

            payButton.onClick.AddListener(OnPayButton);
            exitButton.onClick.AddListener(OnExit);

            payButton.title = Game.instance.text.GetText("upgrade");

            Game.instance.playerHud.shortMenu++;
            Game.instance.playerHud.showGoldMode++;

            _wasShowingGems = Game.instance.playerHud.isShowingGems;
            _wasShowingInventory = Game.instance.playerHud.forceShowInventory;
            // Forces gems to be visible while the popup is open, since the price is paid in gems.
            Game.instance.playerHud.showGems = true;
            Game.instance.playerHud.forceShowInventory = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            payButton.onClick.RemoveListener(OnPayButton);
            exitButton.onClick.RemoveListener(OnExit);

            if (questSlot != null)
            {
                // Removes the load listener before unloading, so a load that finishes late does
                // not call OnLoadBody on a destroyed popup.
                _bodyReference.OnAsyncResult -= OnLoadBody;
                _bodyReference.Unload();
            }

            Game.instance.playerHud.shortMenu--;
            Game.instance.playerHud.showGoldMode--;

            Game.instance.playerHud.showGems = _wasShowingGems;
            Game.instance.playerHud.forceShowInventory = _wasShowingInventory;
        }

        protected override void OnUpdateUI()
        {
            // Each branch sets the slot kind string used for the price lookup, the title key and
            // the server command.
            if (!isFusion && craftingSlot != null)
            {
                _slotType = "slots";
                _slotIndex = craftingSlot.Index;
            }
            else if (tradeSlot != null)
            {
                _slotType = "trades";
                _slotIndex = tradeSlot.Index;
            }
            else if (questSlot != null)
            {
                _slotType = "quests";
                _slotIndex = questSlot.Index;

                // A fresh loading reference on every quest refresh; the knight card is then placed
                // under both body roots by OnLoadBody.
                _bodyReference = new LoadingReference();
                _bodyReference.OnAsyncResult += OnLoadBody;
                LoadBodies();
            }
            else if (isFusion && fusionSlot != null)
            {
                _slotType = "fusions";
                _slotIndex = fusionSlot.Index;
            }

            // Nests two localized strings. For trade index 2, the inner "premium_trades" text
            // receives 3, and that result fills "premium_upgrade_slot".
            topTitle.text = string.Format(Game.instance.text.GetText("premium_upgrade_slot"), string.Format(Game.instance.text.GetText("premium_" + _slotType), _slotIndex + 1));
            payButton.text = Utils.FormatNumber(Game.instance.user.GetNextAutoSlotPrice(_slotType));
        }

        private void OnPayButton()
        {
            var cost = Game.instance.user.GetNextAutoSlotPrice(_slotType);
            // The gem check is made again at click time, since the balance may have changed since
            // the price was drawn.
            if (Game.instance.user.Gems >= cost)
            {
                confirmControl.gameObject.SetActive(true);
                confirmControl.Activate(ButtonControllerCurrencyConfirm.Type.Gems, cost, () =>
                {
                    OnExit();
                    // The local prediction runs before the server command, so the slot shows as
                    // premium without waiting for a reply.
                    PredictSlotActivation();

                    // Sends the expected gem cost as gemsPrediction, alongside the slot index and
                    // kind.
                    Game.instance.ServerSend("command", "UnlockPremiumSlot", "slot", _slotIndex, "kind", _slotType, "gemsPrediction", cost);

                    Utils.Fire(OnBuyNow);
                });
            }
            else
            {
                PopupUtils.MissingGemsShow(false);
            }
        }

        /**
         * Prediction - activates the premium slot visually
         */
        private void PredictSlotActivation()
        {
            // Sets the Premium flag on the user's collection that matches the slot kind, at
            // _slotIndex cast to int.
            if (!isFusion && craftingSlot != null)
            {
                Game.instance.user.Slots[(int)_slotIndex].Premium.Set(true);
            }
            else if (questSlot != null)
            {
                Game.instance.user.Quests[(int)_slotIndex].Premium.Set(true);
            }
            else if (tradeSlot != null)
            {
                Game.instance.user.Trades[(int)_slotIndex].Premium.Set(true);
            }
            else if (isFusion && fusionSlot != null)
            {
                Game.instance.user.Fusions[(int)_slotIndex].Premium.Set(true);
            }
        }

        private void LoadBodies()
        {
            _bodyReference.LoadAsync("knightCard", typeof(GameObject));
        }

        private void OnLoadBody(LoadResult result)
        {
            if (result == LoadResult.Success)
            {
                // Makes two instances of the same loaded asset, one for each pose.
                _heroBodyInjured = _bodyReference.Instanciate<GameObject>();
                _heroBodyIdle = _bodyReference.Instanciate<GameObject>();

                // Passing false keeps each body's local layout relative to its root instead of its
                // world position.
                _heroBodyInjured.transform.SetParent(injuredBodyRoot.transform, false);
                _heroBodyIdle.transform.SetParent(idleBodyRoot.transform, false);

                _skeletonAnimInjured = _heroBodyInjured.GetComponentInChildren<SkeletonAnimation>();
                _skeletonAnimIdle = _heroBodyIdle.GetComponentInChildren<SkeletonAnimation>();

                if (_skeletonAnimInjured != null)
                {
                    _skeletonAnimInjured.AnimationName = "injuredimage";
                    // Initialize(true) rebuilds the skeleton, so the injured pose applies right
                    // away.
                    _skeletonAnimInjured.Initialize(true);
                }

                if (_skeletonAnimIdle != null)
                {
                    _skeletonAnimIdle.AnimationName = "idleimage";
                }
            }
        }

        private void OnExit()
        {
            WindowManager.instance.RemovePopupWindow();
        }
    }
}
