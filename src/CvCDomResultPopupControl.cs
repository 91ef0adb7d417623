/*
 * Shows the result popup after a domination attack, then lets the player continue to a tier
 * progress view or close it. UpdateHeroVictories walks the attack result events: it greys out
 * heroes that lost, fills the win markers, and picks the title, banner, sound and points from the
 * winner and the number of surviving heroes. The first Continue press swaps to the stats panel and
 * tweens the tier slider and text from the pre-fight points to the city's current total. A later
 * press, or a press when the points did not change, sets an exit flag. A small state machine,
 * created in Start and ticked from Update, polls the exit and replay flags and closes the popup.
 * UpdateHeroVictories has to run before Continue is pressed, so that the pre-fight points and tier
 * are stored.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using DarkTonic.MasterAudio;
using System.Linq;

namespace Bellanor {
public class CvCDomResultPopupControl : Control
{
    public Animation anim;

    public RectTransform content;
    public TMPro.TextMeshProUGUI title;

    public ImageLoader banner;
    public ImageLoader domIcon;
    public ImageLoader bannerGlow;
    public RectTransform victoryStars;
    public RectTransform fxPanel;
    public RectTransform versusPanel;
    public RectTransform statsPanel;

    public ImageLoader tierImage;
    public UnityEngine.UI.Slider tierSlider;
    public TMPro.TextMeshProUGUI tierTitle;

    public TMPro.TextMeshProUGUI userTopText;
    public TMPro.TextMeshProUGUI userName;
    public TMPro.TextMeshProUGUI userCityName;
    public TMPro.TextMeshProUGUI userLevel;

    public UnityEngine.UI.Text asianFallbackUserName;
    public UnityEngine.UI.Text asianFallbackUserCityName;

    public ImageLoader userShield;
    public ImageLoader[] userHeroes;
    public UnityEngine.UI.Image[] userHeroesWinIcons;
    public ButtonController userShopkeeperButton;
    
    public TMPro.TextMeshProUGUI pointsEarned;
    public TMPro.TextMeshProUGUI pointsEarnedCount;

    public TMPro.TextMeshProUGUI cityPoints;
    public TMPro.TextMeshProUGUI cityPointsCount;

    public ButtonController battleLogButton;
    public ButtonController continueButton;

    public RectTransform attemptsLeftPanel;
    public ImageLoader[] winMarkers;
    public TMPro.TextMeshProUGUI attemptsLeftText;

    public Material desaturate;

    public PvPRankingsControl pvpRankingsPrefab;
    public PvPResultLogsControl pvpResultLogsPrefab;

    /// <summary>
    /// Entries handed over by SetBattleLog; OnBattleLog copies them into the log popup when it
    /// opens.
    /// </summary>
    private List<PvPLogControl.PvPLogData> _logDataList = new List<PvPLogControl.PvPLogData>();
    private bool _replayFight;
    private bool _isPlayerWinner;
    /// <summary>
    /// Counts AttackEvent entries whose success flag is true. It is compared with 5 for a grand
    /// victory and with 0 for a crushing defeat, and is reset only in Start.
    /// </summary>
    private int heroesAlive;

    /// <summary>
    /// Fired by OnReplay after the popup has been closed, when the battle log popup asks for a
    /// replay.
    /// </summary>
    public System.Action onReplay {
        get;
        set;
    }

    /// <summary>
    /// Polled by the Idle state, which moves to ExitResult once this is set.
    /// </summary>
    private bool _isExiting;
    /// <summary>
    /// Makes the first Continue press switch to the stats panel only once; later presses exit.
    /// </summary>
    private bool _isShowingStats;
    /// <summary>
    /// City points before the fight, and the start value of the slider tween. UpdateTierUI replaces
    /// it with the tier's lower cap when the tier changed.
    /// </summary>
    private long _dp = 0;
    private long _tierBeforeFight;

    public ParticleSystem[] progressParticles;
    public GameObject tierChangeFx;

    SliderTweener _progressSliderTweener = null;
    TextTweener _progressTextTweener = null;
    /// <summary>
    /// Handle of the progress sound; cleared by StopTweenSound so that stopping twice does nothing.
    /// </summary>
    PlaySoundResult _progressTweenerSound;

    private Machine cvcResultMachine;

    protected override void Start ()
    {
        // The labels are filled and UpdateUI runs before the machine is built, so the popup is
        // populated before the first state update.
        base.Start ();
        this.heroesAlive = 0;

        continueButton.onClick.AddListener (OnContinue);
        battleLogButton.onClick.AddListener (OnBattleLog);

        continueButton.text = Game.instance.text.GetText ("continue");
        battleLogButton.text = Game.instance.text.GetText ("pvp_battle_log");

        userTopText.text = Game.instance.text.GetText ("pvp_you");
        pointsEarned.text = Game.instance.text.GetText ("points_earned");
        cityPoints.text = Game.instance.text.GetText ("total_city_points");

        this.UpdateUI ();

        this.cvcResultMachine = new CvCResultMachine("CvCResultMachine", this);
        // The machine starts in Init, which hands over to Idle on its first update.
        this.cvcResultMachine.TransitionTo<Init>();
    }

    protected override void OnDestroy ()
    {
        continueButton.onClick.RemoveListener (OnContinue);
        battleLogButton.onClick.RemoveListener (OnBattleLog);
        // Stops the progress sound if the popup is destroyed while a tween is still playing.
        StopTweenSound ();

        base.OnDestroy ();
    }

    /// <summary>
    /// Events are read in order, and each AttackEvent takes the next hero slot. Their order must
    /// therefore match userHeroes, and there can be no more of them than slots. Example: results
    /// win, loss, win, win, loss give heroesAlive 3. On a player win, the title is the plain
    /// victory text and the points come from dpVictory.
    /// </summary>
    public void UpdateHeroVictories (CvcAttackResultEvent atkevt, long tierBeforeFight, long dpBeforeFight)
    {
        // Stored here for OnContinue and UpdateTierUI, which compare them with the post-fight
        // values.
        _dp = dpBeforeFight;
        _tierBeforeFight = tierBeforeFight;

        int heroIdx = 0;

        foreach (Dictionary<string, object> e in atkevt.events) {
            if (e != null) {
                string evt = e ["event"] as string;
                Dictionary<string, object> data = e ["data"] as Dictionary<string, object>;

                switch (evt) {
                case "AttackEvent":
                    bool isLoss = !((bool)data ["success"]);
                    if (isLoss) {
                        this.userHeroes [heroIdx].SetMaterial (desaturate);
                        this.userHeroesWinIcons [heroIdx].gameObject.SetActive (false);
                    } else {
                        heroesAlive++;
                        this.userHeroes[heroIdx].SetMaterial(null);
                        this.userHeroesWinIcons[heroIdx].gameObject.SetActive(true);
                    }
                    heroIdx++;
                    break;
                case "EndEvent":
                    bool isPlayerWin = ((long)data ["winner"] == 0); // 0: Player | 1: Opponent
                    long currentStreak = (long)data ["currentStreak"];

                    this.cityPointsCount.text = PvPManager._cvcInfo.totalCityDp.ToString ();

                    // Finds the city's building for the active domination and this user's member
                    // record in it, whose pvpResults drive the markers.
                    CvcBuilding building = Game.instance.user.City.cvc.SingleOrDefault(x => x.uid == PvPManager._cvcInfo.cvcData.uid);
                    CvcMember member = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);

                    // One marker is shown per stored result and the rest are hidden. With 2
                    // results and 5 markers, markers 0 and 1 load their images and markers 2 to 4
                    // are turned off.
                    for (int i = 0; i < member.pvpResults.Length; ++i) {
                        PvPHudControl.PvpResultType resultType = PvPHudControl.GetPvpResultType (member.pvpResults [i].ToString ());
                        string imagePath = PvPHudControl.GetPvpResultImage (resultType);

                        winMarkers [i].gameObject.SetActive (true);
                        winMarkers [i].LoadAsync (imagePath);
                    }

                    for (int i = member.pvpResults.Length; i < winMarkers.Length; ++i) {
                        winMarkers [i].gameObject.SetActive (false);
                    }

                    // Keeps the last row, in list order, whose winStreak is at most currentStreak,
                    // with row 0 as the fallback. With rows at 0, 3 and 5 and a streak of 4, the
                    // row at 3 is used.
                    CvcDominateMatchMakingData dominationData = Game.instance.data.cvcDominateMatchMakingData [0];
                    foreach (var row in Game.instance.data.cvcDominateMatchMakingData) {
                       if (currentStreak >= row.winStreak) {
                            dominationData = row;
                        }
                    }

                    if (isPlayerWin) {
                        this.fxPanel.gameObject.SetActive (true);
                        // A grand victory needs all five hero attacks to succeed.
                        if (this.heroesAlive == 5) {
                            this.pointsEarnedCount.text = dominationData.dpGrandvictory.ToString();
                            title.text = Game.instance.text.GetText("cvc_domination_grandvictory");
                            domIcon.LoadAsync ("banner_grandvictory_design");
                            this.victoryStars.gameObject.SetActive (true);
                        } else {
                            this.pointsEarnedCount.text = dominationData.dpVictory.ToString();
                            title.text = Game.instance.text.GetText ("cvc_domination_victory");
                            domIcon.LoadAsync ("banner_victory_design");
                        }
                        this.bannerGlow.LoadAsync ("banner_win_glow");
                        this.banner.LoadAsync ("banner_victory");

                        Game.instance.soundManager.PlaySound (eSoundId.eSFX_PvpVictory);

                    } else {
                        this.fxPanel.gameObject.SetActive(false);
                        if (this.heroesAlive == 0) {
                            // A crushing defeat takes its points from cvcConstants instead of the
                            // streak row, and hides the domination icon.
                            this.pointsEarnedCount.text = Game.instance.data.cvcConstants.cvcDominateCrushingdefeatDp.ToString();
                            title.text = Game.instance.text.GetText("cvc_domination_crushingdefeat");
                            banner.LoadAsync ("banner_defeat");
                            domIcon.gameObject.SetActive(false);
                        } else {
                            this.pointsEarnedCount.text = dominationData.dpDefeat.ToString();
                            title.text = Game.instance.text.GetText("cvc_domination_defeat");
                            banner.LoadAsync ("banner_loss");
                            domIcon.LoadAsync ("banner_loss_design");
                        }
                        bannerGlow.LoadAsync ("banner_lose_glow");
                        this.victoryStars.gameObject.SetActive(false);

                        Game.instance.soundManager.PlaySound (eSoundId.eSFX_PvpFailure);
                    }

                    this._isPlayerWinner = isPlayerWin;
                    break;
                }
            }
        }
    }

    public void SetBattleLog(List<PvPLogControl.PvPLogData> logDataList)
    {
        this._logDataList = logDataList;
    }

    void Update ()
    {
        // The machine is ticked only after it has started, which Start arranges.
        if(this.cvcResultMachine != null && this.cvcResultMachine.started) {
            this.cvcResultMachine.Update();
        }
    }

    private void UpdateUI()
    {
        this.SetPlayerInfo ();

        // Loads head images for the first five PvP team slots, matching the hero and win-icon
        // arrays filled later.
        for (int i = 0; i < 5; ++i) {
            this.userHeroes [i].LoadAsync (Game.instance.user.PvPTeam[i].hero.headTextureName);
        }

        // The streak is converted through its string form to a long before it is compared with
        // pvpMaxArena. When they are equal, Continue reads as completing the run.
        if(long.Parse(Game.instance.user.PvPStreak.ToString()) ==
            Game.instance.data.constants.pvpMaxArena) {
            continueButton.text = Game.instance.text.GetText ("complete_run");
        }
    }

    /// <summary>
    /// The slider covers the current tier from lastItemCap to currentItemCap, and both tweens run
    /// for 0.5 seconds. Example: caps 1000 and 2000, _dp 1200 and a total of 1500. The slider moves
    /// from 1200 to 1500, while the text counts from 200 to 500 and shows "/ 1000".
    /// </summary>
    private void UpdateTierUI() {
        if (PvPManager._cvcInfo.currentTier == PvPManager._cvcInfo.LAST_TIER) {
            this.tierImage.LoadAsync ("icon_tier_endless.$ns");
        } else {
            this.tierImage.LoadAsync("icon_tier" + PvPManager._cvcInfo.currentTier + ".$ns");
        }

        this.tierSlider.maxValue = PvPManager._cvcInfo.currentItemCap;
        this.tierSlider.minValue = PvPManager._cvcInfo.lastItemCap;
        this.tierSlider.value = PvPManager._cvcInfo.totalCityDp;

        if (PvPManager._cvcInfo.currentTier != this._tierBeforeFight) {
            this.tierChangeFx.SetActive (true);
            // After a tier change the tween starts from the new tier's lower cap, so the bar fills
            // from its left end instead of the old value.
            this._dp = PvPManager._cvcInfo.lastItemCap;

            Game.instance.soundManager.PlaySound (eSoundId.eSFX_AchievementUnlock);
        }

        _progressSliderTweener = new SliderTweener(tierSlider, _dp);
        _progressSliderTweener.TweenTo(PvPManager._cvcInfo.totalCityDp, 0.5, TweenerEasing.Linear, () =>
        {
            // Unity's overloaded null check skips the cleanup if the popup was destroyed before
            // the tween finished.
            if(this != null)
            {
                StopParticles();
                StopTweenSound ();
            }
        }, 0f);
				
        // This reads minValue, which is set above, so the text counts progress within the tier
        // rather than total points.
        var currentValue = (long)(_dp - tierSlider.minValue);
        _progressTextTweener = new TextTweener(tierTitle, currentValue);
        _progressTextTweener.formater = (double value) => {
            return string.Format("{0} <#B0B0B0>/ {1}", Utils.RealRound(value) , (tierSlider.maxValue - tierSlider.minValue));
        };
        _progressTextTweener.TweenTo((PvPManager._cvcInfo.totalCityDp - tierSlider.minValue), 0.5, TweenerEasing.Linear);

        this.StartParticles();
        this.StartTweenSound ();
    }

    public void StartParticles()
    {
        foreach (var particle in progressParticles)
        {
            particle.gameObject.SetActive(true);
            particle.Play();
        }
    }

    public void StopParticles()
    {
        foreach (var particle in progressParticles)
            particle.Stop();
    }

    public void StartTweenSound()
    {
        _progressTweenerSound = Game.instance.soundManager.PlaySound(eSoundId.eSFX_HeroXpTweener);
    }

    public void StopTweenSound()
    {
        if (_progressTweenerSound != null)
        {
            // Stops the playing sound variation and clears the handle, so a second call does
            // nothing.
            _progressTweenerSound.ActingVariation.Stop();
            _progressTweenerSound = null;
        }
    }

    /// <summary>
    /// A name for which IsAsianLanguage is true goes into the legacy UI Text field and the
    /// TextMeshPro field is cleared. The reverse happens for other names, so only one of each pair
    /// shows text.
    /// </summary>
    void SetPlayerInfo() {
        if (Game.instance.IsAsianLanguage(Game.instance.user.Name)) {
            this.userName.text = string.Empty;
            this.asianFallbackUserName.text = Game.instance.user.Name;
        } else {
            this.userName.text = Game.instance.user.Name;
            this.asianFallbackUserName.text = string.Empty;
        }

        if (Game.instance.IsAsianLanguage(Game.instance.user.City.name)) {
            this.userCityName.text = string.Empty;
            this.asianFallbackUserCityName.text = Game.instance.user.City.name;
        } else {
            this.userCityName.text = Game.instance.user.City.name;
            this.asianFallbackUserCityName.text = string.Empty;
        }

        this.userLevel.text = Game.instance.user.Level.ToString();

        // The shield icon comes from the season rank, not from the player level shown above.
        long rank = Game.instance.user.AchievementStats.pvpSeasonRank.value;
        this.userShield.LoadAsync (Game.instance.data.GetLevelIconName (rank));
    }

    private void OnContinue()
    {
        // The stats view is shown only if points changed since the fight. If _dp already equals
        // totalCityDp, the first press goes straight to exit. Closing happens on the next Update,
        // through the Idle state.
        if (!this._isShowingStats && this._dp != PvPManager._cvcInfo.totalCityDp) {
            this._isShowingStats = true;

            this.versusPanel.gameObject.SetActive (false);
            this.statsPanel.gameObject.SetActive (true);
            attemptsLeftPanel.gameObject.SetActive (false);
            battleLogButton.gameObject.SetActive (false);

            this.UpdateTierUI ();
        } else {
            this._isExiting = true;
        }
    }

    private void OnBattleLog()
    {
        // Ignored while the popup animation is playing.
        if (anim.isPlaying)
            return;

        var control = Clone(pvpResultLogsPrefab);

        foreach (PvPLogControl.PvPLogData logData in _logDataList)
        {
            // Changes the type on the same log objects held in _logDataList, not on copies.
            logData.type = PvPLogControl.Type.Result;
            control.AddLog(logData);
        }

        control.onReplay += OnReplay;

        WindowManager.instance.SetPopupWindow(control);
    }

    /// <summary>
    /// Removes itself before handling, so one response opens at most one detail view. Responses
    /// with an empty id are ignored.
    /// </summary>
    private void OnUserInfoEvent(object sender, NetworkEventDispatcher.EventArgs e) {
        // Prevent from multiple calls
        Game.instance.serverEventDispatcher.RemoveListener<GetUserInfoEvent>(OnUserInfoEvent);

        GetUserInfoEvent evt = e.evt as GetUserInfoEvent;
        if(!string.IsNullOrEmpty (evt.id)) {
            var member = new WorldMember ();
            member.id = evt.id;
            member.UpdateFrom (evt.data);

            ViewDetail viewDetail = Game.instance.views.ViewCreate<ViewDetail> ();
            viewDetail.shopkeeper = member;
            viewDetail.ViewShow ();
        }
    }

    private void OnInfo() {
        // Ignored while the popup animation is playing, like OnBattleLog.
        if (anim.isPlaying) {
            return;
        }

        PvPRankingsControl control = Clone (pvpRankingsPrefab, true);
        WindowManager.instance.SetPopupWindow (control);
    }

    private void OnExit()
    {
        WindowManager.instance.RemovePopupWindow (null);
    }

    private void OnReplay() {
        // The replay flag is set before closing so that Idle stops the machine instead of moving
        // to ExitResult, which would call OnExit a second time.
        this._replayFight = true;
        this.OnExit ();

        Utils.Fire (onReplay);
    }

    /// <summary>
    /// Holds the popup, so that its states can read the popup's private flags and call OnExit.
    /// </summary>
    public class CvCResultMachine : Machine {
        public CvCResultMachine(string name, CvCDomResultPopupControl context) : base(name) {
            this.context = context;
        }

        public CvCDomResultPopupControl context { get; private set; }
    }

    public class CvCResultState : State {
        public CvCDomResultPopupControl context {
            // Works only when the state runs inside a CvCResultMachine; otherwise the cast gives
            // null.
            get { return (Machine as CvCResultMachine).context; }
        }
    }

    private class Init : CvCResultState {
        protected override State.Result Update() {
            return this.TransitionTo<Idle>();
        }
    }

    private class Idle : CvCResultState {
        protected override State.Result Update () {
            // A replay takes precedence over exit when both flags are set.
            if (this.context._replayFight) {
                return Result.Stop;
            } else if (this.context._isExiting) {
                return this.TransitionTo<ExitResult>();
            }
            return Result.Continue;
        }
    }

    private class ExitResult : CvCResultState {
        protected override State.Result Update() {
            return Result.Stop;
        }

        /// <summary>
        /// The popup is closed from TransitionOut rather than Update, so OnExit runs when the
        /// machine leaves this state.
        /// </summary>
        protected override void TransitionOut(State next) {
            this.context.OnExit();
            base.TransitionOut (next);
        }
    }
}
}
