/*
 * Shows one crafting slot as a clickable button, with its background, idle prompt, lock icons,
 * crafted item or module image, timer and progress bar. Clicks become unlock, start-craft,
 * collect, speed-up or cancel actions. The data setter moves a change subscription onto the slot,
 * and each change reruns UpdateUI, which picks sprites from the slot's lock, auto, done and type
 * state; Update redraws the timer and progress bar every frame. Click actions send commands
 * through one shared ServerCommand and apply the predicted result locally at once, and storing an
 * item also waits on that command's reply. While visiting, no click listeners are added and module
 * slots are drawn as empty.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class CraftingSlotControl : ObjectControl
    {
        public RectTransform itemContent;
        public ImageLoader moduleImage;
        public ItemControl itemPrefab;
        /// <summary>
        /// Cloned from itemPrefab on the first OnUpdateUI and reused after that; the store-item
        /// effect reads its sprite.
        /// </summary>
        ItemControl itemControl;

        public TMPro.TextMeshPro craftingTimer;
        public TMPro.TextMeshProUGUI idleText;
        public Image idleImage;
        public Image lockImage;
        public Image bgLockImage;

        public Sprite backgroundEmpty;
        public Sprite backgroundCrafting;
        public Sprite backgroundCompleted;

        public Sprite backgroundEmptyAuto;
        public Sprite backgroundCraftingAuto;
        public Sprite backgroundCompletedAuto;

        public Material normalTextMat;
        public Material autoTextMat;

        public ButtonController button;
        public ButtonController lockedButton;
        public Slider progressSlider;
        public Image progressSliderImage;
        public Sprite sliderImage;
        public Sprite sliderImageAuto;

        public PaySlotUnlockControl unlockPrefab;
        public PaySpeedUpControl speedUpPrefab;
        public FusionControl fusionPrefab;

        /// <summary>
        /// Hidden at the start of every click and played only after a StoreItem command is sent.
        /// </summary>
        private ParticleSystem _storeItemFx;
        /// <summary>
        /// Holds the slot that sent StoreItem, so the reply handler can check whether that slot has
        /// been emptied.
        /// </summary>
        private Slot _storeItemSlot;
        private GameObject _slotDoneFx;
        /// <summary>
        /// Pressed-state sprites for each mode; the locked state uses the invisible texture so
        /// pressing a locked slot shows no background.
        /// </summary>
        private SpriteState _lockedSprSt;
        private SpriteState _autoSprSt;
        private SpriteState _craftSprSt;
        /// <summary>
        /// Shared by every command this control sends; the StoreItem reply handler reads its
        /// respondEvents.
        /// </summary>
        private ServerCommand _command;

        /// <summary>
        /// Null whenever data is not a Slot, which is why most paths check it first.
        /// </summary>
        Slot slot { get { return this.data as Slot; } }

        public override object data
        {
            get { return base.data; }
            // Unsubscribes from the old slot before replacing it so a reused control stops
            // reacting to its previous slot; it subscribes only when active and not visiting, and
            // otherwise OnEnable does it.
            set
            {
                if (this.slot != null)
                    this.slot.callbackContext.onChanges -= onSlotChange;
                base.data = value;
                if (this.slot != null && !Game.instance.visiting && isActiveAndEnabled)
                    this.slot.callbackContext.onChanges += onSlotChange;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // The glow is parented without keeping world position, so it follows the slot's
            // layout; OnUpdateUI turns it on only for done slots.
            _slotDoneFx = Game.instance.assets.CloneGameObject("craftingSlotGlow");
            _slotDoneFx.transform.SetParent(this.transform, false);

            this._storeItemFx = Game.instance.assets.CloneGameObject<ParticleSystem>("storeItemCraftSlotFx");
            this._storeItemFx.transform.SetParent(this.transform, false);
            this._command = new ServerCommand();
            // Update later ties this image to the idle text's visibility.
            this.idleImage.gameObject.SetActive(true);
            this._lockedSprSt = new SpriteState();
            this._lockedSprSt.pressedSprite = Game.instance.assets.GetInvisibleTexture();
            this._craftSprSt = new SpriteState();
            this._craftSprSt.pressedSprite = this.backgroundCrafting;
            this._autoSprSt = new SpriteState();
            this._autoSprSt.pressedSprite = this.backgroundCraftingAuto;
            this.idleText.text = Game.instance.text.GetText("call_to_action_craft");
        }

        protected override void Start()
        {
            base.Start();

            // While visiting the slot is view-only, so neither button gets a click handler.
            if (!Game.instance.visiting)
            {
                // Both the normal and locked buttons run the same handler, which picks its action
                // from the slot's state.
                this.button.onClick.AddListener(this.TriggerCraftingSlotSelection);
                this.lockedButton.onClick.AddListener(this.TriggerCraftingSlotSelection);
            }
        }

        protected override void OnEnable()
        {
            // Changes made while disabled were not observed, so it resubscribes and redraws at
            // once.
            if (!Game.instance.visiting && this.slot != null)
                this.slot.callbackContext.onChanges += onSlotChange;
            UpdateUI();
        }

        protected override void OnDisable()
        {
            // Pairs with the subscription made in OnEnable or in the data setter.
            this.slot.callbackContext.onChanges -= onSlotChange;
        }

        protected override void OnDestroy()
        {
            this.button.onClick.RemoveListener(this.TriggerCraftingSlotSelection);
            this.lockedButton.onClick.RemoveListener(this.TriggerCraftingSlotSelection);
            // Goes through the data setter, which removes the change handler from the slot.
            this.data = null;
            base.OnDestroy();
        }

        void onSlotChange(object sender, CallbackArgs e)
        {
            UpdateUI();
        }

        protected override void OnUpdateUI()
        {
            // Created lazily so prefab instances that never get a slot never build an item view.
            if (itemControl == null)
            {
                itemControl = Clone<ItemControl>(itemPrefab, true);
                itemControl.SetParent(itemContent);
            }

            if (this.slot != null)
            {
                this.idleText.fontSharedMaterial = this.slot.IsAuto ? this.autoTextMat : this.normalTextMat;
                // Content stays visible for a locked slot so the lock images can show; the fusion
                // branch below turns it on again for an empty fusion slot.
                this.itemContent.gameObject.SetActive(this.slot.Uid.value != null || this.slot.Locked);
                // Item and module images start hidden, and the branch for the slot's type turns on
                // only the one it needs.
                this.itemControl.gameObject.SetActive(false);
                this.button.spriteState = this.slot.IsAuto ? this._autoSprSt : this._craftSprSt;
                this.progressSliderImage.sprite = this.slot.IsAuto ? this.sliderImageAuto : this.sliderImage;
                this.moduleImage.gameObject.SetActive(false);
                if (!this.slot.Locked)
                {
                    this.lockImage.gameObject.SetActive(false);
                    this.bgLockImage.gameObject.SetActive(false);
                    // Local copy because a visited module slot forces it to false below.
                    bool done = this.slot.Done;
                    this._slotDoneFx.SetActive(done);
                    if (this.slot.Uid.value != null)
                    {
                        this.itemContent.gameObject.SetActive(true);
                        if (this.slot.Type == "module")
                        {
                            if (!Game.instance.visiting)
                            {
                                this.moduleImage.gameObject.SetActive(true);
                                var moduleData = Game.instance.user.FindModuleById(this.slot.Uid.value);
                                var layout = Game.instance.views.GetLayout<LayoutWorkshop>();

                                if (moduleData != null && layout != null)
                                {
                                    var viewShop = layout.ViewShop;
                                    if (viewShop != null)
                                    {
                                        var gameModule = viewShop.FindGameModule(moduleData.Id);

                                        this.moduleImage.LoadAsync(moduleData.GetAssetName());

                                        // The upgrade effect starts only while the module is still
                                        // being crafted and exists in the shop view.
                                        if (!done && gameModule != null)
                                            Game.instance.fxManager.ModuleStartUpgrade(gameModule);
                                    }
                                }
                            }
                            else
                            {
                                // When visiting, a module slot never shows the completed
                                // background here.
                                done = false;
                            }
                        }
                        else if (this.slot.Type == "item")
                        {
                            this.itemControl.gameObject.SetActive(true);
                            this.itemControl.data = Game.instance.data.FindItem(this.slot.Uid);
                        }
                        // Completed if done, otherwise crafting, with IsAuto picking the auto
                        // variant; a done auto slot gets backgroundCompletedAuto.
                        this.button.sprite = done ? (this.slot.IsAuto ? this.backgroundCompletedAuto : this.backgroundCompleted) : (this.slot.IsAuto ? this.backgroundCraftingAuto : this.backgroundCrafting);
                    }
                    else if(this.slot.Type == "fusion")
                    {
                        // Fusion
                        this.itemContent.gameObject.SetActive(true);
                        this.moduleImage.gameObject.SetActive(true);
                        // Reached only when the slot holds no uid but its type is fusion, so it
                        // shows the fusion icon instead of an item.
                        this.moduleImage.LoadAsync("icon_fusion");
                        this.button.sprite = done ? (this.slot.IsAuto ? this.backgroundCompletedAuto : this.backgroundCompleted) : (this.slot.IsAuto ? this.backgroundCraftingAuto : this.backgroundCrafting);
                    }
                    else
                    {
                        // Empty unlocked slot.
                        this.button.sprite = this.slot.IsAuto ? this.backgroundEmptyAuto : this.backgroundEmpty;
                    }
                }
                else
                {
                    // Locked slots hide the button art behind invisible sprites so only the lock
                    // images show.
                    this.lockImage.gameObject.SetActive(true);
                    this.bgLockImage.gameObject.SetActive(true);
                    this.button.sprite = Game.instance.assets.GetInvisibleTexture();
                    this.button.spriteState = this._lockedSprSt;

                }

               
            }
        }

        /// <summary>
        /// Runs every frame to keep the timer and progress live; the visibility set here overrides
        /// what OnUpdateUI chose.
        /// </summary>
        void Update()
        {
            if (this.slot != null)
            {
                // Visited module slots show as empty with no timer, whatever their state.
                if (Game.instance.visiting && this.slot.Type == "module")
                {
                    this.button.sprite = this.slot.IsAuto ? this.backgroundEmptyAuto : this.backgroundEmpty;
                    this.craftingTimer.gameObject.SetActive(false);
                    return;
                }

                this.craftingTimer.gameObject.SetActive(this.slot.Done || this.slot.End.value > 0);
                // The idle prompt shows only for an unlocked slot with no end time that isn't
                // done.
                this.idleText.gameObject.SetActive(!this.slot.Done && this.slot.End.value <= 0 && !this.slot.Locked);
                // Uses activeInHierarchy, so the image also hides when a parent of the text is
                // inactive.
                this.idleImage.gameObject.SetActive(this.idleText.gameObject.activeInHierarchy);
                // While visiting, a slot whose local completion time has passed is also drawn as
                // finished.
                if (this.slot.Done || (Game.instance.visiting && this.slot.LocalCompleteAt <= DateTime.Now))
                {
                    this.progressSlider.gameObject.SetActive(false);
                    // Modules are deployed rather than collected, so they get a different call to
                    // action.
                    if (this.slot.Type != "module")
                    {
                        this.craftingTimer.text = Game.instance.text.GetText("call_to_action_collect");
                    }
                    else
                    {
                        this.craftingTimer.text = Game.instance.text.GetText("call_to_action_deploy");
                    }
                    this.button.sprite = this.slot.IsAuto ? this.backgroundCompletedAuto : this.backgroundCompleted;
                }
                else if (this.slot.PausedAt > 0)
                {
                    this.progressSlider.gameObject.SetActive(true);
                    this.craftingTimer.text = Game.instance.text.GetText("paused");
                    // Remaining time is End minus PausedAt and progress is one minus remaining
                    // over total; Begin 0, End 10000, PausedAt 4000 gives 6000 left and 0.4
                    // progress.
                    var timespan = TimeSpan.FromMilliseconds(this.slot.End - this.slot.PausedAt);
                    var ms = timespan.TotalMilliseconds;
                    var percentage = 1 - ms / (this.slot.End.value - this.slot.Begin.value);
                    this.progressSlider.value = (float)percentage;
                }
                else if (this.slot.End.value > 0)
                {
                    if (!this.slot.isWaitingForServer)
                    {
                        this.progressSlider.gameObject.SetActive(true);
                        // A running slot counts down against the local completion clock and fills
                        // the bar the same way as the paused case.
                        var timespan = this.slot.LocalCompleteAt.Get() - DateTime.Now;
                        var ms = timespan.TotalMilliseconds;
                        var percentage = 1 - ms / (this.slot.End.value - this.slot.Begin.value);
                        this.progressSlider.value = (float)percentage;
                        // Under one second, including already past, the timer reads "1s" so it
                        // never shows zero or negative before the slot becomes done.
                        if (ms >= 1000)
                        {
                            this.craftingTimer.text = Utils.FormatTimeSpan(timespan);
                        }
                        else
                        {
                            this.craftingTimer.text = "1s";
                        }
                    }
                    else
                    {
                        // While waiting for the server there is no local clock, so the full
                        // duration is shown and the bar is hidden.
                        var timespan = TimeSpan.FromMilliseconds(this.slot.End - this.slot.Begin);
                        this.craftingTimer.text = Utils.FormatTimeSpan(timespan);
                        this.progressSlider.gameObject.SetActive(false);
                    }
                }
                else
                {
                    this.progressSlider.gameObject.SetActive(false);
                }
            }
            else
            {
                this.progressSlider.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Branches in order: locked slots offer an unlock, empty non-fusion slots open the
        /// inventory, done slots are collected by type, and any other slot offers a speed-up when
        /// allowed.
        /// </summary>
        void TriggerCraftingSlotSelection()
        {
            this._storeItemFx.gameObject.SetActive(false);

            if (this.slot.Locked.value)
            {
                if (Game.instance.user.CanUnlockSlot())
                {
                    PaySlotUnlockControl popup = Clone<PaySlotUnlockControl>(this.unlockPrefab, false);
                    popup.mode = PaySlotUnlockControl.Mode.Craft;
                    // Looks up unlock data by the number of unlocked slots; with three unlocked it
                    // asks for entry 3.
                    SlotData data = Game.instance.data.FindCraftSlot(Game.instance.user.Slots.Count(x => x.Locked == false));
                    popup.data = data;
                    popup.callback = (PaySlotUnlockControl.DialogResult result) =>
                    {
                        if(result == PaySlotUnlockControl.DialogResult.Gold)
                        {
                            // Paying with gold sends useGems false with a zero gem prediction,
                            // while gems send the popup's price.
                            _command.Send("command", "UnlockNextSlot", "useGems", false, "gemsPrediction", 0, "kind", User.UNLOCK_SLOT_CRAFT);
                        }
                        else if (result == PaySlotUnlockControl.DialogResult.Gems)
                        {
                            // Event name joins the prefix, slot index and gem price with colons.
                            Analytics.LogEvent(string.Format("{0}:{1}:{2}", "Gems:Purchase:SlotUnlock:Crafting", this.slot.Index, data.gems));
                            _command.Send("command", "UnlockNextSlot", "useGems", true, "gemsPrediction", data.gems, "kind", User.UNLOCK_SLOT_CRAFT);
                        }
                        
                    };
                    WindowManager.instance.SetPopupWindow(popup, false, false);
                }
            }
            else if (this.slot.Uid.value == null && !this.slot.Done && this.slot.Type != "fusion")
            {
                if (Game.instance.user.CanCraft())
                {
                    var inventory = Game.instance.views.GetView<ViewInventory>();
                    if (inventory == null)
                    {
                        inventory = Game.instance.views.ViewCreate<ViewInventory>();
                    }
                    // Hands this slot to the inventory view as its context, whether the view was
                    // found or just created.
                    inventory.contextObject = this.slot;
                    if (!inventory.visible)
                    {
                        inventory.ViewShow();
                    }
                    Game.instance.soundManager.PlaySound(eSoundId.eSFX_CardListOpen);
                }
            }
            else if (this.slot.Done)
            {
                if (this.slot.Type == "item")
                {
                    // Storing is refused once the inventory count reaches the storage_capacity
                    // modifier; with 50 items and capacity 50 only the warning shows and no
                    // command is sent.
                    if (Game.instance.user.InventoryCount >= (long)Game.instance.user.Modifier.value["storage_capacity"])
                    {
                        GameObject go = GameObject.Find("InfoPanel");
                        go.GetComponent<InfoPanel>().PushMessage(Game.instance.text.GetText("warning_inventory_full"), InfoPanel.MessageType.Error);
                    }
                    else
                    {
                        // Subscribes before sending so the reply cannot be missed; the handler
                        // removes itself.
                        _command.onServerResponseEvent += OnStoreItemServerResponseEvent;
                        _command.Send("command", "StoreItem", "slot", this.slot.Index);
                        this._storeItemSlot = this.slot;
                        // Counts the item as pending until the reply handler takes the count back
                        // down by one.
                        Game.instance.user.PredictedCount.Set(Game.instance.user.PredictedCount + 1);
                        Game.instance.fxManager.StoreItem(this.slot.Uid, this.transform as RectTransform, this.itemControl.itemSpriteImage.GetComponent<SpriteRenderer>().sprite);

                        this._storeItemFx.gameObject.SetActive(true);
                        this._storeItemFx.Play(true);

                        // Clears the slot locally without waiting, which the reply handler relies
                        // on when it checks for an empty uid.
                        this.slot.EndCrafting();
                    }
                }
                else if (this.slot.Type == "module")
                {
                    // Modules placed in the shop view are upgraded there; otherwise the upgrade is
                    // sent with zero position and orientation and the level is raised locally.
                    var viewShop = Game.instance.views.GetLayout<LayoutWorkshop>().ViewShop;
                    var gameModule = viewShop.FindGameModule(this.slot.Uid);
                    if (gameModule != null)
                    {
                        // Without room for the upgrade the footprint and an error show, and the
                        // slot stays done so it can be tried again.
                        if (!gameModule.CanUpgrade())
                        {
                            gameModule.ShowUpgradeFootPrint();
                            Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_upgrade_no_space"), InfoPanel.MessageType.Error);
                        }
                        else
                        {
                            gameModule.ExecuteUpgrade(this.slot.Index);
                            Game.instance.soundManager.PlaySound(eSoundId.eSFX_ModuleComplete);
                            this.slot.EndCrafting();
                        }
                    }
                    else
                    {
                        _command.Send("command", "UpgradeModule", "slot", this.slot.Index, "x", 0, "y", 0, "o", 0);
                        var module = Game.instance.user.FindModuleById(this.slot.Uid);
                        if (module != null)
                            module.Level.Set(module.Level + 1);
                        Game.instance.soundManager.PlaySound(eSoundId.eSFX_ModuleComplete);
                        this.slot.EndCrafting();
                    }
                }else if(this.slot.Type == "fusion"){
                    // A done fusion slot opens the fusion window with the slot, and the slot is
                    // not ended here.
                    FusionControl popup = Clone<FusionControl>(this.fusionPrefab, false);
                    popup.slot = this.slot;
                    WindowManager.instance.SetFullScreenWindow(popup, false);
                }
            }
            else if (Game.instance.user.CanSpeedUpCraft())
            {
                // Offers finishing now for gems or cancelling the craft.
                var popup = Clone<PaySpeedUpControl>(this.speedUpPrefab, false);
                popup.data = this.slot;
                popup.callback = (PaySpeedUpControl.DialogResult result) =>
                {
                    if (result == PaySpeedUpControl.DialogResult.Instant)
                    {
                        // The cost is read before FinishCrafting runs, and the same value is sent
                        // as the prediction and subtracted.
                        long gemCost = this.slot.instantGemCost;
                        Game.instance.ServerSend(new object[]{
                            "command", "FinishSlotCraft",
                            "slot", this.slot.Index,
                            "gemsPrediction", gemCost
                        });
                        // The local balance drops at once; 120 gems with a cost of 30 leaves 90.
                        Game.instance.user.Gems.Set(Game.instance.user.Gems - gemCost);
                        this.slot.FinishCrafting();
                    }
                    else if (result == PaySpeedUpControl.DialogResult.CancelSlot)
                    {
                        Game.instance.ServerSend("command", "CancelSlotCraft", "slot", this.slot.Index);

                        if (this.slot.Type == "module")
                        {
                            var module = Game.instance.user.FindModuleById(this.slot.Uid.value);
                            var viewShop = Game.instance.views.GetLayout<LayoutWorkshop>().ViewShop;
                            var gameModule = viewShop != null ? viewShop.FindGameModule(module.Id) : null;

                            if (gameModule != null)
                            {
                                // Stops the upgrade effect OnUpdateUI started for this module.
                                Game.instance.fxManager.ModuleStopUpgrade(gameModule.transform);
                            }
                        }
                        this.slot.CancelCrafting();
                    }


                };
                WindowManager.instance.SetPopupWindow(popup, false, false);
            }
        }

        private void OnStoreItemServerResponseEvent()
        {
            // Removes itself first so each StoreItem reply is handled once.
            _command.onServerResponseEvent -= OnStoreItemServerResponseEvent;
            // The reply's inventory change holds the stored item: the prediction is over.
            Game.instance.user.PredictedCount.Set(Game.instance.user.PredictedCount - 1);
            var layout = Game.instance.views.GetLayout<LayoutWorkshop>();

            // Worker XP effects play only when the slot has been emptied and the workshop layout
            // exists.
            if (_storeItemSlot.Uid.value == null && layout != null)
            {
                var viewShop = layout.ViewShop;
                foreach (var eve in _command.respondEvents)
                {
                    if (eve is WorkerGainXpEvent)
                    {
                        var e = eve as WorkerGainXpEvent;
                        var uid = e.worker["uid"] as string;
                        var worker = viewShop.FindWorkerAi(uid);
                        var realWorker = Game.instance.user.FindWorkerByUid(uid);
                        var gained = e.gained;
                        // Starting XP is the current total minus the gain; a worker at 250 that
                        // gained 40 animates from 210.
                        var prevTotalXp = realWorker.Xp.value - gained;

                        if (worker != null)
                        {
                            Game.instance.fxManager.AiGainXpFromBaseUiCam(this.transform, worker, prevTotalXp, gained);
                        }
                    }
                }
            }
        }
    }
}
