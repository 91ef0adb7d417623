/*
 * Renders one requirement slot of a bulk order and lets the player deliver it or open a trade for
 * the needed item. Its data is an ItemInfo that pairs the shared Bulk with a 1-based slot index,
 * and the private properties use that index to read the requirement, the filled flag and the order
 * state. OnUpdateUI chooses visuals from the state: in Wait it checks the player's inventory
 * against the required quantity and quality, and in Ack it only shows success or failure.
 * Delivering goes through OnFill, which may ask for confirmation before Fill sends the request. A
 * long press opens a trade confirmation popup that is filled in when the server answers.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Bellanor {
    public class BulkTavernObjectiveControl : ObjectControl {
        public Image background;
        public Material backgroundNormal;
        public Material backgroundDisabled;
        public BulkItemControl itemControl;
        public TextMeshProControl description;
        public ButtonController deliverButton;
        public Image successDelivery;
        public Image failedDelivery;

        public LongPress tradeLongPress;

        private TradeConfirmation _tradeConfirm;

        private InventoryItem _ii;

        /// <summary>
        /// Payload assigned to data; index is 1-based, so index 1 reads requirements[0] and
        /// bulk.item1.
        /// </summary>
        public class ItemInfo {
            public Bulk bulk;
            public int index;
        }

        private Bulk.State state {
            get { return (data as ItemInfo).bulk.currentState; }
        }

        private BulkRequirementData requirement {
            // Subtracting 1 turns the slot number into an array position, so index 3 reads
            // requirements[2].
            get { return (data as ItemInfo).bulk.data.requirements[index - 1]; }
        }

        /// <summary>
        /// Only slots 1 to 3 have a backing flag; any other index reads as false, and the setter
        /// ignores it.
        /// </summary>
        private bool isFilled {
            get {
                switch (index) {
                    case 1: return (bool)((data as ItemInfo).bulk.item1);
                    case 2: return (bool)((data as ItemInfo).bulk.item2);
                    case 3: return (bool)((data as ItemInfo).bulk.item3);
                }
                return false;
            }

            set {
                switch (index) {
                    case 1: (data as ItemInfo).bulk.item1.Set(value); break;
                    case 2: (data as ItemInfo).bulk.item2.Set(value); break;
                    case 3: (data as ItemInfo).bulk.item3.Set(value); break;
                }
            }
        }

        private int index {
            get { return (data as ItemInfo).index; }
        }

        /// <summary>
        /// The same CanGoInTradeHouse delegate and the OnHold and OnFill handlers are removed in
        /// OnDestroy, so both methods must stay in step.
        /// </summary>
        protected override void Start() {
            base.Start();
            tradeLongPress.onLongPressStart += OnHold;
            tradeLongPress.canShowTimer += Game.instance.user.CanGoInTradeHouse;
            deliverButton.onClick.AddListener(OnFill);
            deliverButton.text = Game.instance.text.GetText("bulk_deliver");
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            tradeLongPress.onLongPressStart -= OnHold;
            tradeLongPress.canShowTimer -= Game.instance.user.CanGoInTradeHouse;
            deliverButton.onClick.RemoveListener(OnFill);
        }

        protected override void OnUpdateUI() {
            if (data != null) {
                deliverButton.gameObject.SetActive(true);
                failedDelivery.gameObject.SetActive(false);
                successDelivery.gameObject.SetActive(false);

                // The long press starts disabled and is re-enabled only for an unfilled slot in
                // Wait, so Ack and any other state never offer trading.
                tradeLongPress.enabled = false;

                // Nulling data before assigning the requirement makes the assignment a change from
                // null, even when the same requirement object was shown before.
                itemControl.data = null;
                itemControl.data = requirement;

                // A quality label is added only for quality above 0; quality 2 gives the
                // item_quality_2 text plus a space, and quality 0 adds nothing, so the line reads
                // quantity, optional quality, item name.
                var quality = requirement.quality > 0 ? Game.instance.data.GetText("item_quality_" + requirement.quality) + " " : string.Empty;
                description.text = string.Format("{0} {1} {2}", Utils.FormatNumber(requirement.quantity), Utils.FormatTitle(quality), Utils.FormatTitle(Game.instance.data.FindItem(requirement.uid).name));

                switch (state) {
                    case Bulk.State.Wait: {
                        deliverButton.gameObject.SetActive(!isFilled);
                        successDelivery.gameObject.SetActive(isFilled);

                        tradeLongPress.enabled = !isFilled;

                        // _ii is cached here and later read by OnFill, so delivering depends on
                        // OnUpdateUI having run in the Wait state.
                        _ii = Game.instance.user.FindInventoryItemByUid(requirement.uid);
                        // The slot is greyed out only when it is unfilled and the player lacks
                        // enough items at the required quality, e.g. 5 needed and 3 held; a filled
                        // slot always takes the normal branch.
                        if ((_ii == null || _ii.TotalQuantity(requirement.quality) < requirement.quantity) && !isFilled) {
                            background.material = backgroundDisabled;
                            deliverButton.interactable = false;
                            description.SetMaterial("gray");
                            itemControl.qty.fontSharedMaterial = itemControl.redQty;
                        } else {
                            deliverButton.interactable = true;
                            background.material = backgroundNormal;
                            description.SetMaterial("brown");
                            if (isFilled) {
                                // A filled slot hides the quantity label instead of recoloring it.
                                itemControl.qty.gameObject.SetActive(false);

                            } else {
                                itemControl.qty.fontSharedMaterial = itemControl.normalQty;
                            }
                        }
                        break;
                    }

                    // In Ack the deliver button is hidden, and each slot shows either the success
                    // mark or the failed mark according to its filled flag.
                    case Bulk.State.Ack: {
                        deliverButton.gameObject.SetActive(false);
                        failedDelivery.gameObject.SetActive(!isFilled);
                        successDelivery.gameObject.SetActive(isFilled);
                        background.material = isFilled ? backgroundNormal : backgroundDisabled;
                        description.SetMaterial(isFilled ? "gray" : "brown");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the user may enter the trade house; OnPointerUp(null) ends the current
        /// press before the popup takes over.
        /// </summary>
        private void OnHold() {
            if (Game.instance.user.CanGoInTradeHouse()) {
                tradeLongPress.OnPointerUp(null);
                _tradeConfirm = Clone(WindowManager.instance.PopupsControls.tradeConfirmationPrefab);
                _tradeConfirm.tradeMode = TradeControl.Mode.Offer;
                WindowManager.instance.SetPopupWindow(_tradeConfirm);

                // The listener is registered before the request is sent, so the reply cannot
                // arrive unheard; OnGetTradeItem removes it once it handles a reply.
                Game.instance.serverEventDispatcher.AddListener<GetTradeItemEvent>(OnGetTradeItem);
                Game.instance.ServerSend("command", "GetTradeItem", "itemUid", requirement.uid, "itemQuality", requirement.quality, "tradeType", "offer");
            }
        }

        private void OnGetTradeItem(object sender, NetworkEventDispatcher.EventArgs args) {
            // Without an open confirmation popup the reply is ignored, and the listener stays
            // registered.
            if (_tradeConfirm == null) {
                return;
            }
            Game.instance.serverEventDispatcher.RemoveListener<GetTradeItemEvent>(OnGetTradeItem);
            var evt = args.evt as GetTradeItemEvent;
            var item = evt.item;
            var itemData = new TradeItemData();
            itemData.UpdateFrom(item);
            _tradeConfirm.tradeMode = TradeControl.Mode.Offer;
            _tradeConfirm.data = itemData;
            // onExit is hooked only after the popup has received its item data.
            _tradeConfirm.onExit += OnTradeExit;
        }

        private void OnTradeExit() {
            // TradeConfirmation's onExit does not tell whether the trade changed anything, so it
            // always refreshes, then detaches so later exits do not call back.
            UpdateUI();
            _tradeConfirm.onExit -= OnTradeExit;
        }

        private void OnFill() {
            if (_ii == null) return;

            // When the quality reported by GetHighestQuality is above the required one, e.g. 3
            // against 1, Fill waits behind a confirmation popup; otherwise Fill runs at once.
            int highestQuality = _ii.GetHighestQuality(requirement.quality, requirement.quantity);
            if (highestQuality > requirement.quality) {
                var alert = PopupUtils.ConfirmPopupShow(Game.instance.text.GetText("using_higher_quality_top"), string.Empty, Game.instance.text.GetText("fulfill"), string.Empty, () => Fill());
                alert.config.topBody = Game.instance.text.GetText("using_higher_quality_fulfill");

                alert.config.bottomBody = Utils.FormatTitle(Game.instance.text.GetText("item_quality_" + highestQuality));
                // The quality index is capped at the last material, so with 4 materials a quality
                // of 6 uses qualitiesMat[3].
                alert.config.bottomBodyMat = alert.qualitiesMat[highestQuality >= alert.qualitiesMat.Length ? alert.qualitiesMat.Length - 1: highestQuality];
            } else {
                Fill();
            }
        }

        private void Fill() {
            Game.instance.soundManager.PlaySound(eSoundId.eSFX_CharacterEquip);
            // Only the slot index is sent; the button is then disabled so a second tap cannot send
            // the request again.
            Game.instance.ServerSend("command", "FulfillBulk", "index", index);
            deliverButton.interactable = false;
        }
    }
}
