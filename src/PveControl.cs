/*
 * Runs the PvE event screen for the city's current PvE. Start subscribes to changes in the city's
 * PvE item count, its ended flag and the user's quests, builds a PveInfo from the city's pveUid
 * and renders it with UpdateUI, which rebuilds the whole screen on each change. UpdateUI picks one
 * of three layouts: still climbing tiers, last tier reached while the event runs (endless
 * progress), or ended. A small state machine, ticked by the game scheduler, refreshes the
 * countdown while idle and opens the quest view after the send-heroes button is pressed. OnDestroy
 * removes every subscription Start made.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class PveControl : Control
    {
        public ImageLoader currentTierImage;

        public TextMeshProUGUI pveName;
        public TextMeshProUGUI pveTimer;

        public Slider progressBar;
        public Image progressBarFill;
        public Sprite progressBarFillNormal;
        public Sprite progressBarFillDisabled;

        public Image progressOutline;
        public Color progressOutlineNormal;
        public Color progressOutlineDisabled;
        public ImageLoader progressImage;
        public TextMeshProUGUI progressText;

        public ImageLoader nextTierImage;
        public TextMeshProUGUI completedText;

        public RectTransform lockedSection;
        public TextMeshProUGUI lockedText;

        public ButtonController exitButton;

        public ImageLoader pveLootImage;

        public ImageLoader pveAdvImage;
        public TextMeshProUGUI pveAdvName;
        public TextMeshProUGUI pveAdvDescription;
        public TextMeshProUGUI pveAdvEnemy;
        public ImageLoader[] pveBonuses;

        public TextMeshProUGUI mvpText;
        public TextMeshProUGUI bottomStatusTextInfo;

        public ButtonController actionButton;

        public ButtonsToggleController toggles;
        public ButtonToggleController overviewTab;
        public PveOverviewControl overviewControl;

        public Image rewardsAlert;
        public ButtonToggleController rewardsTab;
        public PveRewardsControl rewardsControl;

        public ButtonToggleController participantsTab;
        public PveParticipantsControl participantsControl;

        public Material desaturate;

        /// <summary>
        /// Built once in Start and shared with the three tab controls, the quest view and the state
        /// machine states.
        /// </summary>
        private PveInfo _pInfo;
        /// <summary>
        /// Set by the send-heroes button, read by Idle and cleared by ShowQuest when it takes over.
        /// </summary>
        private bool _showQuest;
        private PveMachine _machine;

        protected override void Start()
        {
            base.Start();

            toggles.OnChange += OnToggleChange;
            Game.instance.user.City.pveItem.onChange += OnCityPveChange;
            Game.instance.user.City.pveEnded.onChange += OnCityPveChange;
            Game.instance.user.Quests.onChildChange += OnCityPveChange;

            overviewTab.text = Game.instance.text.GetText("pve_overview");
            rewardsTab.text = Game.instance.text.GetText("reward");
            participantsTab.text = Game.instance.text.GetText("pve_participants");
            actionButton.text = Game.instance.text.GetText("pve_send_heroes");
			// _pInfo is only assigned further down in Start, so here it is still null and this
			// yields an empty string; UpdateUI sets the real text.
			lockedText.text = _pInfo != null && _pInfo.isCurrentTierLocked
				? Game.instance.text.GetText("pve_locked_invest")
				: string.Empty;
            mvpText.text = Game.instance.text.GetText("pve_mvp");

            actionButton.onClick.AddListener(OnSendHeroes);
            exitButton.onClick.AddListener(OnExit);

            _machine = new PveMachine("PveControlMachine", this);
            // The machine only advances through this scheduler callback, and OnDestroy unregisters
            // it.
            Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);

            var pData = Game.instance.data.FindPve(Game.instance.user.City.pveUid);
            _pInfo = new PveInfo(pData);
            UpdateUI();

            // Runs after the first UpdateUI, so the screen is filled in before the open sound
            // plays.
            Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            toggles.OnChange -= OnToggleChange;
            Game.instance.user.City.pveItem.onChange -= OnCityPveChange;
            Game.instance.user.City.pveEnded.onChange -= OnCityPveChange;
            Game.instance.user.Quests.onChildChange -= OnCityPveChange;

            Game.instance.gameScheduler.UnregisterUpdate(UpdateFsm);
        }

        void UpdateFsm()
        {
            // Skips ticks until the machine reports started.
            if (_machine.started)
            {
                _machine.Update();
            }
        }

        void OnCityPveChange(object sender, CallbackArg arg)
        {
            // Stores the item count the player has now seen before the screen is redrawn.
            Game.instance.user.City.lastSeenPveItems = (long)Game.instance.user.City.pveItem;
            UpdateUI();
        }

        /// <summary>
        /// Each subcontrol gets _pInfo before it is activated, and it stays active only while its
        /// tab is toggled.
        /// </summary>
        void OnToggleChange()
        {
            if (overviewTab.isToggled)
            {
                overviewControl.data = _pInfo;
            }
            overviewControl.gameObject.SetActive(overviewTab.isToggled);

            if (rewardsTab.isToggled)
            {
                rewardsControl.data = _pInfo;
                // Opening the rewards tab hides the unclaimed-rewards alert until the next
                // UpdateUI sets it again.
                rewardsAlert.gameObject.SetActive(false);
            }
            rewardsControl.gameObject.SetActive(rewardsTab.isToggled);

            if (participantsTab.isToggled)
            {
                participantsControl.data = _pInfo;
            }
            participantsControl.gameObject.SetActive(participantsTab.isToggled);
        }

        void UpdateUI()
        {
            currentTierImage.LoadAsync("icon_head_" + _pInfo.pveData.uid + ".$ns");
            pveName.text = _pInfo.pveData.name;
            pveAdvName.text = _pInfo.advData.name;
            pveAdvDescription.text = _pInfo.pveData.description;
            pveAdvEnemy.text = Game.instance.text.GetText("pve_more_loot");
            pveAdvImage.LoadAsync(_pInfo.advData.uid);
            progressImage.LoadAsync("icon_" + _pInfo.pveData.loot);
            pveLootImage.LoadAsync("icon_" + _pInfo.pveData.loot);
            // Exactly three bonus heads are loaded, so both pveData.bonuses and pveBonuses need at
            // least three entries.
            for (var i = 0; i < 3; i++)
            {
                var data = Game.instance.data.FindCustomer(_pInfo.pveData.bonuses[i].uid);
                pveBonuses[i].LoadAsync(data.hdAsset + "_head");
            }

            // SingleOrDefault gives null when the user is not among the PvE members and throws if
            // more than one entry has the user's id.
            var myMember = Game.instance.user.City.pveMembers.SingleOrDefault(x => x.id == Game.instance.user.Id);
            rewardsAlert.gameObject.SetActive(myMember != null && myMember.hasUnclaimedRewards);

			// This branch runs while the current tier is below the last tier and the event has not
			// ended.
			if (!_pInfo.isCompleted)
            {
                // Counts the user's quests of type "pve" to report how many parties are out.
                int questCount = Game.instance.user.Quests.Count(x => x.Type == "pve");
                if (questCount > 0)
                {
                    bottomStatusTextInfo.text = string.Format(Game.instance.text.GetText("pve_parties_out"), questCount);
                }
                else
                {
                    bottomStatusTextInfo.text = string.Format(Game.instance.text.GetText("pve_city_need_help"), Game.instance.user.City.name);
                }

                var isLocked = _pInfo.isCurrentTierLocked;
                lockedSection.gameObject.SetActive(isLocked);
                actionButton.gameObject.SetActive(true);
                progressBar.gameObject.SetActive(true);
                completedText.text = string.Empty;
			    lockedText.text = isLocked ? Game.instance.text.GetText("pve_locked_invest") : string.Empty;
                actionButton.text = Game.instance.text.GetText("pve_send_heroes");
                // The button stays usable on a locked tier only when the user has no member entry.
                actionButton.interactable = !isLocked || myMember == null;
                progressBar.maxValue = _pInfo.currentItemCap;
                progressBar.minValue = _pInfo.lastItemCap;
                progressBar.value = (long)Game.instance.user.City.pveItem;
                // Shows progress inside the current tier only: with caps 100 and 250 and 160 items
                // this reads "60 /150", with the total in grey.
                progressText.text = string.Format("{0} <#B0B0B0>/{1}", progressBar.value - progressBar.minValue, progressBar.maxValue - progressBar.minValue);
                progressBarFill.sprite = isLocked
                    ? progressBarFillDisabled
                    : progressBarFillNormal;
                progressOutline.color = isLocked
                    ? progressOutlineDisabled
                    : progressOutlineNormal;
                // A locked tier shows the next-tier icon desaturated and the bar with the disabled
                // sprite and outline colour.
                nextTierImage.SetMaterial(isLocked ? desaturate : null);
                nextTierImage.LoadAsync("icon_tier" + _pInfo.currentTier + ".$ns");
            }
            else if (!_pInfo.isEnded)
            {
                // Reached when the last tier is reached but the event has not ended; the locked
                // section is reused to show the endless level.
                lockedSection.gameObject.SetActive(true);
                actionButton.gameObject.SetActive(true);
                progressBar.gameObject.SetActive(true);
                actionButton.interactable = true;
				actionButton.text = Game.instance.text.GetText("pve_send_heroes");

                // Endless progress uses bands of itemsPerStar beyond the last cap: caps 800 and
                // 1000 with 1250 items give level 2, bar 1200 to 1400, text "50 /200".
                if (_pInfo.isLastTier)
                {
                    progressBar.maxValue = _pInfo.currentEndlessItemCap;
                    progressBar.minValue = _pInfo.lastEndlessItemCap;
                    progressBar.value = (long)Game.instance.user.City.pveItem;
                    progressText.text = string.Format("{0} <#B0B0B0>/{1}", progressBar.value - progressBar.minValue, progressBar.maxValue - progressBar.minValue);
                    bottomStatusTextInfo.text = string.Format(Game.instance.text.GetText("pve_city_need_help"), Game.instance.user.City.name);
			        completedText.text = string.Empty;

                    lockedText.text = string.Format(Game.instance.text.GetText("pve_endless"), _pInfo.endlessLevel);
                    nextTierImage.SetMaterial(null);

                    // At the final tier the generic endless icon replaces the numbered tier icon.
                    if (_pInfo.currentTier == _pInfo.LAST_TIER)
                    {
                        nextTierImage.LoadAsync("icon_tier_endless.$ns");
                    }
                    else
                    {
                        nextTierImage.LoadAsync("icon_tier" + _pInfo.currentTier + ".$ns");
                    }
                }
                else
                {
                    progressBar.maxValue = _pInfo.currentItemCap;
                    progressBar.minValue = _pInfo.lastItemCap;
                    progressBar.value = (long)Game.instance.user.City.pveItem;
                    progressText.text = string.Format("{0} <#B0B0B0>/{1}", progressBar.value - progressBar.minValue, progressBar.maxValue - progressBar.minValue);
                    var isLocked = !_pInfo.IsTierUnlocked(_pInfo.currentTier);
                    progressBarFill.sprite = isLocked
                        ? progressBarFillDisabled
                        : progressBarFillNormal;
                    progressOutline.color = isLocked
                        ? progressOutlineDisabled
                        : progressOutlineNormal;
                    nextTierImage.SetMaterial(isLocked ? desaturate : null);
                    nextTierImage.LoadAsync("icon_tier" + _pInfo.currentTier + ".$ns");
                    lockedText.text = isLocked ? Game.instance.text.GetText("pve_locked_invest") : string.Empty;
                    bottomStatusTextInfo.text = string.Format(Game.instance.text.GetText("pve_city_need_help"), Game.instance.user.City.name);
			        completedText.text = string.Empty;
                }
            }
            else
            {
                // Once the event has ended, the send button, progress bar and locked section are
                // all hidden.
                lockedSection.gameObject.SetActive(false);
                actionButton.gameObject.SetActive(false);
                progressBar.gameObject.SetActive(false);
				lockedText.text = string.Empty;
                bottomStatusTextInfo.text = Game.instance.text.GetText("pve_expired_info");
                completedText.text = Game.instance.text.GetText("pve_completed");
            }
        }

        void OnExit()
        {
            // Closes the whole screen through the window manager; OnDestroy then cleans up.
            WindowManager.instance.RemoveCurrentFullScreenWindow();
        }

        void OnSendHeroes()
        {
            // Only raises the flag; the state machine opens the quest view on its next tick.
            _showQuest = true;
        }

        /// <summary>
        /// Holds the owning control so states can reach its fields, and begins in Idle as soon as
        /// it is built.
        /// </summary>
        class PveMachine : Machine
        {
            public PveControl context;

            public PveMachine(string name, PveControl context) : base(name)
            {
                this.context = context;
                TransitionTo<Idle>();
            }
        }

        /// <summary>
        /// Hides the base context with the owning PveControl, got by casting Machine to PveMachine.
        /// </summary>
        class PveState : State
        {
            public new PveControl context
            {
                get
                {
                    return (Machine as PveMachine).context;
                }
            }
        }

        /// <summary>
        /// Checks the send flag before drawing the timer, so a press switches to ShowQuest on the
        /// next tick.
        /// </summary>
        class Idle : PveState
        {
            protected override State.Result Update()
            {
                if (context._showQuest)
                {
                    return Result.TransitionTo<ShowQuest>();
                }

                if (context._pInfo != null)
                {
                    if (!context._pInfo.isEnded)
                    {
                        // Time left is the city's pveEnd converted to local time minus the current
                        // local time.
                        context.pveTimer.text = Utils.FormatTimeSpan(context._pInfo.timeLeft);
                    }
                    else
                    {
                        context.pveTimer.text = Game.instance.text.GetText("pve_event_ended");
                    }
                }

                return Result.Continue;
            }
        }

        /// <summary>
        /// Opens the quest view and stays active while it is visible, noting whether a PvE quest
        /// was sent in the meantime.
        /// </summary>
        class ShowQuest : PveState
        {
            private ViewQuest _view;
            private bool _sentPve;

            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);

                // Clearing the flag here stops Idle from reopening the view right after it closes.
                context._showQuest = false;

                _view = Game.instance.views.ViewCreate<ViewQuest>();
                _view.pveInfo = context._pInfo;
				_view.isFromPveControl = true;
                _view.ViewShow();
                Game.instance.soundManager.PlaySound(eSoundId.eSFX_PveOpen);

                // Listens for quest updates only while the view is open; TransitionOut removes the
                // listener.
                Game.instance.serverEventDispatcher.AddListener<QuestUpdateEvent>(OnSendPve, NetworkEventDispatcher.Priority.Normal);
            }

            protected override State.Result Update()
            {
                if (_view.visible)
                {
                    return Result.Continue;
                }

                // Returns to Idle once the view is hidden, whichever way it was closed.
                return Result.TransitionTo<Idle>();
            }

            protected override void TransitionOut(State next)
            {
                base.TransitionOut(next);

                Game.instance.serverEventDispatcher.RemoveListener<QuestUpdateEvent>(OnSendPve);

                // don't try to show confirmation popup if window got closed without pve sent
                if (_sentPve)
                {
                    Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("pve_party_send"), InfoPanel.MessageType.Info);
                }
            }

            void OnSendPve(object sender, NetworkEventDispatcher.EventArgs e)
            {
                var evt = e.evt as QuestUpdateEvent;
                var quest = Game.instance.user.FindQuestByIndex(evt.index);
                // Only an update for a quest of type "pve" counts as a party sent.
                if (quest != null && quest.Type == "pve")
                {
                    _sentPve = true;
                }
            }
        }
    }
}
