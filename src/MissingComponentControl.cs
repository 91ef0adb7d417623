/*
 * Displays one row in a list of crafting requirements. Its data is a ComponentInfo describing
 * either a resource or an item, with the required quantity and quality; OnUpdateUI compares what
 * the user owns with what is required and shows a check or a cross. Item rows offer trade, which
 * sends GetTradeItem and fills a popup from the GetTradeItemEvent reply, and craft, which hands
 * the inventory item to ViewInventory. Items of type "si" show a quest button instead of craft,
 * enabled when an unlocked adventure floor rewards that item. Resource rows offer a gem refill: it
 * is confirmed in a dialog, sent as RefillResource on the shared _command, and OnRefillResponse
 * re-enables the button and refreshes the row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class MissingComponentControl : ObjectControl
	{
        public class ComponentInfo
        {
            public enum Mode
            {
                Resource,
                Item,
                Invalid
            }
            /// <summary>
            /// Derived from which field is set: a non-null resource wins over iData, and with
            /// neither set the mode is Invalid.
            /// </summary>
            public Mode mode
            {
                get
                {
                    if (resource != null)
                        return Mode.Resource;
                    else if (iData != null)
                        return Mode.Item;
                    else
                        return Mode.Invalid;
                }
            }
            public Resource resource;
            public ItemData iData;
            public long quantity;
            /// <summary>
            /// Used as the quality level for TotalQuantity and the trade request, and as an index
            /// into qualitiesNameMaterials; 0 means no quality prefix on the name.
            /// </summary>
            public long quality;
            public bool isOdd;
        }
        public Image cross;
        public Image check;
        public ImageLoader requirementImage;
        public TMPro.TextMeshProUGUI componentName;
        public TMPro.TextMeshProUGUI componentQuantity;
        public ButtonController refillButton;
        public ButtonController tradeButton;
        public ButtonController craftButton;
        public ButtonController questButton;
        public TradeConfirmation tradePrefab;
        public Material[] qualitiesNameMaterials;
        public Material quantityNormal;
        public Material quantityMissing;
        public MissingGemsControl missingPrefab;
        public ConfirmGemsPurchaseControl refillConfirm;

        /// <summary>
        /// Set in OnTrade and cleared in OnDestroy; OnGetItem ignores replies while it is null.
        /// </summary>
        private TradeConfirmation _tradeControl;
        /// <summary>
        /// One command object serves both the refill and the trade requests, so every response
        /// handler attached to it has to detach itself.
        /// </summary>
        private ServerCommand _command = new ServerCommand();
        /// <summary>
        /// Cached by OnUpdateUI on item rows, and later passed to ViewInventory by OnCraft.
        /// </summary>
        private InventoryItem _ii = null;
        private AdventureData _adventure = null;

        /// <summary>
        /// Null when data is unset or is not a ComponentInfo, which makes OnUpdateUI return early.
        /// </summary>
        ComponentInfo componentInfo
        {
            get { return data as ComponentInfo; }
        }

        protected override void Start()
        {
            base.Start();

            tradeButton.onClick.AddListener(OnTrade);
            craftButton.onClick.AddListener(OnCraft);
            refillButton.onClick.AddListener(OnRefill);
            questButton.onClick.AddListener(OnQuest);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            data = null;

            // Removes the trade listener here as well, in case the row is destroyed before a
            // GetTradeItem reply arrives.
            Game.instance.serverEventDispatcher.RemoveListener<GetTradeItemEvent>(OnGetItem);
            _tradeControl = null;

            tradeButton.onClick.RemoveListener(OnTrade);
            craftButton.onClick.RemoveListener(OnCraft);
            refillButton.onClick.RemoveListener(OnRefill);
            questButton.onClick.RemoveListener(OnQuest);
        }

        protected override void OnUpdateUI()
        {
            if (componentInfo == null)
                return;

            if (componentInfo.mode == ComponentInfo.Mode.Item)
            {
                refillButton.gameObject.SetActive(false);
                tradeButton.gameObject.SetActive(true);
                
                requirementImage.LoadAsync(componentInfo.iData.uid);

                // The quality is used both as a text key and as a material index. With quality 2
                // the name is prefixed with the "item_quality_2" text, and
                // qualitiesNameMaterials[2] is applied.
                int quality = Convert.ToInt32(componentInfo.quality);
                string name = Utils.FormatTitle(componentInfo.iData.name);
                if (quality > 0)
                    name = string.Format("{0} {1}", Utils.FormatTitle(Game.instance.data.GetText("item_quality_" + quality)), name);

                componentName.text = name;
                componentName.fontSharedMaterial = qualitiesNameMaterials[quality];

                _ii = Game.instance.user.FindInventoryItemByUid(componentInfo.iData.uid);
                // An item missing from the inventory counts as 0 owned at this quality.
                long actualQuantity = (_ii != null) ? _ii.TotalQuantity(quality) : 0;

                // The owned figure is capped at the required amount: owning 7 of 5 shows "5 / 5"
                // with a check, while owning 3 shows "3 / 5" with a cross.
                componentQuantity.text = string.Format("{0} / {1}", Math.Min(actualQuantity, componentInfo.quantity), componentInfo.quantity);
                if (actualQuantity >= componentInfo.quantity)
                {
                    componentQuantity.fontSharedMaterial = quantityNormal;
                    cross.gameObject.SetActive(false);
                    check.gameObject.SetActive(true);
                }
                else
                {
                    componentQuantity.fontSharedMaterial = quantityMissing;
                    cross.gameObject.SetActive(true);
                    check.gameObject.SetActive(false);
                }

                // Craft is only enabled when the item is in the inventory, is craftable, the
                // required quality does not exceed its MinQuality, and the requirements for one
                // craft are met.
                craftButton.interactable = (_ii != null && _ii.CanCraft && componentInfo.quality <= _ii.MinQuality && _ii.HaveRequirements(1, false, false));
                craftButton.gameObject.SetActive(componentInfo.iData.type != "si");
                // Items of type "si" show the quest button in place of craft.
                questButton.gameObject.SetActive(componentInfo.iData.type == "si");
                // activeInHierarchy is also false when a parent is inactive, in which case the
                // reward scan is skipped.
                if (questButton.gameObject.activeInHierarchy)
                {
                    // Scans floors 1 through the highest floor reached in each available
                    // adventure, read from the user modifier "<adventure uid>_max_floor". It keeps
                    // the largest maxQty of any item reward matching this item: if floor 2 gives
                    // up to 4 of it, maxQty becomes 4 and the button is enabled. On a tie, the
                    // comparison is strictly greater, so the first adventure found is kept.
                    long maxQty = 0;
                    foreach (AdventureData ad in Game.instance.user.availableAdventures)
                    {
                        long maxFloorDone = (long)Game.instance.user.Modifier.value[ad.uid + "_max_floor"];
                        for (int floor = 1; floor <= maxFloorDone; ++floor)
                        {
                            AdventureRewardData ardata = Game.instance.data.FindAdventureRewardData(ad.uid, floor);
                            if (ardata != null)
                            {
                                if (ardata.type == AdventureRewardData.Type.Item && ardata.uid == componentInfo.iData.uid)
                                {
                                    if (ardata.maxQty > maxQty)
                                    {
                                        maxQty = ardata.maxQty;
                                        _adventure = ad;
                                    }
                                }
                            }
                        }
                    }
                    questButton.interactable = maxQty > 0;
                }
            }
            else // Resource
            {
                tradeButton.gameObject.SetActive(false);
                craftButton.gameObject.SetActive(false);
                questButton.gameObject.SetActive(false);
                requirementImage.LoadAsync(componentInfo.resource.Uid);

                componentName.text = Utils.FormatTitle(Game.instance.text.GetText(componentInfo.resource.Uid));
                // Resource names always use the material at index 0, the same one an item with
                // quality 0 gets.
                componentName.fontSharedMaterial = qualitiesNameMaterials[0];
                // Stored is cast to long and then to float only to take the minimum, so 3 stored
                // of 10 required shows "3 / 10".
                componentQuantity.text = string.Format("{0} / {1}", Mathf.Min((float)(long)componentInfo.resource.Stored, (float)componentInfo.quantity), componentInfo.quantity);
                if ((long)componentInfo.resource.Stored >= componentInfo.quantity)
                {
                    componentQuantity.fontSharedMaterial = quantityNormal;
                    cross.gameObject.SetActive(false);
                    check.gameObject.SetActive(true);
                    refillButton.gameObject.SetActive(false);
                }
                else
                {
                    componentQuantity.fontSharedMaterial = quantityMissing;
                    cross.gameObject.SetActive(true);
                    check.gameObject.SetActive(false);
                    refillButton.gameObject.SetActive(true);
                }

                // The shortfall priced through GemCost: needing 10 with 4 stored prices 6. The
                // label is set even when the refill button is hidden.
                long amount = componentInfo.quantity - (long)componentInfo.resource.Stored;
                refillButton.text = Utils.FormatNumber(componentInfo.resource.GemCost(amount), ',');
            }
        }

        void OnRefill()
        {
            long amount = componentInfo.quantity - (long)componentInfo.resource.Stored;
            long gemCost = componentInfo.resource.GemCost(amount);
            // Because amount plus Stored equals the required quantity, this checks that the full
            // required amount fits within the resource's Storage.
            if ((amount + (long)componentInfo.resource.Stored) <= componentInfo.resource.Storage)
            {
                // With enough gems the confirmation dialog opens; otherwise a missing-gems popup
                // is shown instead of sending anything.
                if ((long)Game.instance.user.Gems >= gemCost)
                {
                    refillConfirm.gameObject.SetActive(true);

                    refillConfirm.Init(
                        (result) =>
                        {
                            if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
                            {
                                // Disabled until the response; OnRefillResponse enables it again.
                                refillButton.interactable = false;
                                _command.onServerResponseEvent += OnRefillResponse;
                                // gemsPrediction sends the cost computed on the client along with
                                // the refill amount.
                                _command.Send("command", "RefillResource", "resource", componentInfo.resource.Uid, "amount", amount, "gemsPrediction", gemCost);
                                refillConfirm.gameObject.SetActive(false);
                            }
                        });
                }
                else
                {
                    MissingGemsControl c = Clone(missingPrefab);
                    WindowManager.instance.SetPopupWindow(c, true);
                }
            }
            else
            {
                Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_resource_refill_bin_too_small"), InfoPanel.MessageType.Error);
            }
        }

        void OnRefillResponse()
        {
            // Detaches at once so that a later response on the shared _command, such as the one to
            // a trade request, does not run this refresh again.
            _command.onServerResponseEvent -= OnRefillResponse;
            refillButton.interactable = true;
            UpdateUI();
        }

        void OnCraft()
        {
            // Closes the current full-screen window before asking the inventory view to craft the
            // cached _ii; if the view is not found, nothing happens.
            ViewInventory viewInventory = Game.instance.views.GetView<ViewInventory>();
            if (viewInventory != null)
            {
                WindowManager.instance.RemoveCurrentFullScreenWindow();
                viewInventory.CraftItem(_ii);
            }
        }

        void OnTrade()
        {
            _tradeControl = Clone(tradePrefab);
            // Refreshes this row once the trade popup reports that it has exited.
            _tradeControl.onExit += () => UpdateUI();
            WindowManager.instance.SetPopupWindow(_tradeControl, true);

            // The listener is registered and the button disabled before the request is sent;
            // OnGetItem re-enables the button when the reply arrives.
            Game.instance.serverEventDispatcher.AddListener<GetTradeItemEvent>(OnGetItem, NetworkEventDispatcher.Priority.Normal);
            tradeButton.interactable = false;
            _command.Send("command", "GetTradeItem", "itemUid", componentInfo.iData.uid, "itemQuality", componentInfo.quality, "tradeType", "offer");
        }

        void OnGetItem(object sender, NetworkEventDispatcher.EventArgs args)
        {
            if (_tradeControl == null)
                return;
            Game.instance.serverEventDispatcher.RemoveListener<GetTradeItemEvent>(OnGetItem);
            tradeButton.interactable = true;

            // The reply's item dictionary is parsed into a new TradeItemData and assigned to the
            // popup's data.
            Dictionary<string, object> dic = (args.evt as GetTradeItemEvent).item;

            TradeItemData myTrade = new TradeItemData();
            myTrade.UpdateFrom(dic);
            _tradeControl.data = myTrade;
        }

        void OnQuest()
        {
            // Leaves for the tavern only when the user may enter it and no view is busy. It
            // destroys all windows, closes the inventory view, switches the game state and plays
            // the tavern sound.
            if (Game.instance.user.CanGoInTavern() && Game.instance.views.IsIdle())
            {
                WindowManager.instance.DestroyAll();

                ViewInventory inventory = Game.instance.views.GetView<ViewInventory>();
                if (inventory != null)
                    inventory.ViewClose();

                Game.instance.gameMachine.TransitionTo<StateTavern>();

                Game.instance.soundManager.PlaySound(eSoundId.eSFX_GoTavern);
            }
        }
    }
}
