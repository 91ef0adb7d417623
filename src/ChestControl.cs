/*
 * Drives a chest-opening screen: it marks which chests the user owns, spawns the selected chest
 * model under spawnPoint, and lets the user open it with gems or a matching key. Opening sends an
 * OpenChest server command and locks the buttons. The OpenChestEvent reply builds the reward
 * display inside the chest and moves a small state machine from Idle to Open. The Open state's end
 * callback unlocks the buttons and refreshes the UI. _hasOpenedOne links these steps: once set,
 * the gems button respawns a closed chest instead of buying. The state machine is ticked through
 * the game scheduler, registered in Start and removed in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class ChestControl : Control
	{
        public ButtonController exitButton;
        public TextMeshProUGUI gemsText;
        public ButtonController gemsButton;
        public ButtonController chestClickPanel;
        public TextMeshProUGUI chestOpenText;
        public RectTransform gemsButtonPanel;
        public TextMeshProUGUI gemsButtonOpenAnotherText;
        public TextMeshProUGUI itemContentText;
        public ButtonController keyButton;
        public ImageLoader keyImage;
        public Image[] chestsImages;
        public ButtonToggleController[] chestsButtons;
        public TextMeshProUGUI[] chestsLocked;
        public TextMeshProUGUI chestQuantityText;
        public RectTransform chestsButtonsPanel;
        public ChestCamera chestCamera { get; set; }
        /// <summary>
        /// The selected chest stack. It can be set before Start; otherwise Start picks one, and
        /// DropChest replaces it. The UI and purchase code read its Uid, Quantity and Price.
        /// </summary>
        public InventoryItemProxy inventoryChest { get; set; }
        public ItemControl itemPrefab;
        private Machine _machine;
        private ServerCommand _command;
        private Chest _chest;
        public Transform spawnPoint { get; set; }
        public ConfirmGemsPurchaseControl confirmControl;
        public MissingGemsControl missingGemsPrefab;
        private MissingGemsControl _missingGemsControl;
        /// <summary>
        /// True from the open event until the gems button respawns a chest. While set, the gems
        /// button resets instead of buying, and the key and open prompt stay hidden.
        /// </summary>
        private bool _hasOpenedOne;
        /// <summary>
        /// Index into Game.instance.data.Chests and into the parallel chestsButtons, chestsImages
        /// and chestsLocked arrays.
        /// </summary>
        private int _currentChest;
        private ItemControl _itemControl;

        protected override void Start()
        {
            base.Start();
            _command = new ServerCommand();
            _machine = new Machine("chest");
            Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);
            Game.instance.serverEventDispatcher.AddListener<OpenChestEvent>(OnOpenChestEvent);
            gemsButton.onClick.AddListener(OnGems);
			keyButton.onClick.AddListener(OnKey);
            chestClickPanel.onClick.AddListener(OnGems);
            // The click panel stays hidden while FreeChest is set, so the free open is only
            // reachable through gemsButton.
            chestClickPanel.gameObject.SetActive(!Game.instance.user.FreeChest);
            exitButton.onClick.AddListener(OnExit);
            itemContentText.text = string.Empty;
            gemsText.text = string.Empty;

            // Update chest images
            InventoryItemProxy firstUnlockedChest = Game.instance.user.FindInventoryItemProxyByUid(Game.instance.data.Chests[0].uid);
            // Chests, chestsLocked and chestsButtons are indexed within chestsImages' bounds, so
            // all must be at least that long. Unowned chests are blacked out, marked ? and made
            // non-interactable.
            for (int i = 0; i < chestsImages.Length; i++)
            {
                // This local hides the inventoryChest property only inside the loop; the checks
                // after the loop read the property.
                InventoryItemProxy inventoryChest = Game.instance.user.FindInventoryItemProxyByUid(Game.instance.data.Chests[i].uid);
                if (inventoryChest != null)
                {
                    chestsLocked[i].text = string.Empty;
                    if(inventoryChest.Quantity > 0)
                    {
                        firstUnlockedChest = inventoryChest;
                    }
                }
                else
                {
                    chestsImages[i].color = Color.black;
                    chestsLocked[i].text = "?";
                    chestsButtons[i].interactable = false;
                }
            }

            // Setup first chest
            if (inventoryChest == null && firstUnlockedChest != null)
            {
                inventoryChest = firstUnlockedChest;
            }
            if (inventoryChest != null)
            {
                // Derives the index from the item data's position in Chests, so the matching
                // toggle can be shown as selected.
                _currentChest = Game.instance.data.Chests.IndexOf(inventoryChest.InventoryItem.itemData);
                GameObject chestObject = Game.instance.assets.CloneGameObject(inventoryChest.Uid);
                chestObject.transform.SetParent(spawnPoint, false);
                _chest = chestObject.GetComponent<Chest>();
                _machine.TransitionTo(new Idle(_chest, chestCamera));
                chestsButtons[_currentChest].isToggled = true;
            }

           
            // Also runs when no chest was found, which blanks the texts and disables both open
            // paths.
            UpdateUI();
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Releases the inventory HUD lock taken by OpenChestInternal, so it does not outlive
            // the screen.
            Game.instance.playerHud.inventoryHudControl.isLocked = false;

            Game.instance.gameScheduler.UnregisterUpdate(UpdateFsm);
            gemsButton.onClick.RemoveListener(OnGems);
            keyButton.onClick.RemoveListener(OnKey);
            chestClickPanel.onClick.RemoveListener(OnGems);
            exitButton.onClick.RemoveListener(OnExit);
            Game.instance.serverEventDispatcher.RemoveListener<OpenChestEvent>(OnOpenChestEvent);
            // Destroys the spawned chest model together with any reward item parented inside it.
            Utils.DestroyChildren(spawnPoint, true);
        }

        private void UpdateFsm()
        {
            if (_machine.started)
            {
                _machine.Update();
            }
        }

        /// <summary>
        /// Refreshes texts and buttons from inventoryChest and _hasOpenedOne. With no chest
        /// selected, it clears everything and disables the gems button, click panel and key.
        /// </summary>
        private void UpdateUI()
        {
            if (inventoryChest != null)
            {
                chestQuantityText.text = "x" + inventoryChest.Quantity.ToString();
                // A zero price is displayed as the fixed text 25; any other price is shown as is.
                gemsText.text = inventoryChest.Price == 0 ? "25" : inventoryChest.Price.ToString();
                // The localized template receives the chest name, and the result is upper-cased
                // with each space widened to five. For example, a template "open {0}" with the
                // name Iron Chest gives "OPEN     IRON     CHEST".
                chestOpenText.text = string.Format(Game.instance.text.GetText("chest_open"), inventoryChest.InventoryItem.itemData.name).ToUpper().Replace(" ", "     ");
                chestOpenText.enabled = !_hasOpenedOne;
                gemsButtonPanel.gameObject.SetActive(!_hasOpenedOne);
                gemsButtonOpenAnotherText.text = _hasOpenedOne ? Game.instance.text.GetText("chest_open_another") : string.Empty;
                // Both open triggers need at least one chest in stock.
                gemsButton.interactable = inventoryChest.Quantity > 0;
                chestClickPanel.interactable = gemsButton.interactable;

                // The key is looked up by key_ plus the chest uid; for example, chest_iron needs
                // key_chest_iron. Its icon is icon_ plus the key uid. The key appears only while
                // owned and before an open.
                InventoryItemProxy key = Game.instance.user.FindInventoryItemProxyByUid("key_"+inventoryChest.Uid);
                if(key != null && key.Quantity > 0 && !_hasOpenedOne)
                {
                    keyButton.gameObject.SetActive(true);
                    keyButton.interactable = inventoryChest.Quantity > 0;
                    keyImage.LoadAsync("icon_" + key.Uid);
                }
                else
                {
                    keyButton.gameObject.SetActive(false);
                }
            }
            else
            {
                gemsButtonOpenAnotherText.text = string.Empty;
                gemsButton.interactable = false;
                chestClickPanel.interactable = false;
                chestQuantityText.text = string.Empty;
                gemsText.text = string.Empty;
                chestOpenText.text = string.Empty;
                keyButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Common path for key and gem opens. It logs three analytics events, locks the inventory
        /// HUD, sends OpenChest with the chest uid and disables the screen's buttons until the
        /// reply has played out. It checks neither gems nor stock itself.
        /// </summary>
        private void OpenChestInternal()
        {
            Analytics.LogEvent(string.Format("Chest:{0}:Purchased", inventoryChest.Uid));
            Analytics.LogEvent(string.Format("Gems:ConfirmFlow:ConfirmPopup:Confirmed:Chest:{0}", inventoryChest.Uid));
            Analytics.LogEvent(string.Format("Gems:Purchase:Chest:{0}", inventoryChest.Uid));

            Game.instance.playerHud.inventoryHudControl.isLocked = true;
            _command.Send("command", "OpenChest", "itemUid", inventoryChest.Uid);
            LockButtons();
        }

        private void OnKey()
        {
            // Disabled at once so a second tap cannot send another command before UpdateUI hides
            // the key.
            keyButton.interactable = false;
            OpenChestInternal();
        }

        /// <summary>
        /// Handles both gemsButton and chestClickPanel. After an open, it respawns a closed chest
        /// of the same type instead of buying; otherwise it runs the purchase flow.
        /// </summary>
        private void OnGems()
        {
            if (_hasOpenedOne)
            {
                // Same steps as SpawnAndDropCurrentChest, preceded by clearing the opened chest
                // and its reward.
                Utils.DestroyChildren(spawnPoint, true);
                itemContentText.text = string.Empty;
                GameObject chestObject = Game.instance.assets.CloneGameObject(inventoryChest.Uid);
                chestObject.transform.SetParent(spawnPoint, false);
                _chest = chestObject.GetComponent<Chest>();
                _hasOpenedOne = false;
                UpdateUI();
                _machine.TransitionTo(new Idle(_chest, chestCamera));
            }
            else
            {
                long chestPrice = inventoryChest.Price;
                // With enough gems, this either uses the one free open or asks for confirmation;
                // with too few, the missing-gems popup opens. The free open is therefore only
                // reached when gems cover the price.
                if (Game.instance.user.Gems >= chestPrice)
                {
                    if (Game.instance.user.FreeChest)
                    {
                        // Only the tutorial's chest is free.
                        Game.instance.user.FreeChest = false;
                        OpenChestInternal();
                    }
                    else
                    {
                        confirmControl.gameObject.SetActive(true);
                        // The confirm popup reports through this callback. Only Confirm sends the
                        // open command; any other result just logs a refusal.
                        confirmControl.Init(result =>
                        {
                            if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
                            {
                                OpenChestInternal();
                            }
                            else
                            {
                                Analytics.LogEvent(string.Format("Gems:ConfirmFlow:ConfirmPopup:Refused:Chest:{0}", inventoryChest.Uid));
                            }
                        });
                    }
                }
                else
                {
                    Analytics.LogEvent(string.Format("Gems:ConfirmFlow:MissingGemsPopup:Chest:{0}", inventoryChest.Uid));

                    // If the popup is closed without having bought some gems, it will
                    // be deactivated de facto so we need to reactivate it to be able to
                    // open the popup again since this is the only way to do so (when you don't have enough gems)
                    gemsButton.gameObject.SetActive(true);
                    // A new popup is cloned from missingGemsPrefab on each attempt and handed to
                    // WindowManager.
                    _missingGemsControl = Clone(missingGemsPrefab);
                    WindowManager.instance.SetPopupWindow(_missingGemsControl, true, false);
                }
            }
        }

		/// <summary>
		/// Server reply to OpenChest. Its content carries q (quality, converted to int), u (item
		/// uid), r (recipe flag) and c (count, read as long). It builds the reward inside the
		/// chest, keeps the reward text hidden and enters Open.
		/// </summary>
		private void OnOpenChestEvent(object sender, NetworkEventDispatcher.EventArgs args)
		{
			OpenChestEvent evt = args.evt as OpenChestEvent;
			// Events of any other type fail the cast and are ignored.
			if (evt != null)
			{
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_ChestOpen, inventoryChest.Uid);
				_hasOpenedOne = true;

				var content = evt.content;
				_itemControl = Clone(itemPrefab, true);
				_itemControl.quality = Convert.ToInt32(content["q"]);
				ItemData itemDataFound = Game.instance.data.FindItem(content["u"] as string);
				// Quality 0 adds no label; a quality of 2 looks up the text item_quality_2.
				string itemQualityText = _itemControl.quality > 0 ? Game.instance.data.GetText("item_quality_" + _itemControl.quality) : string.Empty;
				// Recipe rewards show the recipe message and a desaturated item in Recipe mode.
				// Other rewards show count, quality label and name.
				if ((bool)content["r"] == true)
				{
					Analytics.LogEvent(string.Format("Chest:{0}:Open:RecipeFound:{1}", inventoryChest.Uid, itemDataFound.uid));
					itemContentText.text = string.Format(Game.instance.text.GetText("chest_recipe"), Utils.FormatTitle(itemDataFound.name, false));
					_itemControl.mode = ItemControl.Mode.Recipe;
					_itemControl.style = ItemControl.Style.Desaturate;
				}
				else
				{
					Analytics.LogEvent(string.Format("Chest:{0}:Open:ItemFound:{1}:{2}:{3}", inventoryChest.Uid, itemDataFound.uid, (long)content["c"], itemQualityText));
					itemContentText.text = string.Format(Game.instance.text.GetText("chest_collected_item_message"), (long)content["c"], itemQualityText, Utils.FormatTitle(itemDataFound.name, false));
				}
				_itemControl.data = itemDataFound;
				// Parented to the chest's itemContent, which is hidden below and shown again by
				// Open.TransitionIn, so the item appears with the popup animation.
				_itemControl.SetParent(_chest.itemContent);
				itemContentText.enabled = false;
                // force item control rect transform to zero rotation
                _itemControl.rectTransform.localRotation = Quaternion.identity;

                chestOpenText.enabled = false;
                _chest.itemContent.gameObject.SetActive(false);

                // Order in the end callback matters: UnlockButtons sets gemsButton on and
                // chestClickPanel off, then UpdateUI sets both from stock and _hasOpenedOne.
                _machine.TransitionTo(new Open(_chest, chestCamera, delegate ()
                {
                    itemContentText.enabled = true;
                    UnlockButtons();
                    UpdateUI();
                }));

			}
        }

        /// <summary>
        /// Unlocks the inventory HUD and returns to the state matching the previous layout:
        /// workshop, city or tavern, with workshop for any other layout.
        /// </summary>
        private void OnExit()
        {
            Game.instance.playerHud.inventoryHudControl.isLocked = false;

            ViewLayout layout = Game.instance.views.previousLayout;
            if (layout is LayoutWorkshop)
            {
                Game.instance.gameMachine.TransitionTo<StateWorkshop>();
            }
            else if (layout is LayoutCity)
            {
                Game.instance.gameMachine.TransitionTo<StateCity>();
            }
            else if (layout is LayoutTavern)
            {
                Game.instance.gameMachine.TransitionTo<StateTavern>();
            }
            else
            {
                Game.instance.gameMachine.TransitionTo<StateWorkshop>();
            }
        }

        /// <summary>
        /// Spawns the current chest type, resets _hasOpenedOne, refreshes the UI and restarts Idle.
        /// Callers clear spawnPoint first.
        /// </summary>
        private void SpawnAndDropCurrentChest()
        {
            itemContentText.text = string.Empty;
            GameObject chestObject = Game.instance.assets.CloneGameObject(inventoryChest.Uid);
            chestObject.transform.SetParent(spawnPoint, false);
            _chest = chestObject.GetComponent<Chest>();
            _hasOpenedOne = false;
            UpdateUI();
            _machine.TransitionTo(new Idle(_chest, chestCamera));
        }

        /// <summary>
        /// chestIndex must be a valid index into Chests. If the user has no entry for that chest,
        /// only _currentChest changes and inventoryChest becomes null, while the old model stays in
        /// place.
        /// </summary>
        public void DropChest(int chestIndex)
        {
            _currentChest = chestIndex;
            inventoryChest = Game.instance.user.FindInventoryItemProxyByUid(Game.instance.data.Chests[_currentChest].uid);
            if (inventoryChest != null)
            {
                Utils.DestroyChildren(spawnPoint, true);
                SpawnAndDropCurrentChest();
            }
        }

        /// <summary>
        /// Disables chest selection, both open triggers and exit while an open is pending, and
        /// hides the chest selector panel.
        /// </summary>
        private void LockButtons()
        {
            foreach (ButtonController button in chestsButtons)
            {
                button.interactable = false;
            }
            gemsButton.interactable = false;
            chestClickPanel.interactable = false;
            exitButton.interactable = false;
            chestsButtonsPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Re-enables chest toggles only for owned chests, matching Start. The gems and click-panel
        /// values set here are replaced by UpdateUI, which runs right after in the Open callback.
        /// </summary>
        private void UnlockButtons()
        {
            for(int i = 0; i < chestsButtons.Length; i++)
            {
                var inventoryItemProxy = Game.instance.user.FindInventoryItemProxyByUid(Game.instance.data.Chests[i].uid);
                chestsButtons[i].interactable = inventoryItemProxy != null;
            }
            gemsButton.interactable = true;
            chestClickPanel.interactable = false;
            exitButton.interactable = true;
            chestsButtonsPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Base for both chest states: holds the chest whose animations they drive and the camera
        /// passed by ChestControl.
        /// </summary>
        private class ChestState : State
        {
            protected Chest _chest;
            protected ChestCamera _camera;

            public ChestState(Chest chest, ChestCamera camera)
            {
                _chest = chest;
                _camera = camera;
            }
        }

		private class Idle : ChestState
		{
			public Idle(Chest chest, ChestCamera camera)
				: base(chest, camera)
			{
			}

			protected override void TransitionIn(State previous)
			{
				base.TransitionIn(previous);
				_chest.anim.Play(_chest.idleAnim.name);
			}

			/// <summary>
			/// Never finishes: the idle clip is restarted whenever it stops or its normalized time
			/// reaches 1, so Idle lasts until ChestControl transitions away.
			/// </summary>
			protected override State.Result Update()
			{
				bool chestIdling = _chest.anim.isPlaying && _chest.anim[_chest.idleAnim.name].normalizedTime < 1f;
				if (!chestIdling)
				{
					_chest.anim.Play(_chest.idleAnim.name);
				}
				return Result.Continue;
			}
		}

		private class Open : ChestState
		{
			private System.Action _onTransitionOut;

			
			public Open(Chest chest, ChestCamera camera, System.Action onTransitionOut = null)
				: base(chest, camera)
			{
                _onTransitionOut = onTransitionOut;
			}

			protected override void TransitionIn(State previous)
			{
				base.TransitionIn(previous);
			    // Spawns the chest's itemPopup particle prefab under the chest, starts the open
			    // clip and blends in the popup clip. It then shows the item content that
			    // OnOpenChestEvent hid.
			    var particleSystem = (ParticleSystem) Instantiate(_chest.itemPopup);
                particleSystem.transform.SetParent(_chest.transform, false);
                _chest.anim.Play(_chest.openAnim.name);
				_chest.anim.Blend(_chest.itemPopupAnim.name);
                _chest.itemContent.gameObject.SetActive(true);
			}

			protected override void TransitionOut(State next)
			{
				// Releases the inventory HUD lock taken when the open was sent, then hands the
				// callback from OnOpenChestEvent to Utils.Fire.
				base.TransitionOut(next);

                Game.instance.playerHud.inventoryHudControl.isLocked = false;
				
				Utils.Fire(_onTransitionOut);
			}

			/// <summary>
			/// Continues while the animation plays and the popup clip's normalized time is below 1;
			/// otherwise returns Stop.
			/// </summary>
			protected override State.Result Update()
			{
				bool chestOpening = _chest.anim.isPlaying && _chest.anim[_chest.itemPopupAnim.name].normalizedTime < 1f;
				if (chestOpening)
				{
					return Result.Continue;
				}
				return Result.Stop;
			}
		}
	}
}
