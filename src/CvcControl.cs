/*
 * Drives the full-screen panel for a city's CvC buildings. It shows the city header, a building
 * picker (a list when there are several buildings, a fixed panel for one), a tier progress bar,
 * and buttons that open invest, contribute and rewards sub-layouts or switch to the PvP state.
 * Start wires the listeners, builds the state machine, fills the picker and forces one
 * OnCvcChange; OnDestroy removes the same subscriptions. Selecting a building sets _cInfo, clears
 * myRank and asks the server for leaderboard ranks. The reply arrives in OnAllRanks, which stores
 * the rank and refreshes. UpdateUI derives every button state, the rewards alert and the progress
 * display from _cInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
    public class CvcControl : Control
    {
        #region variables
        
        public ImageLoader currentTierImage;
        
        public TextMeshProUGUI cvcName;
        public TextMeshProUGUI cvcTimer;
        
        public Bellanor.ListView listView;
        public RectTransform content;
        public RectTransform CvcLayout;
        public CvcInvest investLayout;
        public CvcContribute contributeLayout;
        public CvcRewards rewardsLayout;
        public RectTransform mainTitleComponents;
        
        // CVC Progress bar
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
        public TextMeshProUGUI tierText;
        
        public RectTransform lockedSection;
        public TextMeshProUGUI lockedText;

        public ButtonController exitButton;
        public ButtonController backButton;
        public ButtonController rewardsButton;
        public ButtonController investButton;
        public ButtonController contributeButton;
        public ButtonController dominationButton;
        public Image rewardsAlert;

        private List<ButtonController> buttonsList;
        public Material desaturate; //for when a CVC building is disabled for not starting, etc
        
        [SerializeField]
        private Text asianFallbackCityName;
        
        [SerializeField]
        private TextMeshProUGUI cityName;
        [SerializeField]
        private ImageLoader cityEmblem;
        [SerializeField]
        private TextMeshProUGUI members;
        [SerializeField]
        private TextMeshProUGUI mayorName;
        
        [SerializeField]
        private CvcBuildingControl cvcBuildingControl;
        [SerializeField]
        private ImageLoader cvcBuildingBackground;

        [SerializeField] private GameObject singleCvcPanel;
        [SerializeField] private GameObject multipleCvcPanel;
        
        /// <summary>
        /// Cookie key for the stored rank. It is deleted when a building is selected, when the
        /// first building changes, and when the panel is destroyed.
        /// </summary>
        public const string CVC_MY_RANK = "cvcMyRank";

        /// <summary>
        /// Static, so all instances share it. OnExit and OnBack do nothing while it is false; Start
        /// sets it to true.
        /// </summary>
        public static bool canClose;
        
        #endregion
        
        #region events
        /// <summary>
        /// Static events. This control subscribes to OnCvcBuildingSelected in Start to handle a
        /// building picked elsewhere, and unsubscribes in OnDestroy.
        /// </summary>
        public static Action<CvcData> OnCvcBuildingSelected { get; set; }
        public static Action OnBackPressed { get; set; }
        /// <summary>
        /// Raised only by the isEnded setter, with the new value. This control resets to the main
        /// layout when the value is true.
        /// </summary>
        public static Action<bool> OnEnded { get; set; }

        #endregion

        /// <summary>
        /// The building shown in the panel. It stays null until a building is selected, and
        /// OnCvcChange clears it when the first building's start+uid key changes; while it is null,
        /// UpdateUI and OnAllRanks do nothing.
        /// </summary>
        private CvcInfo _cInfo;
        private bool _showQuest;
        private bool _isEnded;
        
        /// <summary>
        /// -1 until the ranks reply arrives. UpdateUI treats this value as no rank.
        /// </summary>
        private long myRank = -1;
        
        
        public bool isEnded
        {
            get
            {
                return _isEnded;
            }
            set
            {
                // Returning on an equal value makes OnEnded fire once per change, even though
                // UpdateUI assigns this on every refresh.
                if (_isEnded == value)
                    return;
                _isEnded = value;
                if (OnEnded != null) OnEnded(_isEnded);
            }
        }

        /// <summary>
        /// Holds the back-reference that the states read through CvcState.context. Its constructor
        /// enters Idle immediately, so the machine always starts there.
        /// </summary>
        private class CvcMachine : Machine
        {
            public CvcControl context;

            public CvcMachine (string name, CvcControl context) : base(name)
            {
                this.context = context; 
                this.TransitionTo<Idle>();
            }   
        }

        private CvcMachine _machine;

        private class CvcState : State
        {
            private CvcInfo _cInfo;
            public CvcControl context { get { return (Machine as CvcMachine).context; } }
            /// <summary>
            /// Built lazily from the first building in the city's list, not from the building
            /// chosen in the picker. It is cached once built and stays null while the city has no
            /// buildings.
            /// </summary>
            public CvcInfo cInfo 
            {
                get
                {
                    if (_cInfo == null && Game.instance.user.City.cvc != null && Game.instance.user.City.cvc.Count > 0)
                    {
                        CvcBuilding cvc = Game.instance.user.City.cvc[0];
                        _cInfo = new CvcInfo(Game.instance.data.FindCvc(cvc.uid));
                    }
                    return _cInfo;
                }
            }
        }

        private class Idle : CvcState
        {
            /// <summary>
            /// On each tick, shows either the time left or the ended text for the first building,
            /// and hides the timer when the city has no building. It always returns Continue, so
            /// the machine stays in Idle.
            /// </summary>
            protected override State.Result Update ()
            {
                if (cInfo != null)
                {
                    context.cvcTimer.gameObject.SetActive(true);
                    if (!cInfo.isEnded)
                    {
                        context.cvcTimer.text = Utils.FormatTimeSpan(cInfo.timeLeft, false);
                    }
                    else
                    {
                        context.cvcTimer.text = Game.instance.text.GetText("pve_event_ended");    
                    }
                }
                else
                {
                    context.cvcTimer.gameObject.SetActive(false);
                }
                return Result.Continue;
            }
        }
        
        protected override void Start ()
        {   
            base.Start();
            Game.instance.user.City.cvc.onChange += OnCvcChange;
            OnEnded += OnCvcEnded;
            OnBack();
            canClose = true;

            buttonsList = new List<ButtonController>();
            buttonsList.Add(rewardsButton);
            buttonsList.Add(investButton);
            buttonsList.Add(contributeButton);
            buttonsList.Add(dominationButton);

            rewardsButton.onClick.AddListener(OnRewardsButton);
            investButton.onClick.AddListener(OnInvestButton);
            contributeButton.onClick.AddListener(OnContributeButton);
            dominationButton.onClick.AddListener(OnSendHeroes);
            // All four buttons start disabled. A building selection enables them, and UpdateUI
            // then narrows them by the ended state and PvP history.
            buttonsList.ForEach(x => x.interactable = false);

            exitButton.onClick.AddListener(OnExit);
            backButton.onClick.AddListener(OnBack);
            
            _machine = new CvcMachine("CvcControlMachine", this);
            // UpdateFsm advances the machine on the scheduler's Fsm pass, which keeps the timer
            // text current. OnDestroy unregisters it.
            Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);
            
            tierText.gameObject.SetActive(false);
            nextTierImage.gameObject.SetActive(false);
            backButton.gameObject.SetActive(false);

            Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
            // In the single-building case this calls OnCvcBuildingSelectedCallback directly, which
            // relies on buttonsList having been built above.
            PopulateCvcBuildings();
            OnCvcBuildingSelected += OnCvcBuildingSelectedCallback;
            
            // The emblem index is zero-based and the asset names start at 01, padded to two
            // digits. For example, emblem 4 loads "clan_emblem_05".
            cityEmblem.LoadAsync(string.Format("clan_emblem_{0:D2}",Game.instance.user.City.emblem + 1 ));
            mayorName.text = Game.instance.user.City.mayorName;
            members.text = string.Format("{0}/{1}", Game.instance.user.City.pop, Game.instance.user.City.cap);
            // A name detected as Asian-language is shown in the plain Text field with the game's
            // Asian font, and the TMP label is hidden. Otherwise only the TMP label shows.
            if(Game.instance.IsAsianLanguage(Game.instance.user.City.name))
            {
                cityName.gameObject.SetActive(false);
                asianFallbackCityName.gameObject.SetActive(true);
                asianFallbackCityName.font = Game.instance.asianFont;
                asianFallbackCityName.text = Game.instance.user.City.name;
            }
            else
            {
                cityName.gameObject.SetActive(true);
                asianFallbackCityName.gameObject.SetActive(false);
                asianFallbackCityName.gameObject.SetActive(false);
                cityName.text = Game.instance.user.City.name;
            }
            
            Game.instance.serverEventDispatcher.AddListener<GetCvcAllRanksEvent>(OnAllRanks);
            
            // The null arguments are ignored. This records the current first-building key,
            // requests ranks and refreshes the UI.
            OnCvcChange(null, null);
        }

        /// <summary>
        /// The reply maps building uids to dictionaries that hold a "rank" entry. It is ignored
        /// when nothing is selected or the selected uid is absent. The rank must be boxed as a long
        /// for the cast. For example, {"empyreanforge": {"rank": 3}} with that building selected
        /// sets myRank to 3 and refreshes.
        /// </summary>
        void OnAllRanks(object sender, NetworkEventDispatcher.EventArgs e)
        {
            if(_cInfo == null)
                return;
            
            GetCvcAllRanksEvent evt = e.evt as GetCvcAllRanksEvent;
            
            if (evt.data != null && evt.data.ContainsKey(_cInfo.cvcData.uid))
            {
                var cvcMyRank = evt.data[_cInfo.cvcData.uid] as Dictionary<string,object>;
                if (cvcMyRank != null && cvcMyRank.ContainsKey("rank"))
                {
                    myRank = (long)cvcMyRank["rank"];
                    UpdateUI();
                }
            }
        }

        /// <summary>
        /// With more than one building, fills the list and reselects the building whose start+uid
        /// key equals lastSelectedCvc. Otherwise it shows cvc[0] in the single panel with its
        /// button disabled, picks a background by uid, and selects it at once. Both paths then
        /// request ranks and hide the rewards alert until UpdateUI decides it.
        /// </summary>
        void PopulateCvcBuildings()
        {
            if (Game.instance.user.City.cvc.Count > 1)
            {
                multipleCvcPanel.gameObject.SetActive(true);
                singleCvcPanel.gameObject.SetActive(false);
                
                //populate list of buildings
                listView.DeleteAll();
                CvcBuilding lastSelected = null;
                foreach (CvcBuilding cvcBuilding in Game.instance.user.City.cvc)
                {
                    // The key joins start and uid with no separator, in the same format as
                    // OnCvcChange and OnCvcBuildingSelectedCallback, so all three must stay in
                    // step.
                    string cvcBuildingUnique = string.Format("{0}{1}", cvcBuilding.start, cvcBuilding.uid);
                    if (cvcBuildingUnique == Game.instance.user.City.lastSelectedCvc)
                    {
                        lastSelected = cvcBuilding;
                    }
                    listView.AddItem(cvcBuilding);
                }

                listView.UpdateList();
                
                // When no key matches, nothing is selected, so the buttons stay disabled and
                // _cInfo is not set here.
                if(lastSelected != null)
                    listView.SelectedObject = lastSelected;
            }
            else
            {
                multipleCvcPanel.gameObject.SetActive(false);
                singleCvcPanel.gameObject.SetActive(true);

                CvcBuilding cvcBuilding = Game.instance.user.City.cvc[0];
                if(cvcBuilding.uid == "empyreanforge")
                    cvcBuildingBackground.LoadAsync("img_blue_background");
                else if(cvcBuilding.uid == "infernalforge")
                    cvcBuildingBackground.LoadAsync("img_red_background");
                cvcBuildingControl.data = cvcBuilding;
                cvcBuildingControl.button.interactable = false;
                cvcBuildingControl.button.image.enabled = false;
                CvcData cvcData = Game.instance.data.FindCvc(cvcBuilding.uid);
                OnCvcBuildingSelectedCallback(cvcData);
            }

            Game.instance.ServerSend("command", "CvcGetLeaderboardRanks");
            rewardsAlert.gameObject.SetActive(false);
        }

        void On(CvcBuildingControl obj)
        {
            buildings.Add(obj);
        }

        List<CvcBuildingControl> buildings = new List<CvcBuildingControl>();

        protected override void OnDestroy ()
        {   
            base.OnDestroy();
            Game.instance.user.City.cvc.onChange -= OnCvcChange;
            OnEnded -= OnCvcEnded;
            Game.instance.gameScheduler.UnregisterUpdate(UpdateFsm);
            OnCvcBuildingSelected -= OnCvcBuildingSelectedCallback;

            Game.instance.gameCookie.DeleteKey(CVC_MY_RANK);

            Game.instance.serverEventDispatcher.RemoveListener<GetCvcAllRanksEvent>(OnAllRanks);
            
            rewardsButton.onClick.RemoveListener(OnRewardsButton);
            investButton.onClick.RemoveListener(OnInvestButton);
            contributeButton.onClick.RemoveListener(OnContributeButton);
            dominationButton.onClick.RemoveListener(OnSendHeroes);
            exitButton.onClick.RemoveListener(OnExit);
            backButton.onClick.RemoveListener(OnBack);
        }

        void UpdateFsm ()
        {
            if (_machine.started)
                _machine.Update();
        }

        void OnCvcEnded (bool ended)
        {
            if (ended)
                ResetUI();
        }

        /// <summary>
        /// Change detection looks only at the first building's start+uid key. If a building is
        /// selected and that key differs from lastCvcUnique, it stores the new key, disables the
        /// buttons, clears the selection, resets the layout, drops the stored rank and, if any
        /// buildings remain, repopulates the picker. With nothing selected it only records the key.
        /// It requests ranks and refreshes on every call.
        /// </summary>
        void OnCvcChange (object sender, CallbackArg arg)
        {
            string cvcBuildingUnique = string.Empty;
            if (Game.instance.user.City.cvc != null && Game.instance.user.City.cvc.Count > 0)
            {
                CvcBuilding firstCvcBuilding = Game.instance.user.City.cvc[0];
                cvcBuildingUnique = string.Format("{0}{1}", firstCvcBuilding.start, firstCvcBuilding.uid);
            }
            
            if (_cInfo != null)
            {
                if (Game.instance.user.City.lastCvcUnique != cvcBuildingUnique)
                {
                    Game.instance.user.City.lastCvcUnique = cvcBuildingUnique;
                    buttonsList.ForEach(x => x.interactable = false);
                    _cInfo = null;
                    ResetUI();
                    Game.instance.gameCookie.DeleteKey(CVC_MY_RANK);
                    
                    if (Game.instance.user.City.cvc.Count > 0)
                        PopulateCvcBuildings();
                }
            }
            else
            {
                Game.instance.user.City.lastCvcUnique = cvcBuildingUnique;
            }
            
            Game.instance.ServerSend("command", "CvcGetLeaderboardRanks");
            UpdateUI();
        }

        /// <summary>
        /// Enables all buttons before UpdateUI narrows them. It clears the old rank so the rewards
        /// alert does not use the previous building's rank before the new reply arrives. Exactly
        /// one building in the city list must carry cvcData.uid, because cb is dereferenced
        /// directly.
        /// </summary>
        void OnCvcBuildingSelectedCallback(CvcData cvcData)
        {
            buttonsList.ForEach(x => x.interactable = true);
            
            Game.instance.gameCookie.DeleteKey(CVC_MY_RANK);
            myRank = -1;
            Game.instance.ServerSend("command", "CvcGetLeaderboardRanks");
            CvcBuilding cb = Game.instance.user.City.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            Game.instance.user.City.lastSelectedCvc = string.Format("{0}{1}",cb.start,cb.uid);
            _cInfo = new CvcInfo(cvcData);
            UpdateUI();
        }

        /// <summary>
        /// Does nothing until a building is selected. Assigning isEnded here can raise OnEnded,
        /// which resets the layout when the event has just ended.
        /// </summary>
        void UpdateUI ()
        {
            if (_cInfo == null)
                return;

            bool ended = _cInfo.isEnded;
            isEnded = ended;
            investButton.interactable = !ended;
            contributeButton.interactable = !ended;

            // Domination needs the event still running and at least one PvP battle fought by the
            // user.
            if (ended || !Game.instance.user.HasDonePvPBattle())
            {
                dominationButton.interactable = false;
            }
            else
            {
                dominationButton.interactable = true;
            }

            //get member
            CvcBuilding cvcBuilding = Game.instance.user.City.cvc.SingleOrDefault(x => x.uid == _cInfo.cvcData.uid);
            CvcMember myMember = cvcBuilding.members.SingleOrDefault(x => x.id == Game.instance.user.Id);

            // Shows the alert only for a member of this building who either has unclaimed rewards,
            // or whose event has ended with a known rank no worse than the last reward entry and
            // leaderboard prizes still unclaimed. For example, with a last reward rank of 50, an
            // ended event and myRank 12, the alert shows; with myRank still -1 it stays hidden.
            // leaderboardRewards must be non-empty.
            rewardsAlert.gameObject.SetActive(myMember != null && (cvcBuilding.hasUnclaimedRewards || (_cInfo.isEnded && myRank >= 0 && myRank <= _cInfo.cvcData.leaderboardRewards[_cInfo.cvcData.leaderboardRewards.Count - 1].rank && !myMember.hasClaimedLeaderboardPrizes )));
            members.text = string.Format("{0}/{1}", Game.instance.user.City.pop, Game.instance.user.City.cap);
         
            if (!ended)
            {
                // Update progress bar
                if (_cInfo.isLastTier)
                {
                    // Fixed size progress bar for last tier (endless)
                    progressBar.maxValue = 1;
                    progressBar.minValue = 0;
                    progressBar.value = 1;
                    // Utils.FormatNumber is given ',' as its separator for the city total.
                    progressText.text = string.Format("{0}", Utils.FormatNumber(_cInfo.totalCityDp, ','));
                    completedText.text = string.Empty;
                    lockedText.text = string.Format (Game.instance.text.GetText ("pve_endless"), _cInfo.endlessLevel);
                    nextTierImage.SetMaterial (null);
                    nextTierImage.gameObject.SetActive(true);
                    nextTierImage.LoadAsync("icon_tier_endless.$ns");
                }
                else
                {
                    lockedSection.gameObject.SetActive(false);
                    progressBar.gameObject.SetActive(true);
                    completedText.text = string.Empty;
                    // The bar spans only the current tier. For example, lastItemCap 1000,
                    // currentItemCap 2500 and a total of 1600 give the text "600 <#B0B0B0>/1500",
                    // where the tag greys the denominator.
                    progressBar.maxValue = _cInfo.currentItemCap;
                    progressBar.minValue = _cInfo.lastItemCap;
                    progressBar.value = _cInfo.totalCityDp;
                    progressText.text = string.Format("{0}{1}{2}", progressBar.value - progressBar.minValue, " <#B0B0B0>/", progressBar.maxValue - progressBar.minValue);
                    progressBarFill.sprite = progressBarFillNormal;
                    progressOutline.color = progressOutlineNormal;
                    tierText.gameObject.SetActive(true);
                    nextTierImage.gameObject.SetActive(true);
                    // The icon name is built from the tier number; tier 3 loads "icon_tier3.$ns".
                    nextTierImage.LoadAsync("icon_tier" + _cInfo.currentTier + ".$ns");
                }
            }
            else
            {
                // An ended event hides both the bar and the locked section and shows only the
                // completed text.
                lockedSection.gameObject.SetActive(false);
                progressBar.gameObject.SetActive(false);
                lockedText.text = string.Empty;
                completedText.text = Game.instance.text.GetText("pve_completed");
            }
        }

        /// <summary>
        /// Closes the current full-screen window unless canClose is false.
        /// </summary>
        void OnExit ()
        {
            if (!canClose)
                return;
            WindowManager.instance.RemoveCurrentFullScreenWindow();
        }

        /// <summary>
        /// Returns to the main layout, notifies OnBackPressed listeners, then refreshes. It is
        /// skipped entirely while canClose is false.
        /// </summary>
        void OnBack ()
        {
            if (!canClose)
                return;
            ResetUI();
            if (OnBackPressed != null)
                Utils.Fire(OnBackPressed);
            UpdateUI();
        }

        /// <summary>
        /// Shows the main layout and title, and hides all three sub-layouts and the back button.
        /// Every exit from a sub-layout goes through here.
        /// </summary>
        void ResetUI ()
        {
            CvcLayout.gameObject.SetActive(true);
            investLayout.gameObject.SetActive(false);
            contributeLayout.gameObject.SetActive(false);
            rewardsLayout.gameObject.SetActive(false);
            mainTitleComponents.gameObject.SetActive(true);
            backButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Closes this window and every window on the full-screen stack, moves the game to the PvP
        /// state, then hands the selected building info to that state's manager.
        /// </summary>
        void OnSendHeroes ()
        {
            OnExit();
            WindowManager.instance.stacksManager.fullscreenStack.RemoveAllWindow(0);

            Game.instance.gameMachine.TransitionTo<StatePvP>();
            Game.instance.gameMachine.GetState<StatePvP>().manager.SetCvcInfo(_cInfo);
        }

        /// <summary>
        /// Swaps the main layout and title for the invest layout, shows the back button, and gives
        /// the layout the current building info, which is null if nothing is selected.
        /// </summary>
        void OnInvestButton ()
        {
            CvcLayout.gameObject.SetActive(false);
            investLayout.gameObject.SetActive(true);
            rewardsLayout.gameObject.SetActive(false);
            mainTitleComponents.gameObject.SetActive(false);
            backButton.gameObject.SetActive(true);
            
            investLayout.SetCvcInfo(_cInfo);
        }

        /// <summary>
        /// Same swap as the invest button, for the rewards layout.
        /// </summary>
        void OnRewardsButton ()
        {
            CvcLayout.gameObject.SetActive(false);
            investLayout.gameObject.SetActive(false);
            rewardsLayout.gameObject.SetActive(true);
            mainTitleComponents.gameObject.SetActive(false);
            backButton.gameObject.SetActive(true);
            
            rewardsLayout.SetCvcInfo(_cInfo);
        }

        /// <summary>
        /// Same swap as the invest button, for the contribute layout.
        /// </summary>
        void OnContributeButton ()
        {
            CvcLayout.gameObject.SetActive(false);
            rewardsLayout.gameObject.SetActive(false);
            contributeLayout.gameObject.SetActive(true);
            mainTitleComponents.gameObject.SetActive(false);
            backButton.gameObject.SetActive(true);
            
            contributeLayout.SetCvcInfo(_cInfo);
        }
    }
}
