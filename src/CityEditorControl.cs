/*
 * Drives the full-screen city customization editor: it wires its child controls, tracks the
 * selected card, previews its effects on the city map and panels, and buys it with mayor coins.
 * OnDestroy undoes the listeners, scheduler update, city value subscriptions, HUD counters and
 * global flags that Start sets up. A card selection reaches OnCardSelected through
 * CityEditorCardsControl, and UpdateData then recomputes cost, fame preview and boost slots from
 * the ListView's selected object. A purchase runs through OnApplyChangesWithCoins, a confirmation
 * and ApplyChanges, and the server reply refreshes the list and data. A state machine ticked by
 * the scheduler starts in Idle and moves to Customizations once the current animation stops.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class CityEditorControl : Control
    {
        /// <summary>
        /// Static flag, set true in Start and false in OnDestroy.
        /// </summary>
        public static bool IS_VISIBLE = false;

        public ButtonController exitButton;
        public Button exitPanel;

        public TextMeshProUGUI bannerTitle;
        public TextMeshProUGUI bannerDescription;

        public ButtonController applyChangesCoinsButton;
        public ButtonControllerCurrencyConfirm applyChangesConfirm;

        public Button crownJewelsInfoButton;

        public CityEditorFiltersControl filters;
        public CityEditorCardsControl cardsList;

        public TextMeshProUGUI extraFameStarsTitle;
        public TextMeshProUGUI extraFameStars;
        public Material currentFameMaterial;
        public Material extraFameMaterial;

        public TextMeshProUGUI mayorCoins;

        public RectTransform boostContent;
        public TextMeshProUGUI boostName;
        public ImageLoader[] boostKind;
        public TextMeshProUGUI[] boostText;
        public RectTransform[] boostTargets;
        public ImageLoader[] boostHeads;

        //Animations
        public Animation anim;
        public AnimationClip animCustomizationsIn;
        public AnimationClip animCustomizationsOut;

        EditorMachine _machine;
        public ViewCityMap cityMap { get; private set; }

        /// <summary>
        /// Set once a card focuses a building, so OnDestroy knows to unfocus the map.
        /// </summary>
        bool _hasFocusedBuilding = false;

        /// <summary>
        /// Set by UpdateData from whether the selected card is unlocked; there it only decides the
        /// coin cost.
        /// </summary>
        bool _hasChanges = false;
        /// <summary>
        /// Coins the selected card costs, or 0 when nothing is selected or the card is already
        /// unlocked. It is checked against the mayor coins before buying.
        /// </summary>
        long _coinsCost = 0;
        /// <summary>
        /// One command object is reused for every purchase; its callbacks are cleared in OnDestroy.
        /// </summary>
        ServerCommand _command = new ServerCommand();

        /// <summary>
        /// Cached by the pveInfo property and reset when the city's pve id changes.
        /// </summary>
        private PveInfo _pveInfo;

        /// <summary>
        /// Static event fired by cards; every editor that has run Start and not OnDestroy receives
        /// it through OnUnselect.
        /// </summary>
        public static Action<CityCustomizationData> onUnselect { get; set; }

        protected override void Start()
        {
            base.Start();
            IS_VISIBLE = true;

            cityMap = Game.instance.views.GetLayoutView<ViewCityMap>();

            exitButton.onClick.AddListener(OnExit);
            exitPanel.onClick.AddListener(OnExit);

            filters.RefreshCallback += OnRefreshCallback;
            // Must come before any RefreshItems call, which reads the filter through this
            // reference.
            cardsList.editorControl = this;

            cardsList.onCardSelected += OnCardSelected;
            onUnselect += OnUnselect;

            crownJewelsInfoButton.onClick.AddListener(OnCrownJewelsInfo);
            applyChangesCoinsButton.onClick.AddListener(OnApplyChangesWithCoins);

			applyChangesCoinsButton.title = Game.instance.text.GetText("buy_upgrade");

            bannerTitle.text = Game.instance.text.GetText("city_upgrades");
            extraFameStarsTitle.text = Game.instance.text.GetText("your_city_fame");

            _machine = new EditorMachine("Editor", this);
            // The machine advances only through UpdateFsm, which the scheduler calls once the next
            // line registers it.
            _machine.TransitionTo(new Idle());
            Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);

            Game.instance.user.City.fameStars.onChange += OnFameStarsChange;
            Game.instance.user.City.pveUid.onChange += OnCityPveUidChange;
            Game.instance.user.City.mayorCoins.onChange += OnMayorCoinsChange;

            // These HUD counters are incremented here and decremented in OnDestroy; the two must
            // stay paired.
            Game.instance.playerHud.shortMenu++;
            Game.instance.playerHud.showGemsMode++;
            Game.instance.playerHud.showGoldMode++;
            WindowManager.instance.disableBackground = true;

            // Cleared while the editor is open and set back to true in OnDestroy.
            ViewCityMap.BuildingInfo.ON_CITY_CHANGE_EDIT_UPGRADE = false;

            if (WindowManager.instance.shouldHandleNotch)
            {
                WindowManager.instance.HandleNotchAnchorOffset(55, -30, cardsList.listView.rectTransform);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            IS_VISIBLE = false;

            exitButton.onClick.RemoveListener(OnExit);
            exitPanel.onClick.RemoveListener(OnExit);

            filters.RefreshCallback -= OnRefreshCallback;
            cardsList.onCardSelected -= OnCardSelected;
            onUnselect -= OnUnselect;

            crownJewelsInfoButton.onClick.RemoveListener(OnCrownJewelsInfo);
            applyChangesCoinsButton.onClick.RemoveListener(OnApplyChangesWithCoins);

            Game.instance.user.City.fameStars.onChange -= OnFameStarsChange;
            Game.instance.user.City.pveUid.onChange -= OnCityPveUidChange;
            Game.instance.user.City.mayorCoins.onChange -= OnMayorCoinsChange;

            Game.instance.gameScheduler.UnregisterUpdate(UpdateFsm);

            Game.instance.playerHud.shortMenu--;
            Game.instance.playerHud.showGemsMode--;
            Game.instance.playerHud.showGoldMode--;

            // Closes the editor's view if one is still registered.
            var pv = Game.instance.views.GetView<ViewCityEditor>();
            if (pv != null)
                pv.ViewClose();

            if(_hasFocusedBuilding)
            {
                cityMap.UnFocusBuilding();
            }

            WindowManager.instance.disableBackground = false;
            // Reverts any upgrade previews shown through ShowBuildingUpgrade while editing.
            cityMap.ResetBuildingsUpgrades();

            ViewCityMap.BuildingInfo.ON_CITY_CHANGE_EDIT_UPGRADE = true;

            // Drops a pending OnServerResponseUpdate, so a late reply does not touch this control
            // after it is destroyed.
            _command.ClearCallbacks();
        }

        public int cardsInCategory
        {
            set
            {
                // Shows the localized name of the current filter with the count. For example,
                // filter town with 4 cards reads the text of key city_customization_town followed
                // by (4).
                bannerDescription.text = string.Format("{0} ({1})", Game.instance.text.GetText(string.Format("city_customization_{0}", filters.currentFilter)), value);
            }
        }

        private void UpdateFsm()
        {
            // A tick before the machine has started is skipped.
            if(_machine.started)
                _machine.Update();
        }

        private PveInfo pveInfo
        {
            get
            {
                // Built only when the current city has a non-empty pve id and that pve has not
                // ended. Otherwise it stays null, and the check repeats on each access.
                if (_pveInfo == null &&
                    !string.IsNullOrEmpty((string)Game.instance.currentCity.pveUid) &&
                    !(bool)Game.instance.currentCity.pveEnded)
                {
                    _pveInfo = new PveInfo(Game.instance.data.FindPve((string)Game.instance.currentCity.pveUid));
                }
                return _pveInfo;
            }
        }

        private void OnFameStarsChange(object sender, CallbackArg e)
        {
            // Passing false shows the city's plain fame without the selected card's preview.
            UpdateFameStars(false);
        }

        private void OnMayorCoinsChange(object sender, CallbackArg e)
        {
            UpdateMayorCoins();
        }

        private void OnCityPveUidChange(object sender, CallbackArg e)
        {
            // Forces pveInfo to rebuild for the new pve id before the fame is redrawn.
            _pveInfo = null;
            UpdateFameStars();
        }

        private void OnExit()
        {
            WindowManager.instance.RemoveCurrentFullScreenWindow();
        }

        private void OnRefreshCallback()
        {
            cardsList.RefreshItems();
        }

        private void OnCrownJewelsInfo()
        {
            PopupUtils.OkPopupShow(Game.instance.text.GetText("mayor_coins"), Game.instance.text.GetText("mayor_coins_desc"), null, false, true, true, true, false, Game.instance.text.GetText("got_it"), "icon_crownjewel", false);
        }

        private void OnApplyChangesWithCoins()
        {
            // Only the city's mayor may spend mayor coins, and only when the balance covers the
            // cost. For example, a balance of 500 against a cost of 600 pushes the missing coins
            // message instead of the confirmation.
            if (Game.instance.user.Id == Game.instance.user.City.mayorId)
            {
                if ((long)Game.instance.user.City.mayorCoins >= _coinsCost)
                {
                    // ApplyChanges runs only after the player confirms the spend.
                    applyChangesConfirm.Activate(ButtonControllerCurrencyConfirm.Type.MayorCoin, _coinsCost, () =>
                    {
                        ApplyChanges();
                    });
                }
                else
                {
                    Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("missing_mayor_coins"), InfoPanel.MessageType.Error);
                }
            }
            else
            {
                Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("you_must_be_mayor"), InfoPanel.MessageType.Error);
            }
        }

        private void ApplyChanges()
        {
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            // Only a selected card that is not yet equipped produces an entry; otherwise nothing
            // is sent and the button stays as it was.
            if(cardsList.listView.SelectedObject != null)
            {
                CityCustomizationData cData = cardsList.listView.SelectedObject as CityCustomizationData;
                if (!Game.instance.user.City.IsCustomizationEquiped(cData))
                {
                    list.Add(new Dictionary<string, object>() { { "uid", cData.uid }, { "active", true} });
                }
            }
            if (list.Count > 0)
			{
                // The button stays disabled until the reply, where UpdateData sets it again from
                // the cost.
                applyChangesCoinsButton.interactable = false;
                // The handler removes itself on the first reply, so repeated purchases do not
                // stack subscriptions.
                _command.onServerResponseEvent += OnServerResponseUpdate;
				_command.Send("command", "CityEditCustomizations", "customizations", list);
			}
        }

		private void OnServerResponseUpdate()
		{
            _command.onServerResponseEvent -= OnServerResponseUpdate;
            // Rebuilds the card list, which clears the selection, and then recomputes the panels
            // from the new state.
            OnRefreshCallback();
			UpdateData();
		}

        private void UpdateData()
        {
            _coinsCost = 0;
            if (cardsList.listView.SelectedObject != null)
            {
                CityCustomizationData cData = cardsList.listView.SelectedObject as CityCustomizationData;
                // The cost is charged only while the selected card is still locked; an unlocked
                // card costs 0, which disables the button below.
                _hasChanges = Game.instance.user.City.IsCustomizationUnlocked(cData);
                _coinsCost = !_hasChanges ? cData.cost : 0;
            }
            applyChangesCoinsButton.text = Utils.FormatNumber(_coinsCost, ',');
            applyChangesCoinsButton.interactable = _coinsCost > 0;
            UpdateFameStars();
            UpdateMayorCoins();
            UpdateBoosts();
        }

        private void UpdateFameStars(bool updateExtraFames = true)
        {
            long fameStars = 0;
            // The preview adds the selected card's fame only when that card is not yet equipped.
            if (updateExtraFames && cardsList.listView.SelectedObject != null)
            {
                // Add extraStars
                CityCustomizationData cData = cardsList.listView.SelectedObject as CityCustomizationData;
                if (!Game.instance.user.City.IsCustomizationEquiped(cData))
                {
                    fameStars += cData.fame;
                }
            }
            if (fameStars > 0)
            {
                // Shows the total and the extra. For example, 120 city stars and a card worth 5
                // read 125(+5) in the extra material.
                extraFameStars.text = string.Format("{0}(+{1})", Utils.FormatNumber((long)Game.instance.user.City.fameStars + fameStars, ','), Utils.FormatNumber(fameStars, ','));
                extraFameStars.fontSharedMaterial = extraFameMaterial;
            }
            else
            {
                // Without a preview, the value is the current city's fame plus the pve bonus.
                long pveStars = (long)Game.instance.currentCity.fameStars;
                if(pveInfo != null)
                {
                    // Pve tiers add (currentTier - 1) / 5 stars, so tier 11 adds 2. Past the last
                    // listed level, the endless level minus one is added as well, so endless level
                    // 3 adds 2 more.
                    pveStars += (pveInfo.currentTier - 1) / 5;
                    if(pveInfo.currentTier > pveInfo.pveLevels.Count)
                    {
                        pveStars += pveInfo.endlessLevel - 1;
                    }
                }
                extraFameStars.text = Utils.FormatNumber(pveStars, ',');
                extraFameStars.fontSharedMaterial = currentFameMaterial;
            }
        }

        private void UpdateMayorCoins()
        {
            // Balances above 99999 are abbreviated; smaller ones are written in full with comma
            // separators.
            mayorCoins.text = (long)Game.instance.user.City.mayorCoins > 99999 ? Utils.abreviateNumber((long)Game.instance.user.City.mayorCoins) : Utils.FormatNumber((long)Game.instance.user.City.mayorCoins, ',');
        }

        private void UpdateBoosts()
        {
            var customizationData = cardsList.listView.SelectedObject as CityCustomizationData;
            // With nothing selected, the boost slots keep whatever they last showed.
            if (customizationData != null)
            {
                var boostsData = customizationData.upgrades;
                boostName.text = string.Format(Game.instance.text.GetText("premium_upgrade_slot"), Game.instance.data.FindImprovementName(Game.instance.user.City.GetImprovementData(customizationData.family), true));
                // There are three fixed slots, so the four slot arrays need at least three
                // elements. Slots without a matching upgrade are hidden.
                for (int i = 0; i < 3; i++)
                {
                    if (i < boostsData.Count)
                    {
                        boostTargets[i].gameObject.SetActive(true);
                        var boost = boostsData[i];
                        // The default percentage is val times 100, so val 0.15 reads +15%.
                        boostText[i].text = string.Format("+{0}%", Utils.RealRound(boost.val * 100f));
                        switch (boost.boostType)
                        {
                            case CityCustomizationBoostData.BoostType.Upgrade:
                                {
                                    boostKind[i].gameObject.SetActive(false);
                                    boostHeads[i].gameObject.SetActive(true);
                                    boostHeads[i].LoadAsync(boost.assetName);
                                }
                                break;
                            case CityCustomizationBoostData.BoostType.Quest:
                                {
                                    boostKind[i].gameObject.SetActive(false);
                                    boostHeads[i].gameObject.SetActive(true);
                                    boostHeads[i].LoadAsync(boost.assetName);
                                }
                                break;
                            case CityCustomizationBoostData.BoostType.Resource:
                                {
                                    // Resource boosts hold a multiplier, so 1 is subtracted first:
                                    // val 1.25 reads +25%.
                                    boostText[i].text = string.Format("+{0}%", Utils.RealRound((boost.val - 1f) * 100f));
                                    boostKind[i].gameObject.SetActive(true);
                                    boostHeads[i].gameObject.SetActive(false);
                                    boostKind[i].LoadAsync(boost.assetName);
                                }
                                break;
                            case CityCustomizationBoostData.BoostType.Discipline:
                                {
                                    boostKind[i].gameObject.SetActive(true);
                                    boostHeads[i].gameObject.SetActive(false);
                                    boostKind[i].LoadAsync(boost.specificAssetName);
                                }
                                break;
                            case CityCustomizationBoostData.BoostType.Power:
                                {
                                    // Power is the only type that shows both the kind icon and the
                                    // head image.
                                    boostKind[i].gameObject.SetActive(true);
                                    boostHeads[i].gameObject.SetActive(true);
                                    boostHeads[i].LoadAsync(boost.specificAssetName);
                                    boostKind[i].LoadAsync(boost.assetName);
                                }
                                break;
                        }
                    }
                    else
                    {
                        boostTargets[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        private void OnCardSelected(object data)
        {
            CityCustomizationData cData = data as CityCustomizationData;
            if (cData != null)
            {
                // Locked level 1 cards preview the upgrade on their building; OnUnselect hides
                // that preview again under the same condition.
                if (!Game.instance.user.City.IsCustomizationUnlocked(cData) && cData.level == 1)
                {
                    cityMap.ShowBuildingUpgrade(cData.family, true);
                }
                _hasFocusedBuilding = true;
                cityMap.FocusOnBuilding(cData.family);
                boostContent.gameObject.SetActive(true);
            }
            // Also runs for null data, which resets the cost and fame preview when the selection
            // is cleared.
            UpdateData();
        }

        private void OnUnselect(CityCustomizationData cData)
        {
            // Unselects are ignored while the machine's InIn<Idle>() check is true; Idle resets
            // the panels itself on entry.
            if (!_machine.InIn<Idle>())
            {
                if (!Game.instance.user.City.IsCustomizationUnlocked(cData) && cData.level == 1)
                {
                    cityMap.ShowBuildingUpgrade(cData.family, false);
                    boostContent.gameObject.SetActive(false);
                }
                else
                {
                    boostContent.gameObject.SetActive(true);
                }
                UpdateData();
            }
        }

    #region EditorMachine
        /// <summary>
        /// Machine that carries the editor so its states can reach the control's fields.
        /// </summary>
        private class EditorMachine : Machine
        {
            public CityEditorControl editor;

            public EditorMachine(string name, CityEditorControl editor) : base(name)
            {
                this.editor = editor;
            }
        }

        private class EditorState : State
        {
            public CityEditorControl editor
            {
                // The state must run inside an EditorMachine; any other machine makes the cast
                // return null.
                get { return (Machine as EditorMachine).editor; }
            }
        }

        private class Idle : EditorState
        {
            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);
                // On entry the panels are recomputed, the boost panel is hidden and any toggled
                // filter is cleared.
                editor.UpdateData();
                editor.boostContent.gameObject.SetActive(false);
                if(editor.filters.toggleGroup.selected != null)
                {
                    editor.filters.toggleGroup.selected.isToggled = false;
                }
            }
            protected override Result Update()
            {
                // Waits for any running animation to finish before switching to Customizations.
                if (editor.anim.isPlaying) return Result.Continue;
                return Result.TransitionTo(new Customizations());
            }
        }

        private class Customizations : EditorState
        {
            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);
                
                editor.UpdateData();
                // The in-animation plays at half speed and stops any other clip.
                editor.anim[ editor.animCustomizationsIn.name].speed = 0.5f;
                editor.anim.Play( editor.animCustomizationsIn.name, PlayMode.StopAll);
            }
            protected override Result Update()
            {
                return Result.Continue;
            }

            protected override void TransitionOut(State next)
            {
                base.TransitionOut(next);
                // Leaving the state plays the out-animation.
                editor.anim.Play(editor.animCustomizationsOut.name, PlayMode.StopAll);
            }
        }
		#endregion

	}
}
