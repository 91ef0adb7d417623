/*
 * Drives the HUD button for the city-versus-city event: it shows or hides the icon, lights an
 * alert when a reward or leaderboard prize is waiting, and opens the event window. A click only
 * sets a flag, and a small state machine ticked by the game scheduler reads that flag and opens
 * the full-screen window. City changes refresh the icon and, when any event building has ended,
 * ask the server for leaderboard ranks. The reply (OnAllRanks) sets myRank and the prize flag and
 * re-runs UpdateIcon. Once everything is claimed, a coroutine hides the icon when the claim period
 * after the event end runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Bellanor
{
    public class CvcHudControl : Control
    {
        public RectTransform content;
        public ButtonController button;
        public ImageLoader CvcIcon;
        public TextMeshProUGUI title;
        public CvcControl cvcPrefab;
        public Image alert;

        private bool _active = false;
        /// <summary>
        /// Rank from the last server reply. It stays 0 until a reply arrives, and -1 is treated as
        /// having no leaderboard placing.
        /// </summary>
        private long myRank;
        private CvcHudMachine _machine;
        private bool _showProgress;
        /// <summary>
        /// Request flag read by the Idle state; OpenMenu clears it when it opens the window.
        /// </summary>
        private bool _showMenu;
        private CvcMember _member;
        /// <summary>
        /// Minutes added to the event end to get the moment the icon hides; the second constant is
        /// used when the server is a development one.
        /// </summary>
        private const int CVC_CLAIM_PERIOD = 1440;//1 Day
        private const int CVC_CLAIM_PERIOD_DEV = 5;//5 minutes
        /// <summary>
        /// Handle of the pending hide timer. It is stopped before a new one starts and on disable,
        /// so at most one runs.
        /// </summary>
        private Coroutine _coroutine;
        private bool isLeaderboardPrizeAvaialbleToClaim = false;

        City city
        {
            get { return Game.instance.user.City; }
        }

        protected override void Start()
        {
            base.Start();

            // Clears the auto-open flag at start, so ViewLoaded opens the window only if the flag
            // is set to 1 after this point.
            Game.instance.gameCookie.SetInt("autoOpenCvC", 0);
            Game.instance.user.City.callbackContext.onChanges += OnCityChange;
            button.onClick.AddListener(OnClick);
            title.text = Game.instance.text.GetText("cvc_main_title", true, true, false);
            // The prize flag is still false here, so at start only unclaimed building rewards
            // light the alert.
            alert.gameObject.SetActive(isLeaderboardPrizeAvaialbleToClaim || HasUnclaimedReward());
            Game.instance.views.onViewLoaded += ViewLoaded;

            _machine = new CvcHudMachine("CvcHudMachine", this);
            // UpdateFsm ticks the machine only once it reports started.
            Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);
            Game.instance.serverEventDispatcher.AddListener<GetCvcAllRanksEvent>(OnAllRanks);

            UpdateUI();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Game.instance.views.onViewLoaded -= ViewLoaded;
            Game.instance.user.City.callbackContext.onChanges -= OnCityChange;
            button.onClick.RemoveListener(OnClick);
            Game.instance.gameScheduler.UnregisterUpdate(UpdateFsm);
            Game.instance.serverEventDispatcher.RemoveListener<GetCvcAllRanksEvent>(OnAllRanks);
        }

        void OnEnable()
        {
            // Restarts the hide timer that OnDisable stopped.
            UpdateIcon();
        }

        void OnDisable()
        {
            if (_coroutine != null)
                StopCoroutine(_coroutine);
        }

        void ViewLoaded()
        {
            if(Game.instance.gameCookie.GetInt("autoOpenCvC", 0) == 1)
            {
                // The flag is reset before opening, so later view loads do not open the window
                // again.
                Game.instance.gameCookie.SetInt("autoOpenCvC", 0);
                OnClick();
            }
        }

        void UpdateFsm()
        {
            if (_machine.started)
            {
                _machine.Update();
            }
        }

        void OnCityChange(object sender, CallbackArgs e)
        {
            UpdateUI();
            
        }

        void OnClick()
        {
            // Nothing opens here; the Idle state sees _showMenu on its next scheduler tick and
            // moves to OpenMenu.
            _showProgress = true;
            _showMenu = true;
        }

        void UpdateIcon()
        {
            // Stops any earlier timer, since this runs on every city change and every rank reply.
            if (_coroutine != null)
                StopCoroutine(_coroutine);

            _active = Game.instance.user.CanSeeCvc;
            content.gameObject.SetActive(_active);
            alert.gameObject.SetActive(isLeaderboardPrizeAvaialbleToClaim || HasUnclaimedReward());

            //get a timer starter hide the cvc icon once all rewards and end time is over
            var allRewardsClaimed = IsRewardOrPrizeClaimed();
            // Only the first event building's end time sets the hide delay. Example: with a
            // production claim period of 1440 minutes and the current time 2 hours after the end,
            // the delay is 22 h, or 79200 s.
            if (Game.instance.user.City.cvc.Count > 0 && allRewardsClaimed)
            {
                DateTime epochTime = Utils.EpochTime;
                // end is a millisecond offset from Utils.EpochTime.
                DateTime endTime = epochTime.AddMilliseconds(Game.instance.user.City.cvc[0].end);
                DateTime cvcClaimEndTime = endTime.AddMinutes(Game.instance.ServerIsDevelopment ? CVC_CLAIM_PERIOD_DEV : CVC_CLAIM_PERIOD);
                DateTime currentTime = DateTime.UtcNow;
                // If the claim end has already passed, the delay is negative and the wait ends at
                // once, hiding the icon.
                _coroutine = StartCoroutine(DisableIcon((float)(cvcClaimEndTime - currentTime).TotalSeconds));                
            }
        }

        IEnumerator DisableIcon(float time)
        {
            yield return new WaitForSeconds(time);
            _active = false;
            content.gameObject.SetActive(_active);            
        }

        /// <summary>
        /// Looks only at the first building where the user is a member. It returns true when the
        /// user is in no building, including when the list is empty.
        /// </summary>
        bool IsRewardOrPrizeClaimed()
        {
            foreach (CvcBuilding cvcBuilding in Game.instance.user.City.cvc)
            {
                foreach (CvcMember member in cvcBuilding.members)
                {
                    if (member.id == Game.instance.user.Id)
                    {
                        CvcInfo cvcInfo = new CvcInfo(Game.instance.data.FindCvc(cvcBuilding.uid));
                        // The leaderboard side counts as settled when the event ended with no
                        // rank, or myRank is at or past the last reward tier's rank (last tier 50,
                        // rank 80), or the prize is already claimed. The building's own rewards
                        // must also all be claimed.
                        return ((cvcBuilding.ended && myRank == -1) || 
                               myRank >= cvcInfo.cvcData.leaderboardRewards[cvcInfo.cvcData.leaderboardRewards.Count - 1].rank || 
                               member.hasClaimedLeaderboardPrizes) && cvcBuilding.AreAllRewardsClaimed();
                    }
                }
            }
            return true;
        }

        bool HasUnclaimedReward()
        {
            foreach(CvcBuilding cvcBuilding in Game.instance.user.City.cvc)
            {
                if (cvcBuilding.hasUnclaimedRewards)
                    return true;
            }
            return false;
        }

        void UpdateUI()
        {
            CvcIcon.LoadAsync("icon_event_cityvscity");
            CheckForRank();
            UpdateIcon();
        }

        /// <summary>
        /// One request goes out no matter how many buildings have ended; the reply comes back
        /// through OnAllRanks.
        /// </summary>
        void CheckForRank()
        {
            foreach (CvcBuilding cvcBuilding in Game.instance.user.City.cvc)
            {
                if (cvcBuilding.ended)
                {
                    Game.instance.ServerSend("command", "CvcGetLeaderboardRanks");
                    break;
                }
            }
        }

        void OnAllRanks(object sender, NetworkEventDispatcher.EventArgs e)
        {
            // data maps a building uid to a dictionary holding "rank"; the unboxing cast needs
            // that value to be a boxed Int64.
            GetCvcAllRanksEvent eventData = e.evt as GetCvcAllRanksEvent;
            foreach (CvcBuilding cvcBuilding in Game.instance.user.City.cvc)
            {
                if (cvcBuilding.ended && eventData.data != null && eventData.data.ContainsKey(cvcBuilding.uid))
                {
                     Dictionary<string, object> rankMap = eventData.data[cvcBuilding.uid] as Dictionary<string, object>;
                     if (rankMap != null && rankMap.ContainsKey("rank"))
                     {
                         // myRank is shared across buildings, so the last ended building in the
                         // reply that carries a rank decides its value.
                         myRank = (Int64)rankMap["rank"];
                        // Called before the prize check so the icon and its hide timer follow the
                        // new rank even when the rank is -1.
                        UpdateIcon();
                         if (myRank > -1)
                         {
                            isLeaderboardPrizeAvaialbleToClaim = false;
                            CvcInfo cvcInfo = new CvcInfo(Game.instance.data.FindCvc(cvcBuilding.uid));

                            foreach (CvcMember member in cvcBuilding.members)
                            {
                                if (member.id == Game.instance.user.Id)
                                {
                                    // A prize is waiting when the rank falls inside the last
                                    // reward tier and is unclaimed. Example: last tier rank 50,
                                    // myRank 12, not claimed gives true.
                                    isLeaderboardPrizeAvaialbleToClaim = myRank <= cvcInfo.cvcData.leaderboardRewards[cvcInfo.cvcData.leaderboardRewards.Count - 1].rank && 
                                                                         !member.hasClaimedLeaderboardPrizes;
                                }
                            }
                            UpdateIcon();
                            if (isLeaderboardPrizeAvaialbleToClaim)
                            {
                                alert.gameObject.SetActive(isLeaderboardPrizeAvaialbleToClaim);
                                // Stops at the first building with a waiting prize, leaving the
                                // alert on.
                                return;
                            }
                         }    
                     }
                }
            }            
        }

        /// <summary>
        /// Starts in Idle. The context lets nested states read and clear the HUD's private request
        /// flags.
        /// </summary>
        class CvcHudMachine : Machine
        {
            public CvcHudControl context;

            public CvcHudMachine (string name, CvcHudControl hud) : base(name)
            {
                context = hud;
                TransitionTo<Idle>();
            }
        }

        class CvcHudState : State
        {
            protected CvcHudControl context
            {
                get { return (Machine as CvcHudMachine).context; }
            }
        }

        /// <summary>
        /// Polls the menu request each tick and does nothing else.
        /// </summary>
        class Idle : CvcHudState
        {
            protected override Result Update ()
            {
                if (context._showMenu)
                {
                    return Result.TransitionTo<OpenMenu>();
                }
            
                return Result.Continue;
            }
        }

        class Progress : CvcHudState
        {
            ViewPveProgress _view;

            protected override void TransitionIn (State previous)
            {
                context._showProgress = false;
                _view = Game.instance.views.ViewCreate<ViewPveProgress>();
                _view.itemsGathered = 0;
                _view.ViewShow();
            }

            protected override Result Update ()
            {
                if (_view.visible)
                {
                    return Result.Continue;
                }
                else
                {
                    return Result.TransitionTo<OpenMenu>();
                }
            }
        }

        /// <summary>
        /// Clears the request before opening so Idle does not open a second window. Its next tick
        /// returns straight to Idle, so the machine does not wait for the window to close.
        /// </summary>
        class OpenMenu : CvcHudState
        {
            protected override void TransitionIn (State previous)
            {
                base.TransitionIn (previous);
                context._showMenu = false;
                CvcControl cvcControl = CvcHudControl.Clone<CvcControl>(context.cvcPrefab);                
                WindowManager.instance.SetFullScreenWindow(cvcControl, false, false);
            }

            protected override Result Update ()
            {                
                return Result.TransitionTo<Idle>();
            }

        }
    }
}
