/*
 * Drives the screen where the player fills contribution slots with inventory items and sends them
 * to the server for the building named by the CvcInfo uid. SetCvcInfo must be called first: it
 * stores the info and runs Init, which wires the slot, button, back-press, cvc-change and
 * server-event handlers and registers UpdateFsm with the game scheduler. While in Setup, every
 * slot change rebuilds the list view and the button state. Pressing contribute collects
 * uid/quality pairs, switches to Completion and starts a state chain that animates slot by slot
 * and then sends the command. The server's contribution event runs ResetUI to empty the slots and
 * return to Setup, and OnDestroy undoes the Init wiring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Bellanor
{
    public class CvcContribute : Control
    {
        /// <summary>
        /// Setup lets slots be filled and emptied, since the slot's iip setter acts only when its
        /// data is in Setup; Completion is set here while a contribution is in flight.
        /// </summary>
        public enum Mode
        {
            Setup,
            Completion
        }

        public Mode mode;

        public CvcContributePurchaseSlotControl contributePurchasePrefab;
        public CvcContributeBonusControl contributeBonusPrefab;
        /// <summary>
        /// Set only by SetCvcInfo; Init, UpdateUI and UpdateCvcItemList all read it, so SetCvcInfo
        /// has to run before any of them.
        /// </summary>
        private CvcInfo _cvcInfo;
        public CvcContributeItemControl[] cvcContributeItems;
        /// <summary>
        /// Filled by OnInitialised as the list view creates its rows and cleared on every rebuild;
        /// ContributionItemIn reads it from the end backwards.
        /// </summary>
        private List<CvcContributeListItemControl> itemList = new List<CvcContributeListItemControl>();

        public ButtonController contributeButton;
        public ImageLoader buildingImage;
        public ListView listView;

        public TextMeshProUGUI contributeButtonText;
        public TextMeshProUGUI completeSetsText;
        public TextMeshProUGUI contributeSlots;
        public TextMeshProUGUI buildingName;
        public ButtonController addMoreSlotsButton;

        public Animation anim;

        /// <summary>
        /// Runs the contribution animation states; UpdateFsm advances it only after
        /// InitiateContribute has started it.
        /// </summary>
        private Machine machine = new Machine("CvcContribute_machine");
        /// <summary>
        /// Built by InitiateContribute, sent by the last ContributionItemIn state and cleared when
        /// the server responds.
        /// </summary>
        private List<Dictionary<string, object>> itemsToContribute = new List<Dictionary<string, object>>();
        /// <summary>
        /// One command object is reused for every send; its response handler is added just before
        /// each send and removes itself, so it fires once per send.
        /// </summary>
        private ServerCommand _command = new ServerCommand();
        public AnimationClip animStartPhase1;
        public AnimationClip animStartPhase2;
        public AnimationClip animEndPhase1;

        private class CvcContributeAnimationPhase : State
        {
            private CvcContribute _cvcCont;

            public CvcContributeAnimationPhase(CvcContribute cvcCont)
            {
                _cvcCont = cvcCont;
            }

            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);
            }
        }

        /// <summary>
        /// First state of the contribution sequence: it disables every slot button and hides every
        /// slot through the Invisible trigger, then waits until the screen's anim stops playing
        /// before starting the float-up pass at slot 0.
        /// </summary>
        private class ContributionStartPhase1 : State
        {
            private CvcContribute _cvcCont;

            public ContributionStartPhase1(CvcContribute cvcCont)
            {
                _cvcCont = cvcCont;
            }

            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);
                foreach (var cci in _cvcCont.cvcContributeItems)
                {
                    cci.button.button.enabled = false;
                    cci.animator.SetTrigger("Invisible");
                }
            }

            protected override Result Update()
            {
                if (_cvcCont.anim.isPlaying)
                {
                    return Result.Continue;
                }

                return Result.TransitionTo(new ContributionItemUp(_cvcCont, 0));
            }
        }

        /// <summary>
        /// One state per slot index, chained from 0 to the last array slot. A filled slot plays its
        /// float-up clip and, unless it is last, hands over to the next index through a 0.2-second
        /// CallbackInState, so the animations overlap. An empty slot that is not last moves on in
        /// the same update, with no delay. For example, with slots 0 and 2 filled out of three,
        /// slot 0 plays, 0.2 s pass, slot 1 is skipped at once, slot 2 plays, and only then does
        /// the chain wait for it.
        /// </summary>
        private class ContributionItemUp : State
        {
            private CvcContribute _cvcCont;
            private int _index;
            private bool _isLast;
            private bool _skip;

            public ContributionItemUp(CvcContribute cvcCont, int index)
            {
                _cvcCont = cvcCont;
                _index = index;
            }

            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);
                // _isLast is true for the final array slot whether or not it is filled.
                _skip = _cvcCont.cvcContributeItems[_index].iip == null;
                _isLast = (_index + 1) >= _cvcCont.cvcContributeItems.Length;

                if (!_skip)
                {
                    _cvcCont.cvcContributeItems[_index].anim.Play(_cvcCont.cvcContributeItems[_index].animFloatUp.name,
                        PlayMode.StopAll);
                }
            }

            protected override Result Update()
            {
                if (_skip && !_isLast)
                {
                    return Result.TransitionTo(new ContributionItemUp(_cvcCont, _index + 1));
                }

                if (!_isLast)
                {
                    return Result.TransitionTo(new TimerUtils.CallbackInState(0.2f,
                        new ContributionItemUp(_cvcCont, _index + 1)));
                }

                // Only the last slot waits for its own clip before the float-in pass starts at
                // slot 0.
                if (_cvcCont.cvcContributeItems[_index].anim.isPlaying)
                {
                    return Result.Continue;
                }

                return Result.TransitionTo(new ContributionItemIn(_cvcCont, 0));
            }
        }

        /// <summary>
        /// Same walk as ContributionItemUp, but with the float-in clip. For each filled slot that
        /// has a matching list row, it also plays the DominationPoints effect from that row and
        /// shows it. After the last slot's clip ends, it sends the contribution and stops the
        /// machine.
        /// </summary>
        private class ContributionItemIn : State
        {
            private CvcContribute _cvcCont;
            private int _index;
            private bool _skip;
            private bool _isLast;

            public ContributionItemIn(CvcContribute cvcCont, int index)
            {
                _cvcCont = cvcCont;
                _index = index;
            }

            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);
                _skip = _cvcCont.cvcContributeItems[_index].iip == null;
                _isLast = (_index + 1) >= _cvcCont.cvcContributeItems.Length;

                if (!_skip)
                {
                    _cvcCont.StartCoroutine(AnimationUtils.PlayWithOptions(
                        _cvcCont.cvcContributeItems[_index].anim,
                        PlayMode.StopAll,
                        _cvcCont.cvcContributeItems[_index].animFloatIn.name,
                        null,
                        () =>
                        {
                        }));

                    // Skips the effect for slot indexes at or past the row count, for example slot
                    // 4 when only three rows exist.
                    if (_index < _cvcCont.itemList.Count)
                    {
                        // Rows are taken from the end. With three rows, id is 2, so slot 0 uses
                        // row 2, slot 1 uses row 1 and slot 2 uses row 0.
                        int id = _cvcCont.itemList.Count - 1;
                        var spriteLoader = _cvcCont.itemList[id - _index].ItemImageSprite;
                        Game.instance.fxManager.DominationPoints(_cvcCont.itemList[id - _index].rectTransform,
                            spriteLoader.GetTargetSprite());
                        _cvcCont.itemList[id - _index].gameObject.SetActive(true);
                    }
                }
            }

            protected override Result Update()
            {
                if (_skip && !_isLast)
                {
                    return Result.TransitionTo(new ContributionItemIn(_cvcCont, _index + 1));
                }

                if (!_isLast)
                {
                    return Result.TransitionTo(new TimerUtils.CallbackInState(0.2f,
                        new ContributionItemIn(_cvcCont, _index + 1)));
                }

                if (_cvcCont.cvcContributeItems[_index].anim.isPlaying)
                {
                    return Result.Continue;
                }

                // Subscribed before Send so the response is caught; the handler unsubscribes
                // itself.
                _cvcCont._command.onServerResponseEvent += _cvcCont.CommandOnOnServerResponseEvent;
                _cvcCont._command.Send(
                    "command", "CvcContribute",
                    "uid", _cvcCont._cvcInfo.cvcData.uid,
                    "items", _cvcCont.itemsToContribute
                );
                // The slots stay filled until the contribution event arrives, where ResetUI runs.
                return Result.Stop;
            }

            protected override void TransitionOut(State next)
            {
                base.TransitionOut(next);
            }
        }

        void Start()
        {
        }

        /// <summary>
        /// Runs on every SetCvcInfo and adds handlers each time; OnDestroy removes them. With
        /// Multicraft on, the slots pass picked items up to this class, which places them in the
        /// first empty slot. Otherwise each slot sets its own item.
        /// </summary>
        void Init()
        {
            CvcControl.OnBackPressed += OnBackPressed;
            Game.instance.user.City.cvc.onChange += OnCvcChange;
            contributeButtonText.text = Game.instance.text.GetText("cvc_button_contribute");

            if (Game.instance.settingsManager.gameOptionToggles[SettingsManager.GameOption.Multicraft])
            {
                foreach (var cci in cvcContributeItems)
                {
                    cci.onItemSelected += OnInventoryItemSelected;
                    cci.onItemUnselected += OnInventoryItemUnselected;
                }
            }

            for (int i = 0; i < cvcContributeItems.Length; i++)
            {
                var data = new CvcContributeItemControl.ContributionInfo()
                {
                    index = i,
                    mode = this.mode,
                    itemCategory = _cvcInfo.contributeDailyCategory,
                    iip = null
                };
                // The data is assigned before onChange is hooked, so any slot's iip setter call
                // rebuilds the list and the UI through OnContributionItemChange.
                cvcContributeItems[i].data = data;
                data.onChange += OnContributionItemChange;
            }

            contributeButton.onClick.AddListener(OnContributeButton);
            addMoreSlotsButton.onClick.AddListener(OnAddMoreSlotsButton);

            // Stays disabled until a slot is filled and at least one free or premium set remains,
            // as checked in UpdateUI and UpdateCvcItemList.
            contributeButton.interactable = false;

            buildingImage.LoadAsync(_cvcInfo.cvcData.uid);
            buildingName.text = Utils.FormatTitle(Game.instance.text.GetText(_cvcInfo.cvcData.uid), false);
            // The number of contributions available is the sum of free and premium sets.
            contributeSlots.text = (_cvcInfo.contributeFreeSets + _cvcInfo.contributePremiumSets).ToString();

            Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);
            mode = Mode.Setup;

            itemList.Clear();

            // The handler runs for both successful and refused contribution events.
            Game.instance.serverEventDispatcher.AddListener<OnCvcContributionEvent>(OnCvcContributionErrorEvent,
                NetworkEventDispatcher.Priority.Normal);
        }

        /// <summary>
        /// Returns the screen to Setup after a contribution event. The data mode is set back to
        /// Setup first, because the iip setter ignores assignments in any other mode. Each held
        /// item's Quantity was lowered once when it was placed; clearing it in Setup raises it
        /// again, so the extra decrement here leaves a contributed item deducted. For example, 3
        /// becomes 2 on placing, 1 here, and 2 after clearing.
        /// </summary>
        void ResetUI()
        {
            mode = Mode.Setup;
            foreach (var cci in cvcContributeItems)
            {
                (cci.data as CvcContributeItemControl.ContributionInfo).mode = mode;
                if (cci.iip != null)
                {
                    cci.iip.Quantity--;
                }

                // Resets the animator, floats the slot back out and re-enables the button that
                // ContributionStartPhase1 disabled.
                cci.animator.SetTrigger("Reset");
                cci.anim.Play(cci.animFloatOut.name, PlayMode.StopAll);
                cci.button.button.enabled = true;
                cci.iip = null;
            }

            // An empty list clears every row and disables the contribute button.
            UpdateCvcItemList(new List<InventoryItemProxy>());
            UpdateUI();
        }

        /// <summary>
        /// Fired by the iip setter of any slot; it gathers the filled slots in slot order.
        /// </summary>
        void OnContributionItemChange()
        {
            List<InventoryItemProxy> iips = new List<InventoryItemProxy>();
            for (int i = 0; i < cvcContributeItems.Length; i++)
            {
                if (cvcContributeItems[i].iip != null)
                {
                    iips.Add(cvcContributeItems[i].iip);
                }
            }

            UpdateCvcItemList(iips);
            UpdateUI();
        }

        void UpdateFsm()
        {
            if (machine.started)
            {
                machine.Update();
            }
        }

        /// <summary>
        /// Runs the full teardown when back is pressed, before the object is destroyed; removing
        /// handlers a second time in OnDestroy has no effect in C#.
        /// </summary>
        void OnBackPressed()
        {
            CvcControl.OnBackPressed -= OnBackPressed;
            OnDestroy();
        }

        void OnDestroy()
        {
            CvcControl.OnBackPressed -= OnBackPressed;
            foreach (var cci in cvcContributeItems)
            {
                cci.onItemSelected -= OnInventoryItemSelected;
                cci.onItemUnselected -= OnInventoryItemUnselected;
                // Clearing the item while the slot data is in Setup gives its Quantity back
                // through the setter.
                if (cci.iip != null)
                {
                    cci.iip = null;
                }

                (cci.data as CvcContributeItemControl.ContributionInfo).onChange -= OnContributionItemChange;
            }

            contributeButton.onClick.RemoveListener(OnContributeButton);
            addMoreSlotsButton.onClick.RemoveListener(OnAddMoreSlotsButton);
            Game.instance.user.City.cvc.onChange -= OnCvcChange;
            Game.instance.gameScheduler.UnregisterUpdate(UpdateFsm);
            listView.DeleteAll();
            Game.instance.serverEventDispatcher.RemoveListener<OnCvcContributionEvent>(OnCvcContributionErrorEvent);
        }

        /// <summary>
        /// Counts filled slots. Zero does nothing, one to four shows the bonus dialog, and five or
        /// more contribute straight away. For example, with three filled the dialog opens; Confirm
        /// starts the contribution, and the popup closes either way.
        /// </summary>
        void OnContributeButton()
        {
            int itemCount = 0;
            itemCount = cvcContributeItems.Count(x => x.iip != null);
            if (itemCount > 0)
            {
                //slots < 5
                if (itemCount < 5)
                {
                    var dialog = Clone(contributeBonusPrefab);
                    dialog.callback += result =>
                    {
                        if (result == CvcContributeBonusControl.DialogResult.Confirm)
                        {
                            InitiateContribute();
                        }
                        WindowManager.instance.RemovePopupWindow();
                    };

                    WindowManager.instance.SetPopupWindow(dialog);
                }
                else
                {
                    InitiateContribute();
                }
            }
        }

        /// <summary>
        /// Turns each filled slot, in slot order, into an entry whose "u" key holds the item Uid
        /// and whose "q" key holds its Quality. It then locks the buttons, keeps the window from
        /// closing until the server responds, and starts the animation chain.
        /// </summary>
        void InitiateContribute()
        {
            itemsToContribute.Clear();
            foreach (var cci in cvcContributeItems)
            {
                if (cci.iip != null)
                {
                    (cci.data as CvcContributeItemControl.ContributionInfo).mode = mode;
                    var items = new Dictionary<string, object>();
                    items["u"] = cci.iip.Uid;
                    items["q"] = cci.iip.Quality;
                    itemsToContribute.Add(items);

                    cci.button.interactable = false;
                }
            }

            mode = Mode.Completion;
            CvcControl.canClose = false;
            contributeButton.interactable = false;
            addMoreSlotsButton.interactable = false;
            machine.TransitionTo(new ContributionStartPhase1(this));
        }

        /// <summary>
        /// On a refused contribution with info present, it shows an error, adopts the category from
        /// the event as the daily category and as every slot's picker restriction, and empties the
        /// filled slots. ResetUI then runs in every case.
        /// </summary>
        void OnCvcContributionErrorEvent(object sender, NetworkEventDispatcher.EventArgs e)
        {
            OnCvcContributionEvent evt = e.evt as OnCvcContributionEvent;
            if (!evt.success)
            {
                if (_cvcInfo != null)
                {
                    Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("cvc_contribute_add_item_error"), InfoPanel.MessageType.Error);
                    _cvcInfo.contributeDailyCategory = evt.cat;
                    foreach (var cci in cvcContributeItems)
                    {
                        if (cci.iip == null)
                        {
                            var data = cci.data as CvcContributeItemControl.ContributionInfo;
                            data.itemCategory = evt.cat;
                        }
                        else
                        {
                            // The slot data is still in Setup, so emptying the slot gives its
                            // Quantity back through the setter.
                            cci.iip = null;
                            var data = cci.data as CvcContributeItemControl.ContributionInfo;
                            data.itemCategory = evt.cat;
                        }
                    }
                }
            }

            // On success ResetUI takes the contributed items off and empties the slots; a refused
            // contribution has already emptied them above.
            ResetUI();
        }

        /// <summary>
        /// Runs once per send. It drops the sent payload, allows the window to close and re-enables
        /// the add-slots button; the contribute button comes back through UpdateUI.
        /// </summary>
        public void CommandOnOnServerResponseEvent()
        {
            _command.onServerResponseEvent -= CommandOnOnServerResponseEvent;
            itemsToContribute.Clear();
            CvcControl.canClose = true;
            addMoreSlotsButton.interactable = true;
        }

        /// <summary>
        /// On Confirm it asks the server to buy another contribution set; the displayed counts
        /// refresh through OnCvcChange when the cvc data changes. The popup closes whichever result
        /// is returned.
        /// </summary>
        void OnAddMoreSlotsButton()
        {
            //show spend popup
            var dialog = Clone(contributePurchasePrefab);
            dialog.cvcInfo = _cvcInfo;
            dialog.callback += result =>
            {
                if (result == CvcContributePurchaseSlotControl.DialogResult.Confirm)
                {
                    Game.instance.ServerSend(
                        "command", "CvcPurchaseContributionSet",
                        "uid", _cvcInfo.cvcData.uid
                    );
                }

                WindowManager.instance.RemovePopupWindow();
            };

            WindowManager.instance.SetPopupWindow(dialog);
        }

        /// <summary>
        /// Used only with Multicraft on. It starts from the configured maximum, subtracts each
        /// filled slot, places the picked item in the first empty slot and subtracts one more. When
        /// nothing is left, it closes the inventory view. For example, with a maximum of 5 and 3
        /// filled, 2 remain; filling the fourth leaves 1 and the view stays open, and the next pick
        /// leaves 0 and closes it.
        /// </summary>
        void OnInventoryItemSelected(InventoryItemProxy obj)
        {
            long slots = Game.instance.data.cvcConstants.cvcContributeMaxSlots;
            List<InventoryItemProxy> iips = new List<InventoryItemProxy>();
            foreach (var cci in cvcContributeItems)
            {
                if (cci.iip != null)
                {
                    iips.Add(cci.iip);
                    slots--;
                }
            }

            iips.Add(obj);
            foreach (var cci in cvcContributeItems)
            {
                if (cci.iip == null)
                {
                    cci.iip = obj;
                    // A quality above 0 prefixes the item name with its localized quality name and
                    // a space.
                    string qualityString = obj.Quality > 0
                        ? Game.instance.data.GetText("item_quality_" + obj.Quality) + " "
                        : string.Empty;
                    string itemText = string.Format("{0}{1}", Utils.FormatTitle(qualityString, false),
                        Utils.FormatTitle(obj.ItemData.name, false));
                    Game.instance.infoPanel.PushMessage(
                        string.Format(
                            Game.instance.text.GetText("cvc_contribute_add_item"),
                            itemText,
                            Utils.FormatTitle(Game.instance.text.GetText(_cvcInfo.cvcData.uid), false)
                        ),
                        InfoPanel.MessageType.Info
                    );
                    slots--;
                    if (slots <= 0)
                    {
                        UnregisterAndCloseView();
                    }

                    break;
                }
            }

            UpdateCvcItemList(iips);
        }

        void OnInventoryItemUnselected()
        {
            List<InventoryItemProxy> iips = new List<InventoryItemProxy>();
            foreach (var cci in cvcContributeItems)
            {
                if (cci.iip != null)
                {
                    iips.Add(cci.iip);
                }
            }

            UpdateCvcItemList(iips);
        }

        /// <summary>
        /// Rebuilds the list rows from the given items. The scale factor index is the daily bonus
        /// count clamped to the last scaling entry; for example, a count of 7 with 4 entries uses
        /// index 3. Rows are marked as bonus only when exactly five items are passed.
        /// </summary>
        void UpdateCvcItemList(List<InventoryItemProxy> iips)
        {
            //update list
            listView.DeleteAll();
            itemList.Clear();

            int i = Math.Min(_cvcInfo.contributeDailyBonusCount, Game.instance.data.cvcContributeScaling.Count - 1);
            float bonusFactor = Game.instance.data.GetCvcContributeScaleFactor(i);
            bool isBonus = iips.Count == 5;
            foreach (InventoryItemProxy iip in iips)
            {
                var ci = new CvcContributeListItemControl.ContributeItem();
                ci.iip = iip;
                ci.OnIntialised = OnInitialised;
                ci.isBonus = isBonus;
                ci.bonusFactor = bonusFactor;
                listView.AddItem(ci);
            }

            contributeButton.interactable = (iips.Count > 0) &&
                                            ((_cvcInfo.contributeFreeSets + _cvcInfo.contributePremiumSets) > 0);
        }

        /// <summary>
        /// Called as each list row is initialised; itemList keeps them in that call order.
        /// </summary>
        void OnInitialised(CvcContributeListItemControl obj)
        {
            obj.gameObject.SetActive(true);
            itemList.Add(obj);
        }

        /// <summary>
        /// Every slot detaches from the inventory view's selection event before the view is closed,
        /// so later picks reach no slot.
        /// </summary>
        void UnregisterAndCloseView()
        {
            foreach (var cici in cvcContributeItems)
            {
                cici.UnregisterFromView();
            }

            WindowManager.instance.RemoveCurrentFullScreenWindow();
        }

        /// <summary>
        /// Entry point: the info must be stored before Init, which reads it.
        /// </summary>
        public void SetCvcInfo(CvcInfo cvcInfo)
        {
            _cvcInfo = cvcInfo;
            Init();
            UpdateUI();
        }

        /// <summary>
        /// The percentage is round((factor - 1) * 100); for example, a factor of 1.25 gives 25. It
        /// is shown on a second line of the button only when five or more slots are filled and the
        /// value is not 0.
        /// </summary>
        private void UpdateUI()
        {
            contributeSlots.text = (_cvcInfo.contributeFreeSets + _cvcInfo.contributePremiumSets).ToString();
            completeSetsText.text = string.Format(Game.instance.text.GetText("cvc_contribute_completed_count"),
                _cvcInfo.contributeDailyBonusCount);

            int s = 0;
            foreach (var cci in cvcContributeItems)
            {
                if (cci.iip != null) s++;
            }

            int i = Math.Min(_cvcInfo.contributeDailyBonusCount, Game.instance.data.cvcContributeScaling.Count - 1);
            float procentage = Mathf.Round((Game.instance.data.GetCvcContributeScaleFactor(i) - 1.0f) * 100);
            contributeButton.interactable = (s > 0) &&
                                            ((_cvcInfo.contributeFreeSets + _cvcInfo.contributePremiumSets) > 0);
            contributeButtonText.text = Game.instance.text.GetText("cvc_button_contribute") +
                                        ((s >= 5 && procentage != 0) ? "\n" + procentage + "%" : string.Empty);
        }

        void OnCvcChange(object sender, CallbackArg e)
        {
            UpdateUI();
        }
    }
}
