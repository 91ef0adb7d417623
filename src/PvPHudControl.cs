/*
 * Drives the PvP arena HUD: Start wires buttons, user-value change events and server events and
 * sets static texts, and OnDestroy removes the same listeners and restores the shared player HUD
 * counters. A nested state machine (PvPHudMachine with Idle, Edit, Search, WaitAck and Fight
 * states) is ticked through UpdateFsm by the game scheduler. It polls the public mode property
 * that outside code sets, and on each change it calls UpdateUI so the animator flags, panels and
 * buttons follow the mode. Most button handlers only fire the onSearch, onAccept, onBack, onSpeed
 * or onDisplay callbacks for an owner to act on, while gem-paid runs first pass through a
 * confirmation dialog. When PvPManager._cvcInfo is set, UpdateUI shows the domination (dom_) panel
 * instead of the league panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using TMPro;

namespace Bellanor
{
    //Handles user input
    public class PvPHudControl : Control
    {
        #region Global
        /// <summary>
        /// Names of Animator bool parameters. UpdateCommonUI sets them in per-mode combinations, so
        /// they must match the parameter names in the animator controller for SetBool to change
        /// anything.
        /// </summary>
        public const string ANIM_PARAM_SEARCH_MODE = "SearchMode";
        public const string ANIM_PARAM_EDIT_MODE = "EditMode";
        public const string ANIM_PARAM_FOUND_OPPONENT = "FoundOpponent";
        public const string ANIM_PARAM_FIGHT_MODE = "FightMode";

        public ButtonController cancelButton;
        public ButtonController rankButton;
        public ButtonController claimPrizeButton;
        public TextMeshProUGUI claimPrizeTimer;
        public TextMeshProUGUI bannerTitle;

        /// <summary>
        /// Used only for the domination ticket purchase. OnDomRankedMatch subscribes
        /// OnCvcTicketPurchaseResponse to its response event before sending, and the handler
        /// unsubscribes itself.
        /// </summary>
        private ServerCommand _command = new ServerCommand();

        public RectTransform leftPanel;
        public TextMeshProUGUI leagueName;
        public ImageLoader leagueImage;
        public ButtonController leagueImageButton;
        public TextMeshProUGUI leagueRank;
        public TextMeshProUGUI trophiesAmount;
        public TextMeshProUGUI description;
        public Slider prizeSlider;
        public TextMeshProUGUI prizeTitle;
        public TextMeshProUGUI prizeGoal;
        public ImageLoader prizeImage;
        public RectTransform lossesBackground;
        public RectTransform lossesPanel;
        public TextMeshProUGUI lossesText;
        /// <summary>
        /// UpdatePvPUI indexes this array from 0 up to constants.pvpArenaFreeLives - 1, so it needs
        /// at least that many entries.
        /// </summary>
        public Image[] lossMarkers;
        public ButtonController rankedMatchButton;
        public ButtonController rankedFreeMatchButton;
        public ConfirmGemsPurchaseControl confirmControl;
        public ButtonController casualMatchButton;
        public TextMeshProUGUI casualMatchdescription;
        public TextMeshProUGUI targetTopText;
        public TextMeshProUGUI targetName;
        public TextMeshProUGUI targetCityName;
        public ImageLoader targetCityEmblem;
        public TextMeshProUGUI targetHonor;
        public TextMeshProUGUI targetLevel;
        public ImageLoader targetLevelIcon;
        public Text asianFallbackTargetName;
        public Text asianFallbackTargetCityName;
        public TextMeshProUGUI userName;
        public TextMeshProUGUI userCityName;
        public ImageLoader userCityEmblem;
        public TextMeshProUGUI userHonor;
        public TextMeshProUGUI userLevel;
        public ImageLoader userLevelIcon;
        public Text asianFallbackUserName;
        public Text asianFallbackUserCityName;
        public ButtonController startFightButton;
        public ButtonController newOpponentButton;
        public RectTransform goldContent;
        public TextMeshProUGUI playerGoldText;
        public TextMeshProUGUI searchingText;
        public ButtonController skipMatchButton;
        public HoldController speedHold;
        public ButtonController speedButton;
        public ImageLoader speedImage;
        public PvPLogsControl logsControl;
        public Animator animator;
        public PvPRankingsControl pvpRankingsPrefab;
        public TextMeshProUGUI battlePhaseText;
        public Material buttonGreenMaterial;
        public Material buttonYellowMaterial;
        public Sprite buttonGreenUp;
        public Sprite buttonYellowUp;
        public Sprite buttonGreenDown;
        public Sprite buttonYellowDown;
        public Sprite buttonDisabledUp;

        /// <summary>
        /// Built in Start from the pressed and disabled sprites. They are assigned together with
        /// the matching up sprite and materials to recolour the free-match buttons green (fresh
        /// start) or yellow (continue a run).
        /// </summary>
        private SpriteState _ssButtonGreen;
        private SpriteState _ssButtonYellow;

        /// <summary>
        /// Mode is what outside code sets; each value has a matching nested state that the machine
        /// moves to when it sees the change.
        /// </summary>
        public enum Mode
        {
            Idle,
            Edit,
            Search,
            WaitAck,
            Fight
        }
        /// <summary>
        /// Setting mode raises no event. The machine reads it on each tick, so a change takes
        /// effect on the next UpdateFsm call, not at once.
        /// </summary>
        public Mode mode { get; set; }
        /// <summary>
        /// Callbacks fired by the button handlers through Utils.Fire. This class always passes
        /// false to onSearch, and passes false to onDisplay for the ranked free button and true for
        /// the casual button.
        /// </summary>
        public System.Action<bool> onSearch { get; set; }
        public System.Action<bool> onDisplay { get; set; }
        public System.Action onAccept { get; set; }
        public System.Action onBack { get; set; }
        public System.Action onSpeed { get; set; }
        public System.Action<bool> onSpeedHold { get; set; }

        /// <summary>
        /// Cached by UpdateUI from the user's elo rank; OnRankedMatch and UpdatePvPUI read runCost,
        /// skipBaseCost and bag from it. Idle.TransitionIn calls UpdateUI during Start, so it is
        /// filled before any button can be pressed.
        /// </summary>
        private PvPEloLevelData _currentPvPEloLevelData;
        /// <summary>
        /// Net number of increments this control has applied to playerHud.showGemsMode. Start adds
        /// 1, Idle subtracts 1 on entry and adds 1 on exit (unless paired with Edit), and OnDestroy
        /// subtracts the net value. Trace: Start gives 1, entering Idle gives 0, leaving Idle for
        /// Search gives 1, and OnDestroy removes 1, so the shared counter ends where it began.
        /// </summary>
        private int _gemsModeCounter = 0;

        public ImageLoader bannerImage;

        private PvPHudMachine _machine;

        /// <summary>
        /// Order matters here: listeners, texts and the sprite states are all set up before the
        /// machine is created, because entering Idle immediately runs UpdateUI, which uses them.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Shared player HUD counters; each increment is paired with a decrement in OnDestroy.
            Game.instance.playerHud.shortMenu++;
            Game.instance.playerHud.showGoldMode++;
            Game.instance.playerHud.showGemsMode++;
            this._gemsModeCounter++;

            Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);

            //Register GUI Events
            rankButton.onClick.AddListener(OnRank);
            claimPrizeButton.onClick.AddListener(OnClaimPrize);
            leagueImageButton.onClick.AddListener(OnRank);
            rankedMatchButton.onClick.AddListener(OnRankedMatch);
            rankedFreeMatchButton.onClick.AddListener(OnDisplay);
            casualMatchButton.onClick.AddListener(OnDisplayCasual);
            newOpponentButton.onClick.AddListener(OnSearch);
            cancelButton.onClick.AddListener(OnCancel);
            startFightButton.onClick.AddListener(OnAccept);
            skipMatchButton.onClick.AddListener(OnCancel);
            speedButton.onClick.AddListener(OnSpeed);
            dom_infoImageButton.onClick.AddListener(OnDominationInfo);

            Game.instance.user.PvPLives.onChange += this.OnLivesChange;
            Game.instance.user.PvPSeason.onChange += this.OnSeasonChange;
            Game.instance.user.PvpPreviousSeasonPrizesClaimed.onChange += this.OnPrevSeasonClaimedChanged;

            Game.instance.serverEventDispatcher.AddListener<PvpSeasonEndEvent>(OnSeasonEnd);
            Game.instance.serverEventDispatcher.AddListener<GetPvpEnabledEvent>(OnPvPEnabledEvent);

            // The tickets title is set once here; UpdateDomUI only refreshes the count beside it.
            dom_ticketsTitle.text = Game.instance.text.GetText("cvc_active_tickets", true, true, false); 

            dom_rankedMatchButton.onClick.AddListener(this.OnDomRankedMatch);
            dom_rankedFreeMatchButton.onClick.AddListener(this.OnDomFreeRankedMatch);

            //Set GUI texts
            rankButton.text = Game.instance.text.GetText("rewards_info", true, true, false);
            bannerTitle.text = Game.instance.text.GetText("pvp_banner_title", true, true, false);
            description.text = Game.instance.text.GetText("pvp_description", true, true, false);
            casualMatchdescription.text = Game.instance.text.GetText("pvp_casual_description", true, true, false);
            startFightButton.text = Game.instance.text.GetText("pvp_start_fight", true, true, false);
            newOpponentButton.title = Game.instance.text.GetText("pvp_search_new", true, true, false);
            prizeTitle.text = Game.instance.text.GetText("pvp_league_reward", true, true, false);
            casualMatchButton.title = Game.instance.text.GetText("pvp_casual_match", true, true, false);

            // Initial gold text; UpdatePvPUI later replaces it with an abbreviated form above one
            // billion.
            playerGoldText.text = Utils.FormatNumber((long)Game.instance.user.Gold);
            targetTopText.text = Game.instance.text.GetText("pvp_target", true, true, false);

            // Called without a target, it fills the user's side of the match card. The opponent's
            // side is filled later in WaitAck.
            SetPlayerInfo();

            var now = System.DateTime.UtcNow;

            // Start of the next UTC month. Any day of month M yields day 1 of month M+1 at 00:00
            // UTC, and AddMonths rolls December over into January of the next year. UpdateTimers
            // counts down to this value for the claim-prize timer.
            _nextReset = new System.DateTime(now.Year, now.Month, 1, 0, 0, 0, System.DateTimeKind.Utc).AddMonths(1);

            this._ssButtonGreen = new SpriteState();
            this._ssButtonGreen.pressedSprite = this.buttonGreenDown;
            this._ssButtonGreen.disabledSprite = this.buttonDisabledUp;

            this._ssButtonYellow = new SpriteState();
            this._ssButtonYellow.pressedSprite = this.buttonYellowDown;
            this._ssButtonYellow.disabledSprite = this.buttonDisabledUp;
            
            // The machine is created last. TransitionTo Idle runs Idle.TransitionIn, which adjusts
            // the gems counter and calls UpdateUI for the first full refresh.
            this._machine = new PvPHudMachine("PvPHudMachine", this);
            this._machine.TransitionTo(new Idle());
            
        }

        /// <summary>
        /// Swaps the streak info panel and the middle panel. After each click the two panels are in
        /// opposite active states, so repeated clicks alternate between them.
        /// </summary>
        private void OnDominationInfo()
        {
            if (this.dom_steakInfoPanel.gameObject.activeSelf)
            {
                this.dom_steakInfoPanel.gameObject.SetActive(false);
                this.dom_middlePanel.gameObject.SetActive(true);
            }
            else 
            {
                this.dom_steakInfoPanel.gameObject.SetActive(true);
                this.dom_middlePanel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Mirrors Start: each listener added there is removed here before the base class is
        /// destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            //UnRegister GUI Events
            rankButton.onClick.RemoveListener(OnRank);
            claimPrizeButton.onClick.RemoveListener(OnClaimPrize);
            leagueImageButton.onClick.RemoveListener(OnRank);
            rankedMatchButton.onClick.RemoveListener(OnRankedMatch);
            rankedFreeMatchButton.onClick.RemoveListener(OnDisplay);
            casualMatchButton.onClick.RemoveListener(OnDisplayCasual);
            newOpponentButton.onClick.RemoveListener(OnSearch);
            cancelButton.onClick.RemoveListener(OnCancel);
            startFightButton.onClick.RemoveListener(OnAccept);
            skipMatchButton.onClick.RemoveListener(OnCancel);
            speedButton.onClick.RemoveListener(OnSpeed);
            dom_infoImageButton.onClick.RemoveListener(OnDominationInfo);

            Game.instance.user.PvPSeason.onChange -= this.OnSeasonChange;
            Game.instance.user.PvPLives.onChange -= this.OnLivesChange;
            Game.instance.user.PvpPreviousSeasonPrizesClaimed.onChange -= this.OnPrevSeasonClaimedChanged;

            Game.instance.serverEventDispatcher.RemoveListener<PvpSeasonEndEvent>(OnSeasonEnd);
            Game.instance.serverEventDispatcher.RemoveListener<GetPvpEnabledEvent>(OnPvPEnabledEvent);

            // Stops the nested machine so no state keeps running after this control is gone.
            _machine.Stop();

            this.dom_rankedMatchButton.onClick.RemoveListener(this.OnDomRankedMatch);
            this.dom_rankedFreeMatchButton.onClick.RemoveListener(this.OnDomFreeRankedMatch);

            Game.instance.playerHud.shortMenu--;
            Game.instance.playerHud.showGoldMode--;
            // Subtracts the net count rather than 1, because Idle raises and lowers showGemsMode
            // as the mode changes, so the balance depends on the state at destruction.
            Game.instance.playerHud.showGemsMode -= this._gemsModeCounter;

            base.OnDestroy();
        }

        /// <summary>
        /// Only debuff, buff, death, skill and interrupt stances reach the log panel; any other
        /// stance is dropped.
        /// </summary>
        public void LogMove(PvPHero hero, PvPHeroView.FightStance stance, System.Object data)
        {
            if (stance == PvPHeroView.FightStance.Debuff ||
                stance == PvPHeroView.FightStance.Buff ||
                stance == PvPHeroView.FightStance.Die ||
                stance == PvPHeroView.FightStance.Skill ||
                stance == PvPHeroView.FightStance.Interrupt)
            {
                logsControl.AddLog(hero, stance, data);
            }
        }

        public void PlayBattle(int phase)
        {
            // The text key is built by appending the phase number, so phase 2 reads
            // "pvp_battle_phase_2"; a key must exist for each phase used.
            battlePhaseText.text = Game.instance.text.GetText("pvp_battle_phase_" + phase, true, true, false);

            animator.SetTrigger("Battle");
        }

        public void UpdateForReplay()
        {
            // Picks the skip button label according to whether PvPManager is replaying a battle.
            skipMatchButton.text = Game.instance.text.GetText(PvPManager.isInReplay ? "end_replay" : "pvp_skip", true, true, false);
        }

        /// <summary>
        /// Registered with the scheduler at Fsm priority in Start; it updates the machine only once
        /// the machine reports it has started.
        /// </summary>
        private void UpdateFsm()
        {
            if (_machine.started) _machine.Update();
        }

        /// <summary>
        /// Acts only when the server reports PvP as disabled. Once the popup's callback runs, it
        /// shuts down the PvP manager if the game is in StatePvP, then returns to the state that
        /// matches the previous layout, with the workshop as the fallback.
        /// </summary>
        public void OnPvPEnabledEvent(object sender, NetworkEventDispatcher.EventArgs e)
        {
            var pvpEnbabledEvent = e.evt as GetPvpEnabledEvent;

            if (!pvpEnbabledEvent.isEnabled)
            {
                PopupUtils.PvpEndedPopup(() =>
                {
                    if (Game.instance.gameMachine.InIn<StatePvP>())
                    {
                        Game.instance.gameMachine.GetState<StatePvP>().manager.Shutdown();
                    }

                    ViewLayout previousView = Game.instance.views.previousLayout;

                    if (previousView is LayoutWorkshop)
                    {
                        Game.instance.gameMachine.TransitionTo<StateWorkshop>();
                    }
                    else if (previousView is LayoutCity)
                    {
                        Game.instance.gameMachine.TransitionTo<StateCity>();
                    }
                    else if (previousView is LayoutTavern)
                    {
                        Game.instance.gameMachine.TransitionTo<StateTavern>();
                    }
                    else
                    {
                        Game.instance.gameMachine.TransitionTo<StateWorkshop>();
                    }
                });
            }
        }
        
        private void OnRankedMatch()
        {
            // Compares gems against the current league's run cost before showing the dialog; when
            // gems fall short, only the missing-gems popup appears.
            if ((long)Game.instance.user.Gems >= _currentPvPEloLevelData.runCost)
            {
                confirmControl.gameObject.SetActive(true);

                confirmControl.Init((result) =>
                {
                    if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
                    {
                        // On confirmation the streak is reset to 0, the purchase command is sent,
                        // and the search starts right away, with no wait for a server reply.
                        Game.instance.user.PvPStreak.Set(0);
                        Game.instance.ServerSend("command", "PvpPurchaseRun");
                        OnSearch();
                    }
                });
            }
            else
            {
                PopupUtils.MissingGemsShow(false);
            }
        }

        /// <summary>
        /// Paid domination entry. It first rejects ended events, then checks gems against
        /// dom_ticketCost (set by ShowStartButton), asks for confirmation, and sends
        /// CvcPurchaseTicket with the building uid. The search starts only once the server
        /// responds.
        /// </summary>
        private void OnDomRankedMatch()
        {

            if (PvPManager._cvcInfo.isEnded)
            {
                Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("cvc_ended_error", true, true, false), InfoPanel.MessageType.Error);
                return;
            }
                
            if ((long)Game.instance.user.Gems >= dom_ticketCost)
            {
                dom_confirmControl.gameObject.SetActive(true);
                dom_confirmControl.Init((result) =>
                {
                    if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
                    {
                        // Subscribed just before sending so the response is caught;
                        // OnCvcTicketPurchaseResponse removes the subscription after the first
                        // call.
                        this._command.onServerResponseEvent += this.OnCvcTicketPurchaseResponse;
                        this._command.Send("command", "CvcPurchaseTicket", "uid", PvPManager._cvcInfo.cvcData.uid);
                    }
                });
            }
            else
            {
                PopupUtils.MissingGemsShow(false);
            }
        }

        private void OnCvcTicketPurchaseResponse()
        {
            // Setting Search here makes the machine move to the Search state on its next tick.
            this.mode = Mode.Search;
            this._command.onServerResponseEvent -= this.OnCvcTicketPurchaseResponse;
            // MonoBehaviour.Invoke finds the method by its name string, so renaming OnSearch would
            // silently break this delayed call.
            Invoke("OnSearch", 1.0f);
        }

        /// <summary>
        /// Free domination entry: after the same ended-event check it starts the search directly,
        /// with no purchase.
        /// </summary>
        private void OnDomFreeRankedMatch()
        {
            if (PvPManager._cvcInfo.isEnded)
            {
                Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("cvc_ended_error", true, true, false), InfoPanel.MessageType.Error);
                return;
            }
            OnSearch();
        }

        /// <summary>
        /// The handlers below only forward clicks to the owner's callbacks; the owner decides what
        /// searching, accepting, backing out or changing speed does.
        /// </summary>
        private void OnSearch()
        {
            Utils.Fire(onSearch, false);
        }

        private void OnAccept()
        {
            Utils.Fire(onAccept);
        }

        private void OnCancel()
        {
            Utils.Fire(onBack);
        }

        private void OnSpeed()
        {
            Utils.Fire(onSpeed);
        }

        private void OnDisplay()
        {
            Utils.Fire(onDisplay, false);
        }

        private void OnDisplayCasual()
        {
            Utils.Fire(onDisplay, true);
        }

        private void OnLivesChange(object sender, CallbackArg e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Recomputes the next monthly reset the same way Start does, so the claim timer stays
        /// right across a season change.
        /// </summary>
        private void OnSeasonChange(object sender, CallbackArg e)
        {
            var now = System.DateTime.UtcNow;

            _nextReset = new System.DateTime(now.Year, now.Month, 1, 0, 0, 0, System.DateTimeKind.Utc).AddMonths(1);
            UpdateUI();
        }

        private void OnPrevSeasonClaimedChanged(object sender, CallbackArg e)
        {
            UpdateUI();
        }

        private void OnSeasonEnd(object sender, NetworkEventDispatcher.EventArgs e)
        {
            UpdateUI();
        }

        private void OnClaimPrize()
        {
            // Opens the season rewards popup in claiming mode, in contrast to OnRank, which opens
            // the rankings popup.
            var prefab = Clone<PvpSeasonRewardsControl>(WindowManager.instance.PopupsControls.pvpSeasonRewardsPrefab);
            prefab.isClaiming = true;
            WindowManager.instance.SetPopupWindow(prefab);
        }

        private void OnRank()
        {
            var prefab = Clone<PvPRankingsControl>(pvpRankingsPrefab);
            WindowManager.instance.SetPopupWindow(prefab);
        }

        public void UpdateUserHonor()
        {
            // Refreshes only the honor number; Fight.TransitionOut writes the same value when a
            // battle ends.
            userHonor.text = Game.instance.user.PvPElo.ToString();
        }

        /// <summary>
        /// Runs the mode-dependent common part first, then caches the league data for the current
        /// elo, then fills either the domination panel or the league panel. The chosen side panel
        /// is visible only in Idle mode.
        /// </summary>
        public void UpdateUI()
        {   
            UpdateCommonUI();

            var level_pvp_rank = Game.instance.user.GetPvpRankByElo((Int64)Game.instance.user.PvPElo);
            // The rank is used directly as a list index, so it must be a valid index into
            // pvpEloLevels.
            _currentPvPEloLevelData = Game.instance.data.pvpEloLevels[Convert.ToInt32(level_pvp_rank)];

            if (PvPManager._cvcInfo != null)
            {
                this.leftPanel.gameObject.SetActive(false);
                this.dom_rightPanel.gameObject.SetActive(this.mode == Mode.Idle);
                UpdateDomUI();
            }
            else
            {
                this.leftPanel.gameObject.SetActive(this.mode == Mode.Idle);
                this.dom_rightPanel.gameObject.SetActive(false);
                // The rank is zero-based here but shown one-based: rank 0 loads the icon built
                // with 1 and displays "1".
                leagueImage.LoadAsync(string.Format("icon_rank{0}.$ns", level_pvp_rank + 1));
                leagueRank.text = (level_pvp_rank + 1).ToString();
                leagueName.text = Utils.FormatTitle(Game.instance.text.GetItemNameByUid(_currentPvPEloLevelData.league));
                trophiesAmount.text = Game.instance.user.PvPElo.ToString();
                UpdatePvPUI();
                
            }
        }

        /// <summary>
        /// Hides the claim and rank buttons (UpdatePvPUI may show them again), clears the searching
        /// text unless PvPGround.directToSearch is set, shows the log only in Fight, and sets the
        /// animator flags for the mode. WaitAck and Fight set only some flags and leave the others
        /// as the previous mode set them.
        /// </summary>
        private void UpdateCommonUI()
        {
            // Cancel stays visible but is clickable only once the user has done a PvP battle.
            cancelButton.interactable = Game.instance.user.HasDonePvPBattle();
            this.claimPrizeButton.gameObject.SetActive(false);
            this.rankButton.gameObject.SetActive(false);

            if (!PvPGround.directToSearch)
            {
                searchingText.text = string.Empty;
            }

            this.logsControl.gameObject.SetActive(this.mode == Mode.Fight);

            switch (this.mode)
            {
                case Mode.Idle:
                    this.cancelButton.gameObject.SetActive(true);
                    animator.SetBool(ANIM_PARAM_EDIT_MODE, true);
                    animator.SetBool(ANIM_PARAM_SEARCH_MODE, false);
                    animator.SetBool(ANIM_PARAM_FOUND_OPPONENT, false);
                    animator.SetBool(ANIM_PARAM_FIGHT_MODE, false);
                    break;
                case Mode.Edit:
                    animator.SetBool(ANIM_PARAM_EDIT_MODE, true);
                    animator.SetBool(ANIM_PARAM_SEARCH_MODE, false);
                    animator.SetBool(ANIM_PARAM_FOUND_OPPONENT, false);
                    animator.SetBool(ANIM_PARAM_FIGHT_MODE, false);
                    // Edit disables all three match buttons; UpdatePvPUI re-enables them on the
                    // next league-panel refresh.
                    rankedMatchButton.interactable = false;
                    rankedFreeMatchButton.interactable = false;
                    casualMatchButton.interactable = false;
                    break;
                case Mode.WaitAck:
                    searchingText.text = string.Empty;
                    animator.SetBool(ANIM_PARAM_FOUND_OPPONENT, true);
                    // Fills the opponent's side from PvPManager.target once an opponent has been
                    // found.
                    SetPlayerInfo(PvPManager.target);
                    if (PvPManager._cvcInfo != null)
                    {
                        // In domination mode the user cannot back out after an opponent is found.
                        this.cancelButton.gameObject.SetActive(false);
                    }
                    break;
                case Mode.Search:
                    searchingText.text = Game.instance.text.GetText("pvp_searching", true, true, false);
                    animator.SetBool(ANIM_PARAM_EDIT_MODE, false);
                    animator.SetBool(ANIM_PARAM_SEARCH_MODE, true);
                    animator.SetBool(ANIM_PARAM_FOUND_OPPONENT, false);
                    animator.SetBool(ANIM_PARAM_FIGHT_MODE, false);
                    break;
                case Mode.Fight:
                    animator.SetBool(ANIM_PARAM_SEARCH_MODE, false);
                    animator.SetBool(ANIM_PARAM_FIGHT_MODE, true);
                    break;
            }

            UpdateSpeed();
            UpdateForReplay();
        }

        /// <summary>
        /// Fills the league panel. It decides whether the claim button appears, prices a
        /// new-opponent search, and picks the free "continue", free "start" or paid ranked button
        /// from the user's lives, streak and runs.
        /// </summary>
        private void UpdatePvPUI()
        {
            //Check if show Claim button
            var preseasonRank = (int)Game.instance.user.AchievementStats.pvpSeasonRank;
            // The claim button appears only when last season's rank is positive, the rewards table
            // is loaded, the last claimed season is older than the previous season, and the rank
            // lies between the ranks of the table's first and last entries. Example: in season 10,
            // a last claim of 8 passes (8 < 9) and a last claim of 9 does not.
            if (preseasonRank > 0 &&
                Game.instance.data.pvPSeasonRewards2 != null &&
                (long)Game.instance.user.PvpPreviousSeasonPrizesClaimed < (long)Game.instance.user.PvPSeason - 1 &&
                preseasonRank >= Game.instance.data.pvPSeasonRewards2[0].rank &&
                preseasonRank <= Game.instance.data.pvPSeasonRewards2[Game.instance.data.pvPSeasonRewards2.Count - 1].rank)
                this.claimPrizeButton.gameObject.SetActive(true);
            

            this.rankButton.gameObject.SetActive(true);

            // Gold above one billion uses the abbreviated form; otherwise the full formatted
            // number is shown.
            playerGoldText.text = (long)Game.instance.user.Gold > 1000000000 ? Utils.abreviateNumber((long)Game.instance.user.Gold) : Utils.FormatNumber((long)Game.instance.user.Gold);

            bannerImage.LoadAsync("icon_mightclub");

            // The new-opponent cost is skipBaseCost × PvPSearch, raised to pvpSearchCostPower and
            // passed through Utils.MRound with 100. Example: base 50 and 4 searches with power 1
            // give 200. The button is clickable only if gold covers the cost. With no searches
            // yet, the text is left unchanged.
            if ((long)Game.instance.user.PvPSearch > 0)
            {
                    
                    double cost = (_currentPvPEloLevelData.skipBaseCost * (long)Game.instance.user.PvPSearch);
                    cost = Math.Pow(cost, Game.instance.data.constants.pvpSearchCostPower);
                    cost = Utils.MRound(cost, 100);

                    newOpponentButton.text = Utils.FormatNumber(cost);
                    newOpponentButton.interactable = (long)Game.instance.user.Gold >= cost;
            }

            rankedMatchButton.text = _currentPvPEloLevelData.runCost.ToString();

            string bagSprite = _currentPvPEloLevelData.bag;
            prizeImage.LoadAsync(bagSprite);

            // With lives left, the free button replaces the paid one. The yellow "continue" style
            // is used while a run is in progress (lives below the free maximum or a positive
            // streak); otherwise the green "start" style is used.
            if ((long)Game.instance.user.PvPLives > 0)
            {
                this.rankedFreeMatchButton.gameObject.SetActive(true);
                this.rankedMatchButton.gameObject.SetActive(false);

                if ((long)Game.instance.user.PvPLives < Game.instance.data.constants.pvpArenaFreeLives || (long)Game.instance.user.PvPStreak > 0)
                {
                    this.rankedFreeMatchButton.spriteState = this._ssButtonYellow;
                    this.rankedFreeMatchButton.sprite = this.buttonYellowUp;
                    this.rankedFreeMatchButton.textMaterial = this.buttonYellowMaterial;
                    this.rankedFreeMatchButton.titleMaterial = this.buttonYellowMaterial;

                    startFightButton.title = string.Format(Game.instance.text.GetText("pvp_battle", true, true, false), Game.instance.user.PvPStreak, Game.instance.data.constants.pvpMaxArena);
                    rankedFreeMatchButton.title = string.Format(Game.instance.text.GetText("pvp_battle", true, true, false), Game.instance.user.PvPStreak, Game.instance.data.constants.pvpMaxArena);
                    rankedFreeMatchButton.text = Game.instance.text.GetText("continue", true, true, false);

                    this.lossesBackground.gameObject.SetActive(true);
                    this.lossesPanel.gameObject.SetActive(true);
                    this.lossesText.text = Game.instance.text.GetText("losses", true, true, false);

                    // The first PvPLives markers are hidden and the rest are shown as spent lives.
                    // Example: with 3 free lives and 1 left, marker 0 is hidden and markers 1 and
                    // 2 show two losses.
                    for (int i = 0; i < Game.instance.data.constants.pvpArenaFreeLives; i++)
                    {
                        if (i < (long)Game.instance.user.PvPLives)
                        {
                            this.lossMarkers[i].gameObject.SetActive(false);
                         }
                        else
                        {
                            this.lossMarkers[i].gameObject.SetActive(true);
                        }
                    }
                }
                else
                {
                    this.rankedFreeMatchButton.spriteState = this._ssButtonGreen;
                    this.rankedFreeMatchButton.sprite = this.buttonGreenUp;
                    this.rankedFreeMatchButton.textMaterial = this.buttonGreenMaterial;
                    this.rankedFreeMatchButton.titleMaterial = this.buttonGreenMaterial;

                    startFightButton.title = string.Format(Game.instance.text.GetText("pvp_battle", true, true, false), 0, Game.instance.data.constants.pvpMaxArena);
                    rankedFreeMatchButton.title = Game.instance.text.GetText("pvp_ranked_match", true, true, false);
                    // Shows the "free" label, plus "x" and PvPRuns + 1 once PvPRuns is at least 1.
                    // For example, 2 runs read "x3" and 0 runs add no suffix. The Asian-language
                    // style prefix is added only when Game.instance.IsAsianLanguage() is true.
                    rankedFreeMatchButton.text = string.Format("{0}{1} {2}", Game.instance.IsAsianLanguage() ? StylesUtils.MATERIAL_WOBLACK : string.Empty, Game.instance.text.GetText("free", true, true, false), (long)Game.instance.user.PvPRuns >= 1 ? string.Format("x{0}", (long)Game.instance.user.PvPRuns + 1) : string.Empty);

                    this.lossesBackground.gameObject.SetActive(false);
                }
            }
            else
            {
                // With no lives, the paid button takes over at the league run cost, and the losses
                // area shows a countdown to PvPStartAt that UpdateTimers keeps refreshing.
                this.lossesBackground.gameObject.SetActive(true);
                this.lossesPanel.gameObject.SetActive(false);
                this.rankedFreeMatchButton.gameObject.SetActive(false);
                this.rankedMatchButton.gameObject.SetActive(true);
                this.rankedMatchButton.title = Game.instance.text.GetText("pvp_ranked_match", true, true, false);
                this.rankedMatchButton.text = _currentPvPEloLevelData.runCost.ToString();


                lossesText.text = string.Format(Game.instance.text.GetText("pvp_free_in", true, true, false), string.Format("<sprite=0> <font=\"Trans800 SDF\" material=Trans800 Gold Outline DarkBlue>{0}", Utils.FormatTimeSpan((DateTime)Game.instance.user.PvPStartAt - System.DateTime.Now)));
            }

            prizeSlider.gameObject.SetActive(true);
            // Bag progress appears both as "bags/bagsToWin" text and as a slider with the same
            // bounds.
            prizeGoal.text = string.Format("{0}/{1}", Game.instance.user.PvPBag, Game.instance.user.PvPBagsToWin);
            prizeSlider.maxValue = (long)Game.instance.user.PvPBagsToWin;
            prizeSlider.value = (long)Game.instance.user.PvPBag;

            rankedMatchButton.interactable = true;
            
            bool hadBattle = Game.instance.user.HasDonePvPBattle();
            // The free button works after a first battle or when ForceCanStartPvPBattle is set.
            // Start-fight also works while searching or waiting for acceptance, even before any
            // battle.
            rankedFreeMatchButton.interactable = hadBattle || Game.instance.user.ForceCanStartPvPBattle;
            casualMatchButton.interactable = hadBattle;
            startFightButton.interactable = hadBattle || this.mode == Mode.Search || this.mode == Mode.WaitAck;

            // Gold and the new-opponent button apply only to ranked matches; casual matches also
            // clear the start-fight title.
            goldContent.gameObject.SetActive(PvPManager.mode == PvPManager.Mode.Ranked);
            newOpponentButton.gameObject.SetActive(PvPManager.mode == PvPManager.Mode.Ranked);

            if (PvPManager.mode == PvPManager.Mode.Casual)
            {
                startFightButton.title = string.Empty;
            }
        }

        /// <summary>
        /// Fills the domination panel. It hides the league-only controls, shows tier progress for
        /// the city, and picks the start, continue or buy-ticket button from the user's membership
        /// entry for the current building.
        /// </summary>
        private void UpdateDomUI()
        {
            this.newOpponentButton.gameObject.SetActive(false);
            this.startFightButton.gameObject.SetActive(false);
            this.goldContent.gameObject.SetActive(false);

            this.startFightButton.title = string.Empty;

            this.bannerTitle.text = Game.instance.text.GetText("cvc_button_dominate", true, true, false);
            bannerImage.LoadAsync("icon_dominationpoints");

            this.dom_buildingImage.LoadAsync(PvPManager._cvcInfo.cvcData.uid);
            this.dom_title.text = Game.instance.text.GetText("cvc_button_dominate", true, true, false);
            this.dom_description.text = Game.instance.text.GetText("cvc_description_dominate", true, true, false);  
            this.dom_buildingTitle.text = Game.instance.text.GetText(PvPManager._cvcInfo.cvcData.uid, true, true, false);


            this.dom_lossesText.text = Game.instance.text.GetText("losses", true, true, false);

            dom_tierImage.LoadAsync("icon_tier" + PvPManager._cvcInfo.currentTier + ".$ns");
            dom_tierImage2.LoadAsync("icon_bag_treasure");
            // The slider runs from the last item cap to the current one, and the text shows
            // progress relative to the lower cap. Example: caps 100 and 300 with 180 points read
            // "80 /200".
            dom_tierSlider.maxValue = PvPManager._cvcInfo.currentItemCap;
            dom_tierSlider.minValue = PvPManager._cvcInfo.lastItemCap;
            dom_tierSlider.value = PvPManager._cvcInfo.totalCityDp;
            dom_tierStreak.text = string.Format("{0} <#B0B0B0>/{1}", dom_tierSlider.value-dom_tierSlider.minValue, dom_tierSlider.maxValue-dom_tierSlider.minValue);

            dom_tierTitle.text = Game.instance.text.GetText("cvc_main_tier", true, true, false);

            // SingleOrDefault returns null when nothing matches and throws if more than one entry
            // has the same uid or id.
            var cvcBuilding = Game.instance.user.City.cvc.SingleOrDefault(x => x.uid == PvPManager._cvcInfo.cvcData.uid);

            var member = cvcBuilding.members.SingleOrDefault(x => x.id == Game.instance.user.Id);

            this.ClearResultMakers();

            this.dom_rankedFreeMatchButton.gameObject.SetActive(true);
            this.dom_rankedMatchButton.gameObject.SetActive(false);

            if (member != null)
            {
                //ticket count
                this.dom_ticketsCount.text = "x" + ((int)member.freePvpTickets + (int)member.paidPvpTickets);

                // No lives left means no run is in progress, so the start or buy button is shown;
                // otherwise the yellow "continue" button and the run's results are shown.
                if ((int)member.pvpLives == 0)
                {
                    this.ShowStartButton(member);
                }
                else
                {
                    this.dom_ticketsLayout.SetActive(false);

                    this.dom_rankedFreeMatchButton.spriteState = this._ssButtonYellow;
                    this.dom_rankedFreeMatchButton.sprite = this.buttonYellowUp;
                    this.dom_rankedFreeMatchButton.textMaterial = this.buttonYellowMaterial;
                    this.dom_rankedFreeMatchButton.text = Game.instance.text.GetText("continue", true, true, false);

                    // loss result show
                    for (int i = 0; i < member.pvpResults.Length; i++)
                    {
                        // Each result is turned into a string, mapped to a result type and then to
                        // an icon. Markers past the last result stay hidden, so there must be at
                        // least as many markers as results.
                        PvpResultType resultType = GetPvpResultType(member.pvpResults[i].ToString());
                        string sprite = GetPvpResultImage(resultType);
                        this.dom_winMarkers[i].gameObject.SetActive(true);
                        this.dom_winMarkers[i].LoadAsync(sprite);
                    }

                    for (int i = member.pvpResults.Length; i < this.dom_winMarkers.Length; i++)
                    {
                        this.dom_winMarkers[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                ShowStartButton(member);
            }
        }

        public enum PvpResultType
        {
            GRAND,
            VICTORY,
            LOSS,
            CRUSH
        }

        /// <summary>
        /// Maps a result code string: "5" is GRAND, "3" and "4" are VICTORY, "0" is CRUSH, and "1",
        /// "2" or any other string count as LOSS.
        /// </summary>
        public static PvpResultType GetPvpResultType(string result)
        {
            switch (result)
            {
                case "5": return PvpResultType.GRAND;
                case "4": return PvpResultType.VICTORY;
                case "3": return PvpResultType.VICTORY;
                case "2": return PvpResultType.LOSS;
                case "1": return PvpResultType.LOSS;
                case "0": return PvpResultType.CRUSH;
                default: return PvpResultType.LOSS;
            }
        }

        /// <summary>
        /// GRAND and VICTORY share one icon; only a value outside the four defined ones returns an
        /// empty name.
        /// </summary>
        public static string GetPvpResultImage(PvpResultType resultType)
        {
            switch (resultType)
            {
                case PvpResultType.GRAND: return "icon_ready";
                case PvpResultType.VICTORY: return "icon_ready";
                case PvpResultType.LOSS: return "icon_loss";
                case PvpResultType.CRUSH: return "loss_x";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// A known member with no free or paid tickets gets the paid buy-ticket button. Its price
        /// tier comes from the member's purchase clicks, clamped to the last rate entry. A null
        /// member or one with tickets gets the green start button.
        /// </summary>
        private void ShowStartButton(CvcMember cvcMember)
        {
            this.dom_ticketsLayout.SetActive(true);

            if (cvcMember != null && (int)cvcMember.freePvpTickets <= 0 && (int)cvcMember.paidPvpTickets <= 0)
            {
                this.dom_rankedFreeMatchButton.gameObject.SetActive(false);
                this.dom_rankedMatchButton.gameObject.SetActive(true);

                // Clamping keeps the index inside the rate list. Example: with 3 rates and 5
                // purchase clicks, index 2 (the last rate) is used.
                var index = Math.Min(Game.instance.data.cvcDominateGemsRate.Count - 1, (int)cvcMember.pvpPurchaseClicks);
                // Stored for OnDomRankedMatch, which checks gems against it before buying.
                this.dom_ticketCost = Game.instance.data.cvcDominateGemsRate[index].cost;
                this.dom_rankedMatchButton.text = this.dom_ticketCost.ToString();
                this.dom_rankedMatchButton.title = Game.instance.text.GetText("cvc_buy_tickets", true, true, false);

            }
            else
            {
                this.dom_rankedFreeMatchButton.spriteState = this._ssButtonGreen;
                this.dom_rankedFreeMatchButton.sprite = this.buttonGreenUp;
                this.dom_rankedFreeMatchButton.textMaterial = this.buttonGreenMaterial;
                this.dom_rankedFreeMatchButton.text = Game.instance.text.GetText("start", true, true, false);
            }
        }

        /// <summary>
        /// Hides every win marker before UpdateDomUI decides which ones to show again, and resets
        /// both marker indices to 0.
        /// </summary>
        private void ClearResultMakers()
        {
            this.winMarkerIndex = 0;
            this.lossMarkerIndex = 0;

            for (int i = 0; i < this.dom_winMarkers.Length; i++)
            {
                this.dom_winMarkers[i].gameObject.SetActive(false);
                
            }
        }

        /// <summary>
        /// With no target it fills the user's side; with a target it fills the opponent's side.
        /// Names and city names that IsAsianLanguage flags go into the fallback Text field and
        /// clear the TextMeshPro field (and the other way round), so only one of each pair shows
        /// text.
        /// </summary>
        private void SetPlayerInfo(PvPTarget target = null)
        {
            Int64 level_pvp_rank = 0;

            if (target != null)
            {
                level_pvp_rank = target.pvpRank;

                if (Game.instance.IsAsianLanguage(target.name))
                {
                    this.targetName.text = string.Empty;
                    this.asianFallbackTargetName.text = target.name;
                }
                else
                {
                    this.targetName.text = target.name;
                    this.asianFallbackTargetName.text = string.Empty;
                }

                if (Game.instance.IsAsianLanguage(target.city))
                {
                    this.targetCityName.text = string.Empty;
                    this.asianFallbackTargetCityName.text = target.city;
                }
                else
                {
                    targetCityName.text = target.city;
                    this.asianFallbackTargetCityName.text = string.Empty;
                }

                // The emblem index is zero-based and formatted one-based with two digits, so
                // emblem 4 loads "clan_emblem_05".
                targetCityEmblem.LoadAsync(string.Format("clan_emblem_{0:D2}", target.emblem + 1));
                targetLevelIcon.LoadAsync(Game.instance.data.GetLevelIconName(level_pvp_rank));
                // The epic level style applies when the rank is above pvpNoIconRanking and at most
                // pvpEpicRanking; any other rank gets the normal style.
                targetLevel.text = string.Format("{0}{1}", level_pvp_rank > Game.instance.data.Constants.pvpNoIconRanking && level_pvp_rank <= Game.instance.data.Constants.pvpEpicRanking ? StylesUtils.MATERIAL_LEVEL_EPIC : StylesUtils.MATERIAL_LEVEL_NORMAL, target.level);
                targetHonor.text = target.pvpElo.ToString();
            }
            else
            {
                // The user's own level icon and style come from last season's rank stat, not from
                // the current elo.
                level_pvp_rank = (Int64)Game.instance.user.AchievementStats.pvpSeasonRank;

                if (Game.instance.IsAsianLanguage(Game.instance.user.Name))
                {
                    this.userName.text = string.Empty;
                    this.asianFallbackUserName.text = Game.instance.user.Name;
                }
                else
                {
                    this.userName.text = Game.instance.user.Name;
                    this.asianFallbackUserName.text = string.Empty;
                }

                if (Game.instance.IsAsianLanguage(Game.instance.user.City.name))
                {
                    this.userCityName.text = string.Empty;
                    this.asianFallbackUserCityName.text = Game.instance.user.City.name;
                }
                else
                {
                    this.userCityName.text = Game.instance.user.City.name;
                    this.asianFallbackUserCityName.text = string.Empty;
                }

               this.userCityEmblem.LoadAsync(string.Format("clan_emblem_{0:D2}", (long)Game.instance.user.City.emblem + 1));
               this.userLevelIcon.LoadAsync(Game.instance.data.GetLevelIconName(level_pvp_rank));
               this.userLevel.text = string.Format("{0}{1}", level_pvp_rank > Game.instance.data.Constants.pvpNoIconRanking && level_pvp_rank <= Game.instance.data.Constants.pvpEpicRanking ? StylesUtils.MATERIAL_LEVEL_EPIC : StylesUtils.MATERIAL_LEVEL_NORMAL, Game.instance.user.Level);
            }
        }

        private void UpdateSpeed()
        {
            // Shows the current speed as "x" followed by the number.
            speedButton.text = string.Format("x{0}", PvPManager.speed);
            // The arrow sprite is named after the multiplier, except that x10 reuses the x4 arrow
            // name.
            speedImage.LoadAsync("arrow_" + (PvPManager.speedMult == PvPManager.SpeedMultiplier.x10 ? PvPManager.SpeedMultiplier.x4.ToString() : PvPManager.speedMult.ToString()) + ".$ns");
        }

        /// <summary>
        /// Target time for the claim-prize countdown; set in Start and OnSeasonChange.
        /// </summary>
        private DateTime _nextReset;
        public RectTransform dom_rightPanel;
        public TextMeshProUGUI dom_title;
        public ButtonController dom_infoImageButton;

        //CVC Middle Panel
        public RectTransform dom_middlePanel;

        //Steak info Panel
        public RectTransform dom_steakInfoPanel;

        public ImageLoader dom_buildingImage;
        public TextMeshProUGUI dom_buildingTitle;
        public TextMeshProUGUI dom_description;
        public Slider dom_tierSlider;
        public TextMeshProUGUI dom_tierTitle;
        public TextMeshProUGUI dom_tierStreak;
        public ImageLoader dom_tierImage;
        public ImageLoader dom_tierImage2;

        public TextMeshProUGUI dom_lossesText;        
        public ImageLoader[] dom_winMarkers;

        /// <summary>
        /// Both indices are reset to 0 by ClearResultMakers.
        /// </summary>
        private int lossMarkerIndex;
        private int winMarkerIndex;
        /// <summary>
        /// Price of the next domination ticket, set by ShowStartButton and read by
        /// OnDomRankedMatch.
        /// </summary>
        private Int64 dom_ticketCost;

        public GameObject dom_ticketsLayout;
        public TextMeshProUGUI dom_ticketsTitle;
        public TextMeshProUGUI dom_ticketsCount;

        public ButtonController dom_rankedMatchButton;
        public ButtonController dom_rankedFreeMatchButton;
        public ConfirmGemsPurchaseControl dom_confirmControl;

        /// <summary>
        /// Called on each tick from Idle and Edit only. It rewrites the free-life countdown when no
        /// lives are left, and the claim countdown while the claim button is active.
        /// </summary>
        private void UpdateTimers()
        {
            if ((long)Game.instance.user.PvPLives == 0)
                lossesText.text = string.Format(Game.instance.text.GetText("pvp_free_in", true, true, false), string.Format("<sprite=0> <font=\"Trans800 SDF\" material=Trans800 Gold Outline DarkBlue>{0}", Utils.FormatTimeSpan((DateTime)Game.instance.user.PvPStartAt - System.DateTime.Now)));

            if (this.claimPrizeButton.gameObject.activeSelf)
            {
                this.claimPrizeTimer.text = string.Format("<sprite=0> <font=\"Trans800 SDF\" material=Trans800 Gold Outline Black Underlay>{0}</font>", Utils.FormatTimeSpan(_nextReset - System.DateTime.UtcNow));
            }
        }
        #endregion
        #region State Machine
       
        /// <summary>
        /// Carries a reference to the HUD so the nested states can reach it through the machine.
        /// </summary>
        private class PvPHudMachine : Machine
        {
            public PvPHudControl hudControl;
            
            public PvPHudMachine(string name, PvPHudControl hudControl) : base(name)
            {
                this.hudControl = hudControl;
            }
        }

        private class PvPHudState : State
        {
            /// <summary>
            /// Gets the HUD through the owning machine; states must run inside a PvPHudMachine for
            /// the cast to work.
            /// </summary>
            public PvPHudControl hud { get { return (Machine as PvPHudMachine).hudControl; } }
        }

        /// <summary>
        /// Idle and Edit count as one screen for the gems display: entering Idle from any state
        /// other than Edit lowers showGemsMode and forces settings and rankings on, and leaving
        /// Idle for any state other than Edit undoes both.
        /// </summary>
        private class Idle : PvPHudState
        {
            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);

                if (!(previous is Edit))
                {
                    Game.instance.playerHud.showGemsMode--;
                    hud._gemsModeCounter--;
                    Game.instance.playerHud.forceShowSettingsAndRankings = true;
                }
                    
                hud.UpdateUI();
            }

            /// <summary>
            /// Checks the modes in a fixed order (Edit, Search, WaitAck, Fight) and otherwise keeps
            /// the countdown texts current.
            /// </summary>
            protected override Result Update()
            {
                if (hud.mode == Mode.Edit)
                {
                    return Result.TransitionTo(new Edit());
                }

                if (hud.mode == Mode.Search)
                {
                    return Result.TransitionTo(new Search());
                }
                    
                if (hud.mode == Mode.WaitAck)
                {
                    return Result.TransitionTo(new WaitAck());
                }

                if (hud.mode == Mode.Fight)
                {
                    return Result.TransitionTo(new Fight());
                }

                hud.UpdateTimers();
                
                return Result.Continue;
            }

            protected override void TransitionOut(State next)
            {
                base.TransitionOut(next);

                if (!(next is Edit))
                {
                    Game.instance.playerHud.showGemsMode++;
                    hud._gemsModeCounter++;
                    Game.instance.playerHud.forceShowSettingsAndRankings = false;
                }
            }
        }

        /// <summary>
        /// Any mode other than Edit leads back to Idle, so moving from Edit to Search passes
        /// through Idle for one tick before Idle moves on.
        /// </summary>
        private class Edit : PvPHudState
        {
            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);
                hud.UpdateUI();
            }

            protected override Result Update()
            {
                if (hud.mode != Mode.Edit)
                    return Result.TransitionTo(new Idle());

                hud.UpdateTimers();
                
                return Result.Continue;
            }
        }

        /// <summary>
        /// Any mode other than Search, including WaitAck, returns to Idle first; Idle then moves on
        /// to the next state on the following tick.
        /// </summary>
        private class Search : PvPHudState
        {
            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);
                hud.UpdateUI();
            }

            protected override Result Update()
            {
                if (hud.mode != Mode.Search)
                    return Result.TransitionTo(new Idle());

                return Result.Continue;
            }
        }

        /// <summary>
        /// WaitAck can go straight back to Search, for example after a request for a new opponent;
        /// any other mode change goes through Idle.
        /// </summary>
        private class WaitAck : PvPHudState
        {
            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);
                hud.UpdateUI();
            }

            protected override Result Update()
            {
                if (hud.mode == Mode.Search)
                    return Result.TransitionTo(new Search());

                if (hud.mode != Mode.WaitAck)
                    return Result.TransitionTo(new Idle());

                return Result.Continue;
            }
        }

        /// <summary>
        /// Shows the speed hold control and subscribes two handlers to PvPManager.onSpeedChange:
        /// this state's, which sets the animator playback speed, and the HUD's, which updates the
        /// speed label and arrow. TransitionOut removes both, so the subscriptions last only while
        /// in Fight.
        /// </summary>
        private class Fight : PvPHudState
        {
            protected override void TransitionIn(State previous)
            {
                base.TransitionIn(previous);
                hud.UpdateUI();
                // Applies the current speed at once, since the subscription only catches later
                // changes.
                UpdateSpeed();
                hud.speedHold.gameObject.SetActive(true);
                PvPManager.onSpeedChange += this.UpdateSpeed;
                PvPManager.onSpeedChange += hud.UpdateSpeed;
                hud.searchingText.text = string.Empty;
            }

            protected override Result Update()
            {
                if (hud.mode == Mode.Search)
                    return Result.TransitionTo(new Search());

                if (hud.mode != Mode.Fight)
                    return Result.TransitionTo(new Idle());

                return Result.Continue;
            }

            protected override void TransitionOut(State next)
            {
                base.TransitionOut(next);
                hud.speedHold.gameObject.SetActive(false);
                PvPManager.onSpeedChange -= this.UpdateSpeed;
                PvPManager.onSpeedChange -= hud.UpdateSpeed;
                // Restores normal animator speed so the speed multiplier does not carry over into
                // other modes.
                hud.animator.speed = 1.0f;
                // Shows the user's elo as it stands after the battle.
                hud.userHonor.text = Game.instance.user.PvPElo.ToString();
            }

            /// <summary>
            /// Matches the HUD animator's playback rate to the battle speed multiplier.
            /// </summary>
            private void UpdateSpeed()
            {
                hud.animator.speed = PvPManager.speed;
            }
        }

        #endregion
    }
}
