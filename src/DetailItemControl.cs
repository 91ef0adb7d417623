/*
 * Shows a detail panel for one item, which may be an inventory proxy, an inventory item, plain
 * item data or a trade entry. The panel lets the player trash, favorite or disable the item and
 * step through Game.instance.detailsArray. The private iip, ii and iData properties turn the
 * inherited data into the forms OnUpdateUI draws from. A trash click lowers the local quantity at
 * once but only adds to a counter. TrashItems sends that counter to the server when the arrows
 * move or the control is destroyed, so it must run while data still points at the trashed item.
 * Favorite and disable change state locally first and share one ServerCommand.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class DetailItemControl : ObjectControl
    {
        #region Public Data

        public TMPro.TextMeshProUGUI topTitle;
        public ButtonController exitButton;
        public SpriteLoader itemTypeImage;
        public RectTransform itemContent;
        public ItemControl itemPrefab;
        /// <summary>
        /// The large item preview. It is cloned on the first OnUpdateUI that has data and reused on
        /// every later refresh rather than rebuilt.
        /// </summary>
        private ItemControl itemControl;
        public Slider itemProgress;
        public TMPro.TextMeshProUGUI itemProgressText;
        public TMPro.TextMeshProUGUI itemLevelText;
        public ButtonController trashButton;

        public ButtonController favButton;
        public Image favImage;
        public Sprite favoriteSprite;
        public Sprite unfavoriteSprite;

        public ButtonController disableButton;
        public Image disableImage;
        public Sprite disabledSprite;
        public Sprite undisabledSprite;

        public TMPro.TextMeshProUGUI goldText;
        public TMPro.TextMeshProUGUI timeText;
        public TMPro.TextMeshProUGUI inventoryText;

        public TMPro.TextMeshProUGUI disciplineText;
        public TMPro.TextMeshProUGUI resourceText;
        public TMPro.TextMeshProUGUI specialItemText;
        public TMPro.TextMeshProUGUI nextRewardText;
        public TMPro.TextMeshProUGUI masteredText;

        public RectTransform nextUnlockContent;
        public InventoryItemSimpleUnlockControl nextUnlockPrefab;

        public RectTransform resourcesContent;
        public RectTransform disciplinesContent;
        public RectTransform specialItemsContent;
        public DetailItemElementControl elementPrefab;

        /// <summary>
        /// Indexed directly by quality value, so it needs one entry per quality an item can have. A
        /// proxy with quality 0 uses index 0.
        /// </summary>
        public Material[] qualitiesNameMaterials;
        public RectTransform UnlockPanel;

        public ButtonController nextArrow;
        public ButtonController prevArrow;
        /// <summary>
        /// Number of units trashed locally since the last TrashItems call. It is sent to the server
        /// as one quantity and then reset to zero.
        /// </summary>
        private long _trashCount = 0L;

        public ConfirmPopupControl trashPrefab;
        /// <summary>
        /// Stays false until the player answers the confirmation popup once for the current item.
        /// After that, trash clicks remove units without asking. The arrows reset it.
        /// </summary>
        private bool _hasTrashedOnce = false;
        #endregion

        #region Mono

        /// <summary>
        /// Looks up the shown data in detailsArray to seed the arrow index. If the array is null or
        /// does not contain the data, the index stays -1 and both arrows are hidden, because
        /// navigation needs a valid starting index.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            if (Game.instance.detailsArray != null)
            {
                _currentIndex = Array.IndexOf(Game.instance.detailsArray, data);
            }
            nextArrow.gameObject.SetActive(_currentIndex != -1);
            prevArrow.gameObject.SetActive(_currentIndex != -1);

            nextArrow.onClick.AddListener(NextItem);
            prevArrow.onClick.AddListener(PrevItem);
            trashButton.onClick.AddListener(OnTrash);
            exitButton.onClick.AddListener(OnExit);
            favButton.onClick.AddListener(OnFavoriteItem);
            disableButton.onClick.AddListener(OnDisableItem);
            Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
        }

        /// <summary>
        /// Flushes any pending trash count before teardown, so units already removed locally still
        /// reach the server. It then unhooks every button listener and closes the owning view if
        /// one is set.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            TrashItems();

            nextArrow.onClick.RemoveListener(NextItem);
            prevArrow.onClick.RemoveListener(PrevItem);
            trashButton.onClick.RemoveListener(OnTrash);
            exitButton.onClick.RemoveListener(OnExit);
            favButton.onClick.RemoveListener(OnFavoriteItem);
            disableButton.onClick.RemoveListener(OnDisableItem);

            if (this.view != null)
            {
                this.view.hasBeenDestroyed = true;
                this.view.ViewClose();
            }
        }

        /// <summary>
        /// Rebuilds the whole panel from the current data. The four row containers are emptied
        /// first because their rows are cloned again on every refresh. Nothing is drawn while iData
        /// is null.
        /// </summary>
        protected override void OnUpdateUI()
        {
            if (iData != null)
            {
                Utils.DestroyChildren(resourcesContent);
                Utils.DestroyChildren(specialItemsContent);
                Utils.DestroyChildren(disciplinesContent);
                Utils.DestroyChildren(nextUnlockContent);

                string title = iData.name;

                // A proxy carries one concrete quality, so the title material always follows that
                // quality. A bare inventory item uses its minimum quality, and only when it is
                // above zero. Example: quality 2 prefixes the name with the text stored under
                // item_quality_2.
                if (iip != null)
                {
                    // Check if the item has a quality...
                    if (iip.Quality > 0)
                    {
                        // reskin title
                        title = string.Format("{0} {1}", Game.instance.data.GetText("item_quality_"+iip.Quality), title);
                    }
                    topTitle.fontSharedMaterial = qualitiesNameMaterials[iip.Quality];
                }
                else if (ii != null && ii.MinQuality > 0)
                {
                    title = string.Format("{0} {1}", Game.instance.data.GetText("item_quality_" + ii.MinQuality), title);
                    topTitle.fontSharedMaterial = qualitiesNameMaterials[(long)ii.MinQuality];
                }
                topTitle.text = Utils.FormatTitle(title);
                if (itemControl == null)
                {
                    itemControl = Control.Clone(itemPrefab, true);
                    itemControl.SetParent(itemContent);
                    itemControl.glowSamplingType = UIGlow.SamplingType._5x5;
                    itemControl.fxSize = ItemControl.FxSize.Big;
                }

                itemLevelText.text = iData.level.ToString();
                itemTypeImage.LoadAsync("itemtype_" + iData.type);

                disciplineText.text = Utils.FormatTitle(Game.instance.text.GetText("disciplines"));
                resourceText.text = Utils.FormatTitle(Game.instance.text.GetText("resources"));
                nextRewardText.text = Utils.FormatTitle(Game.instance.text.GetText("reward"));
                specialItemText.text = Utils.FormatTitle(Game.instance.text.GetText("special_item"));
                masteredText.text = Game.instance.text.GetText("mastered").ToUpper();
                masteredText.gameObject.SetActive(false);

                itemProgress.gameObject.SetActive(false);

                // An owned item, reached either through a proxy or as a bare inventory item, gets
                // the progress bar. If it is craftable, it also gets the unlock panel with time,
                // next reward, resources, special items and disciplines.
                if (ii != null)
                {
                    // Owned item.
                    itemProgress.gameObject.SetActive(true);
                    // Check if we can upgrade the item.
                    if (ii.CanCraft)
                    {
                        UnlockPanel.gameObject.SetActive(true);
                        // Calculate craft time...
                        float craftTimeUnmodified = ii.craftingTime;
                        if (craftTimeUnmodified > 0f)
                        {
                            // craftingTime is read as milliseconds, so 90000 becomes a span of 1
                            // minute 30 seconds. Zero or a negative value shows the infinity sign
                            // instead.
                            TimeSpan span = TimeSpan.FromMilliseconds(craftTimeUnmodified);
                            timeText.text = Utils.FormatTimeSpan(span);
                        }
                        else
                        {
                            timeText.text = "∞";
                        }
                        // Level 5 is treated as the top level, so the bar is hidden and the
                        // mastered label is shown in its place.
                        if (ii.Level.value >= 5)
                        {
                            itemProgress.gameObject.SetActive(false);
                            masteredText.gameObject.SetActive(true);
                        }
                        else
                        {
                            // The bar shows progress inside the current level band. It reads the
                            // data fields named l plus a level number as the craft counts that
                            // bound each level. Example: at level 2 with l2 = 10, l3 = 25 and 14
                            // crafted, the text reads 4/15 and the slider runs from 10 to 25 with
                            // value 14. At level 0 the lower bound is 0.
                            long currentLevelPlusOne = ii.Level.value + 1;
                            long newMaxQty = (int)ii.GetDataField("l" + currentLevelPlusOne.ToString());
                            long oldMaxQty = currentLevelPlusOne > 1 ? (int)ii.GetDataField("l" + (currentLevelPlusOne - 1).ToString()) : 0;
                            itemProgressText.text = string.Format("{0}/{1}", ii.Crafted.value - oldMaxQty, newMaxQty - oldMaxQty);
                            itemProgress.minValue = currentLevelPlusOne == 1 ? 0 : (int)ii.GetDataField("l" + (currentLevelPlusOne - 1).ToString());
                            itemProgress.maxValue = newMaxQty;
                            itemProgress.value = ii.Crafted.value;
                        }


                        // Add next unlock...
                        if (ii.Level < 5)
                        {
                            // Only one unlock row is added, and it describes the level after the
                            // current one.
                            InventoryItemSimpleUnlockControl nextUnlock = Control.Clone(nextUnlockPrefab, false);
                            nextUnlock.SetParent(nextUnlockContent);
                            nextUnlock.data = new InventoryItemUnlockControl.UnlockInfo(ii.Level.value + 1, ii);
                        }

                        // Add resources...
                        int resourceCount = 0;
                        // Each resource amount is the base value plus any entry under the same key
                        // in ModifiedResources. Rows whose total is zero or less are left out, so
                        // a base of 3 with a modifier of -3 adds no row.
                        foreach (KeyValuePair<string, long> pair in ii.Resources)
                        {
                            long modifiedValue = 0L;
                            if (ii.ModifiedResources.value.ContainsKey(pair.Key))
                            {
                                modifiedValue += (long)ii.ModifiedResources.value[pair.Key];
                            }
                            if (modifiedValue + pair.Value > 0)
                            {
                                DetailItemElementControl resourceElement = Control.Clone(elementPrefab, false);
                                resourceElement.image.LoadAsync(pair.Key);

                                resourceElement.rightText.text = Utils.abreviateNumber(pair.Value + modifiedValue, 1);
                                resourceElement.leftText.text = Utils.FormatTitle(Game.instance.data.GetText(pair.Key));
                                resourceElement.SetParent(resourcesContent);
                                resourceCount++;
                            }
                        }
                        // Add special item...
                        if (!string.IsNullOrEmpty(ii.itemData.item1))
                        {
                            long modifiedValue1 = 0L;
                            if (ii.ModifiedResources.value.ContainsKey(ii.itemData.item1))
                            {
                                modifiedValue1 += (long)ii.ModifiedResources.value[ii.itemData.item1];
                            }
                            if (modifiedValue1 + ii.itemData.i1c > 0)
                            {
                                DetailItemElementControl itemElement1 = Control.Clone(elementPrefab, false);
                                itemElement1.SetParent(specialItemsContent);
                                itemElement1.image.LoadAsync("invisible");

                                ItemControl itemControl1 = Control.Clone(itemPrefab);
                                itemControl1.quality = Convert.ToInt32(ii.itemData.i1q);
                                ItemData item1 = Game.instance.data.FindItem(ii.itemData.item1);
                                itemControl1.data = item1;
                                itemControl1.SetParent(itemElement1.image.GetComponent<RectTransform>());
                                itemElement1.rightText.text = (ii.itemData.i1c + modifiedValue1).ToString();
                                // title is reused here as a scratch value. topTitle was already
                                // assigned from it above, so overwriting it does not change the
                                // panel heading.
                                title = item1.name;
                                if (itemControl1.quality > 0)
                                {
                                    // reskin title
                                    title = string.Format("{0} {1}", Game.instance.data.GetText("item_quality_" + itemControl1.quality), title);
                                    itemElement1.leftText.fontSharedMaterial = qualitiesNameMaterials[itemControl1.quality];
                                }
                                itemElement1.leftText.text = Utils.FormatTitle(title);
                            }
                        }
                        // The second special item slot repeats the same steps, using item2, i2c
                        // and i2q.
                        if (!string.IsNullOrEmpty(ii.itemData.item2))
                        {
                            long modifiedValue2 = 0L;
                            if (ii.ModifiedResources.value.ContainsKey(ii.itemData.item2))
                            {
                                modifiedValue2 += (long)ii.ModifiedResources.value[ii.itemData.item2];
                            }
                            if (modifiedValue2 + ii.itemData.i2c > 0)
                            {
                                DetailItemElementControl itemElement2 = Control.Clone(elementPrefab, false);
                                itemElement2.SetParent(specialItemsContent);
                                itemElement2.image.LoadAsync("invisible");

                                ItemControl itemControl2 = Control.Clone(itemPrefab);
                                itemControl2.quality = Convert.ToInt32(ii.itemData.i2q);
                                ItemData item2 = Game.instance.data.FindItem(ii.itemData.item2);
                                itemControl2.data = item2;
                                itemControl2.SetParent(itemElement2.image.GetComponent<RectTransform>());
                                itemElement2.rightText.text = (ii.itemData.i2c + modifiedValue2).ToString();
                                title = item2.name;
                                if (itemControl2.quality > 0)
                                {
                                    // reskin title
                                    title = string.Format("{0} {1}", Game.instance.data.GetText("item_quality_" + itemControl2.quality), title);
                                }
                                itemElement2.leftText.text = Utils.FormatTitle(title);
                            }
                        }
                        // Add discipline...
                        int disciplineCount = 0;
                        // Every discipline is listed, without the zero filter that is applied to
                        // resources.
                        foreach (KeyValuePair<string, long> pair in ii.Disciplines)
                        {
                            DetailItemElementControl disciplineElement = Control.Clone(elementPrefab, false);
                            disciplineElement.image.LoadAsync(pair.Key);
                            disciplineElement.rightText.text = Utils.abreviateNumber(pair.Value, 1);
                            disciplineElement.leftText.text = Utils.FormatTitle(Game.instance.data.GetText(pair.Key));
                            disciplineElement.SetParent(disciplinesContent);
                            disciplineCount++;
                        }
                    }
                    else
                    {
                        // An owned item that cannot be crafted gets an empty bar, an infinite time
                        // and no unlock panel.
                        itemProgress.minValue = 0f;
                        itemProgress.maxValue = 1f;
                        itemProgress.value = 0f;
                        itemProgressText.text = string.Empty;
                        timeText.text = "∞";
                        UnlockPanel.gameObject.SetActive(false);
                    }

                    // A proxy supplies its own price. Otherwise the price is looked up from the
                    // item data at the item's minimum quality, and the preview takes that quality
                    // too.
                    if (iip != null)
                    {
                        itemControl.data = iip;
                        goldText.text = Utils.FormatNumber(iip.Price, ',');
                    }
                    else
                    {
                        itemControl.data = ii;
                        itemControl.quality = Convert.ToInt32(ii.MinQuality);
                        goldText.text = Utils.FormatNumber(InventoryItem.FindItemPriceByQuality(ii.itemData, ii.MinQuality), ',');
                    }
                }
                else
                {
                    // For an unowned trade entry, its quality is copied to the preview before the
                    // price lookup below, so the price matches that quality.
                    if (data as TradeItemData != null)
                    {
                        itemControl.quality = Convert.ToInt32((data as TradeItemData).Quality);
                    }
                    itemControl.data = iData;
                    itemProgress.minValue = 0f;
                    itemProgress.maxValue = 1f;
                    itemProgress.value = 0f;
                    itemProgressText.text = string.Empty;
                    timeText.text = "∞";
                    goldText.text = Utils.FormatNumber(InventoryItem.FindItemPriceByQuality(itemControl.data as ItemData, itemControl.quality), ',');
                }

                // Padding runs after all real rows are added, so it only fills whatever space is
                // left.
                FillEmptySpaces();

                // Update inventory text.
                UpdateInventory();
                UpdateFavorite();
                UpdateDisable();
            }
        }

        #endregion

        #region Logic

        /// <summary>
        /// Pads the containers with blank rows up to 6 resources, 8 disciplines and 2 special
        /// items. A container that already holds that many rows or more gets no padding, because a
        /// negative count skips the loop. Example: 4 resource rows get 2 blanks.
        /// </summary>
        private void FillEmptySpaces()
        {
            // Add empty resource slots
            int emptyCount = 6 - resourcesContent.childCount;
            for (int i = 0; i < emptyCount; ++i)
            {
                DetailItemElementControl resourceElement = Control.Clone(elementPrefab, false);
                resourceElement.SetEmpty();
                resourceElement.SetParent(resourcesContent);
            }
            // Add empty disps
            emptyCount = 8 - disciplinesContent.childCount;
            for (int i = 0; i < emptyCount; ++i)
            {
                DetailItemElementControl disciplineElement = Control.Clone(elementPrefab, false);
                disciplineElement.SetEmpty();
                disciplineElement.SetParent(disciplinesContent);
            }
            // Add empty special items
            emptyCount = 2 - specialItemsContent.childCount;
            for (int i = 0; i < emptyCount; ++i)
            {
                DetailItemElementControl itemElement = Control.Clone(elementPrefab, false);
                itemElement.SetEmpty();
                itemElement.SetParent(specialItemsContent);
            }
        }

        #endregion

        #region View
        /// <summary>
        /// The owning view. OnExit and OnDestroy close it, and both skip closing when it is null.
        /// </summary>
        public ViewDetail view
        {
            get;
            set;
        }
        #endregion

        #region Click

        /// <summary>
        /// The first click per item opens a confirmation popup, and any result other than Cancel
        /// removes one unit. Later clicks remove one unit without asking. Removal only lowers the
        /// proxy's quantity for its quality and increments _trashCount; TrashItems informs the
        /// server later. No unit is removed once the quantity is zero. Example: confirming once and
        /// then clicking twice leaves _trashCount at 3.
        /// </summary>
        private void OnTrash()
        {
            if (_hasTrashedOnce)
            {
                if (this.iip != null && this.iip.Quantity > 0)
                {
                    _trashCount += 1;
                    this.iip.InventoryItem.AddQuantityForQuality(-1L, this.iip.Quality);
                    UpdateInventory();
                    Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericItemRelease);
                }
                return;
            }
            ConfirmPopupControl confirmControl = Control.Clone(trashPrefab, false);
            confirmControl.Init(
                    Game.instance.text.GetText("trash_item_confirmation_title"),
                    Game.instance.text.GetText("trash_item_confirmation"),
                    Game.instance.text.GetText("confirm"),
                    delegate (ConfirmPopupControl.DialogResult result)
                    {
                        if (result != ConfirmPopupControl.DialogResult.Cancel)
                        {
                            if (this.iip != null && this.iip.Quantity > 0)
                            {
                                _trashCount += 1;
                                this.iip.InventoryItem.AddQuantityForQuality(-1L, this.iip.Quality);
                                UpdateInventory();
                            }
                            // This is set even when no unit could be removed, so later clicks on
                            // this item skip the popup.
                            _hasTrashedOnce = true;
                            Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericItemRelease);
                        }
                    });
            WindowManager.instance.SetPopupWindow(confirmControl, true, false);
        }

        /// <summary>
        /// Sends a single DeleteInventoryItems request covering all units trashed since the last
        /// call, keyed by the proxy's uid and quality, and then clears the counter. A count of 3 is
        /// sent as the string "3". Because it reads iip, callers run it before data moves to
        /// another item. The count only becomes positive while data is a proxy.
        /// </summary>
        private void TrashItems()
        {
            if (_trashCount > 0)
            {   // only if there is some value, dont send server requests for 0
                List<Dictionary<string, string>> args = new List<Dictionary<string, string>>();
                Dictionary<string, string> item1 = new Dictionary<string, string>();
                item1["uid"] = this.iip.Uid;
                item1["quality"] = this.iip.Quality.ToString();
                item1["quantity"] = _trashCount.ToString();
                args.Add(item1);
                Game.instance.ServerSend(new object[]
                    {
                        "command",  "DeleteInventoryItems",
                        "items", args
                    });
            }
            _trashCount = 0L;
        }

        private void OnExit()
        {
            if (this.view != null)
            {
                this.view.ViewClose();
                return;
            }
        }

        #endregion

        #region Internal

        /// <summary>
        /// Recomputes the trash button and the quantity label. Trashing is offered only for a
        /// proxy, only while the inventory view is open without a context object, and only when no
        /// dialog view exists. Even then the button is clickable only while the quantity is above
        /// zero.
        /// </summary>
        private void UpdateInventory()
        {
            ViewInventory viewInventory = Game.instance.views.GetView<ViewInventory>();
            ViewDialog viewDialog = Game.instance.views.GetView<ViewDialog>();
            // Enable trash button only if browsing from inventory
            bool trashEnabled = viewDialog == null && viewInventory != null && viewInventory.contextObject == null && iip != null;
            trashButton.gameObject.SetActive(trashEnabled);
            if (trashEnabled)
            {
                trashButton.interactable = trashEnabled && iip.Quantity > 0L;
            }
            if (iip != null)
            {
                // A zero quantity is shown in red. For item type si the quantity is shown against
                // the user's storage capacity, and the whole figure turns red once the capacity is
                // reached. Example: 40 with a capacity of 40 gives <color=red>40 / 40</color>.
                if (iip.InventoryItem.itemData.type != "si")
                {
                    inventoryText.text = ((iip.Quantity > 0) ? "" : "<color=red>") + Utils.FormatNumber(iip.Quantity, ',');
                }
                else
                {
                    long storageCapacity = Game.instance.user.StorageCapacity;
                    string fmtString = string.Empty;
                    if (iip.Quantity == 0)
                    {
                        fmtString = "<color=red>{0}</color> / {1}";
                    }
                    else if (iip.Quantity >= storageCapacity)
                    {
                        fmtString = "<color=red>{0} / {1}</color>";
                    }
                    else
                    {
                        fmtString = "{0} / {1}";
                    }
                    inventoryText.text = string.Format(fmtString, Utils.FormatNumber(iip.Quantity, ','), Utils.FormatNumber(storageCapacity, ','));
                }
            }
            else if (ii != null)
            {
                inventoryText.text = ((ii.TotalQuantity() > 0) ? "" : "<color=red>") + Utils.FormatNumber(ii.TotalQuantity(), ',');
            }
            else
            {
                inventoryText.text = "0";
            }
        }

        /// <summary>
        /// Shared by the favorite and disable requests. Each request adds its own response handler
        /// before sending, and that handler removes itself when the response event fires.
        /// </summary>
        private ServerCommand _command = new ServerCommand();

        /// <summary>
        /// The favorite button is shown only for owned items, and its sprite follows the current
        /// flag.
        /// </summary>
        private void UpdateFavorite()
        {
            favButton.gameObject.SetActive(ii != null);
            if (ii != null)
            {
                favImage.sprite = ii.IsFavorite ? favoriteSprite : unfavoriteSprite;
            }
        }

        /// <summary>
        /// Flips the favorite flag locally and refreshes the icon before asking the server, so the
        /// icon changes at once. The info message is chosen from the state before the flip. The
        /// button stays non-interactable until OnFavoriteResponse runs.
        /// </summary>
        private void OnFavoriteItem()
        {
            if (ii != null)
            {
                bool isFavorite = !ii.IsFavorite.value;
                if (!ii.IsFavorite.value)
                {
                    Game.instance.infoPanel.PushMessage(
                        string.Format(Game.instance.text.GetText("info_item_favorite"), Utils.FormatTitle(ii.itemData.name))
                        , InfoPanel.MessageType.Info);
                }
                else
                {
                    Game.instance.infoPanel.PushMessage(
                        string.Format(Game.instance.text.GetText("info_item_unfavorite"), Utils.FormatTitle(ii.itemData.name))
                        , InfoPanel.MessageType.Info);
                }

                favButton.interactable = false;
                ii.IsFavorite.Set(isFavorite);
                UpdateFavorite();

                // Request server
                _command.onServerResponseEvent += OnFavoriteResponse;
                _command.Send(new object[]{
                        "command", "FavoriteItem",
                        "itemUid", ii.Uid,
                        "favorite", isFavorite
                });
            }
        }

        private void OnFavoriteResponse()
        {
            favButton.interactable = true;
            _command.onServerResponseEvent -= OnFavoriteResponse;
        }

        /// <summary>
        /// The disable button is hidden entirely when the user cannot disable items. Otherwise it
        /// is shown only for a proxy, because the disabled state belongs to one quality of an item.
        /// </summary>
        private void UpdateDisable()
        {
            // first update visible
            if (!Game.instance.user.CanDisable())
            {
                disableButton.gameObject.SetActive(false);
                return;
            }

            disableButton.gameObject.SetActive(iip != null);
            if (iip != null)
            {
                disableImage.sprite = iip.IsQualityDisabled ? disabledSprite : undisabledSprite;
            }
        }

        /// <summary>
        /// The message is chosen before ToggleQuality runs, so it describes the change being made.
        /// The value ToggleQuality returns is what the server receives, together with the proxy's
        /// quality. As with favorites, the button stays locked until OnDisableResponse runs.
        /// </summary>
        public void OnDisableItem()
        {
            if (iip != null)
            {
                if (iip.IsQualityDisabled)
                {
                    Game.instance.infoPanel.PushMessage(
                        string.Format(Game.instance.text.GetText("info_item_undisable"), iip.InventoryItem.itemData.name)
                        , InfoPanel.MessageType.Info);
                }
                else
                {
                    Game.instance.infoPanel.PushMessage(
                        string.Format(Game.instance.text.GetText("info_item_disable"), iip.InventoryItem.itemData.name)
                        , InfoPanel.MessageType.Info);
                }
                var disabledValue = iip.ToggleQuality();

                disableButton.interactable = false;
                UpdateDisable();

                // Request server
                _command.onServerResponseEvent += OnDisableResponse;
                _command.Send(new object[]{
                        "command", "DisableItem",
                        "itemUid", iip.Uid,
                        "disable", disabledValue,
                        "quality", iip.Quality
                });
            }
        }

        private void OnDisableResponse()
        {
            _command.onServerResponseEvent -= OnDisableResponse;
            disableButton.interactable = true;
        }

        /// <summary>
        /// Flushes pending trash for the current item before data changes, because TrashItems reads
        /// iip. Entries of types other than those the loop skips are accepted as they are. _iData
        /// is cleared so iData resolves again for the new entry. _hasTrashedOnce is reset so the
        /// next item asks for confirmation once more.
        /// </summary>
        private void NextItem()
        {
            TrashItems();

            int startIndex = _currentIndex;
            NextIndex();
            // Skips plain ItemData entries and inventory entries that aren't normal items. It
            // stops once it wraps back to the starting entry.
            while (_currentIndex != startIndex && (Game.instance.detailsArray[_currentIndex] is ItemData ||
                   (Game.instance.detailsArray[_currentIndex] is InventoryItem && !(Game.instance.detailsArray[_currentIndex] as InventoryItem).IsNormalItem) ||
                   (Game.instance.detailsArray[_currentIndex] is InventoryItemProxy && !(Game.instance.detailsArray[_currentIndex] as InventoryItemProxy).InventoryItem.IsNormalItem)))
            {
                NextIndex();
            }
            _iData = null;
            data = Game.instance.detailsArray[_currentIndex];
            _hasTrashedOnce = false;
        }

        /// <summary>
        /// Wraps past the end back to 0. Example: with 4 entries, index 3 becomes 0.
        /// </summary>
        private void NextIndex()
        {
            _currentIndex++;
            if (_currentIndex >= Game.instance.detailsArray.Length)
            {
                _currentIndex = 0;
            }
        }
        /// <summary>
        /// Wraps below zero to the last index, so with 4 entries index 0 becomes 3.
        /// </summary>
        private void PrevIndex()
        {
            _currentIndex--;
            if (_currentIndex < 0)
            {
                _currentIndex = Game.instance.detailsArray.Length - 1;
            }
        }

        /// <summary>
        /// Mirrors NextItem in the other direction. It does the same trash flush first, applies the
        /// same skip rule and stops the same way on returning to the starting entry, which then
        /// simply re-selects it.
        /// </summary>
        private void PrevItem()
        {
            TrashItems();

            int startIndex = _currentIndex;
            PrevIndex();
            while (_currentIndex != startIndex && (Game.instance.detailsArray[_currentIndex] is ItemData ||
                   (Game.instance.detailsArray[_currentIndex] is InventoryItem && !(Game.instance.detailsArray[_currentIndex] as InventoryItem).IsNormalItem) ||
                   (Game.instance.detailsArray[_currentIndex] is InventoryItemProxy && !(Game.instance.detailsArray[_currentIndex] as InventoryItemProxy).InventoryItem.IsNormalItem)))
            {
                PrevIndex();
            }
            _iData = null;
            data = Game.instance.detailsArray[_currentIndex];
            _hasTrashedOnce = false;
        }

        /// <summary>
        /// The data viewed as a proxy, which pins one quality of an inventory item. It is null for
        /// any other data type.
        /// </summary>
        private InventoryItemProxy iip
        {
            get
            {
                return data as InventoryItemProxy;
            }
        }

        /// <summary>
        /// The underlying inventory item, taken from a proxy or from data itself. It is null for
        /// unowned entries, which drives the owned or unowned branch in OnUpdateUI.
        /// </summary>
        private InventoryItem ii
        {
            get
            {
                if (iip != null)
                    return iip.InventoryItem;
                if (data as InventoryItem != null)
                    return data as InventoryItem;
                return null;
            }
        }

        private ItemData _iData;
        /// <summary>
        /// The item lookup for TradeItemData is cached in _iData. The cache is cleared when the
        /// arrows change data.
        /// </summary>
        private ItemData iData
        {
            // Checks the inventory item's data first, then plain ItemData, and only then the trade
            // lookup. Only trade entries ever touch the cache.
            get
            {
                if (ii != null)
                    return ii.itemData;
                if (data as ItemData != null)
                    return data as ItemData;
                if (data as TradeItemData != null)
                {
                    if (_iData == null)
                    {
                        _iData = Game.instance.data.FindItem((data as TradeItemData).ItemUid);
                    }
                    return _iData;
                }
                return null;
            }
        }

        /// <summary>
        /// The value -1 means the data was not found in detailsArray. The arrows are hidden in that
        /// case, so the index helpers only ever run from a valid starting position.
        /// </summary>
        private int _currentIndex = -1;
        #endregion
    }
}
