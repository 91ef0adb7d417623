/*
 * Drives the PvP rankings popup, which has two tabs: the player's own rank and the full rank
 * table. Start fills the static labels from localized text, wires the tab toggles and buttons,
 * then calls UpdateUI once. UpdateUI derives a rank index from the player's honor, loads the
 * matching icons and the progress toward the next rank, lists reward tiers by win count, and adds
 * one list row per eight ranks. Exit restores the HUD's forced settings and rankings display only
 * inside the PvP layout.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Bellanor
{
    public class PvPRankingsControl : Control
    {
        #region Variables
        public TextMeshProUGUI title;
        public TextMeshProUGUI playerHonorTitle;
        public TextMeshProUGUI playerHonor;
        public ButtonToggleController myRankTab;
        public ButtonToggleController allRanksTab;
        public RectTransform myRankPanel;
        public RectTransform allRanksPanel;
        public ButtonController exitButton;
        /**    
         * My Rank panel
         */
        public TextMeshProUGUI classTitleRankText;
        public ImageLoader rankImage;
        public TextMeshProUGUI rank;
        public TextMeshProUGUI myRankName;
        public TextMeshProUGUI streakRewardsText;
        public TextMeshProUGUI[] rewards;
        public TextMeshProUGUI[] rewardsReq;
        public TextMeshProUGUI leagueRewardText;
        public ImageLoader leagueRewardImage;
        public TextMeshProUGUI resetHonorText;
        public ButtonController infoButton;
        /**
         * All Ranks panel
         */
        public ListView listView;
        public PvpSeasonControl pvpSeasonPrefab;

        private System.DateTime _nextReset;
        private string _resetFormat;
        private string _endFormat;
        #endregion

        #region My Rank panel
        public ImageLoader currentClassImage;
        public ImageLoader nextClassImage;
        public TextMeshProUGUI progressText;
        public TextMeshProUGUI classText;
        public TextMeshProUGUI nextClassText;
        public Slider classProgressSlider;
        public GameObject leaderboardBotPanel;
        public GameObject allRanksBotPanel;
        #endregion

        #region All Ranks panel
        public TextMeshProUGUI classTitleText;
        public TextMeshProUGUI rewardTitleText;
        public TextMeshProUGUI honorText;
        public TextMeshProUGUI myNameText;
        public TextMeshProUGUI myRankText;
        public TextMeshProUGUI myRankTitleText;
        public ButtonController prizesButton;
        #endregion

        #region MonoBehaviour
        protected override void Start()
        {
            base.Start();

            title.text = Game.instance.text.GetText("pvp_banner_title");

            myRankTab.text = Game.instance.text.GetText("cvc_rewards_leaderboards");
            playerHonorTitle.text = Game.instance.text.GetText("current_honor");
            playerHonor.text = Game.instance.user.PvPElo.ToString();
            allRanksTab.text = Game.instance.text.GetText("class");

            streakRewardsText.text = Game.instance.text.GetText("pvp_streak_rewards");
            leagueRewardText.text = Game.instance.text.GetText("pvp_league_reward");

            // Any moment in a month gives midnight UTC on the 1st of the following month; in
            // December, AddMonths rolls over to January of the next year.
            _nextReset = new System.DateTime(
                System.DateTime.UtcNow.Year,
                System.DateTime.UtcNow.Month,
                1, 0, 0, 0, System.DateTimeKind.Utc).AddMonths(1);
            // The tag string passed as the second argument keeps its own {0}, so the result is
            // still a format string waiting for a value.
            _resetFormat = string.Format(Game.instance.text.GetText("pvp_honor_reset"), Game.instance.data.constants.pvpSeasonResetElo, "<sprite=0> <font=\"Trans800 SDF\" material=Trans800 Gold Outline DarkBlue>{0}");

            // Same approach: the result keeps a {0} slot wrapped in sprite and font tags.
            _endFormat = string.Format(Game.instance.text.GetText("season_end_time"), "<sprite=0> <font=\"Trans800 SDF\" material=Trans800 Gold Outline Black Underlay>{0}</font>");

            classTitleRankText.text = Game.instance.data.GetText("class");
            classTitleText.text = Game.instance.data.GetText("class");
            prizesButton.text = Game.instance.data.GetText("prizes");
            myNameText.text = Game.instance.user.Name;
            myRankTitleText.text = Game.instance.data.GetText("cvc_rewards_yourrank");
            rewardTitleText.text = Game.instance.data.GetText("reward");

            // Both tabs call UpdateVisibility on toggle, and it reads each tab's own state.
            myRankTab.onToggled += UpdateVisibility;
            allRanksTab.onToggled += UpdateVisibility;

            exitButton.onClick.AddListener(OnExit);
            infoButton.onClick.AddListener(OnInfo);
            prizesButton.onClick.AddListener(OnPrizes);

            // Cleared while this popup is open; OnExit sets it back only when a LayoutPvP is
            // active.
            Game.instance.playerHud.forceShowSettingsAndRankings = false;

            UpdateUI();
        }

        protected override void OnDestroy()
        {
            myRankTab.onToggled -= UpdateVisibility;
            allRanksTab.onToggled -= UpdateVisibility;
            exitButton.onClick.RemoveListener(OnExit);
            infoButton.onClick.RemoveListener(OnInfo);

            base.OnDestroy();
        }
        #endregion
        #region Methods
        private void UpdateUI()
        {
            // userRank is a zero-based index into pvpEloLevels; displayed rank numbers and icon
            // names add 1 to it.
            int userRank = Game.instance.user.GetPvpRankByElo(Game.instance.user.PvPElo);
            int userClass = Mathf.FloorToInt((userRank) / 8f);
            PvPEloLevelData pvPEloLevelData = Game.instance.data.pvpEloLevels[userRank];

            // my rank panel
            string rankString = string.Format("icon_rank{0}.$ns", userRank + 1);
            rankImage.LoadAsync(rankString);
            rank.text = (userRank + 1).ToString();
            myRankName.text = Utils.FormatTitle(Game.instance.text.GetItemNameByUid(pvPEloLevelData.league));
            leagueRewardImage.LoadAsync(pvPEloLevelData.bag);

            // all ranks panel
            string rank3Dstring = string.Format("icon_rank{0}.$ns", userRank + 1);
            currentClassImage.LoadAsync(rank3Dstring);
            classText.text = (userRank + 1).ToString();
            honorText.text = Game.instance.user.PvPElo.ToString();
            // Guards the next-level lookup; on the last level there is nothing to progress toward,
            // so the next icon and the slider are hidden.
            if (userRank + 1 < Game.instance.data.pvpEloLevels.Count)
            {
                PvPEloLevelData nextLevelData = Game.instance.data.pvpEloLevels[userRank + 1];

                progressText.text = Game.instance.user.PvPElo + "/" + nextLevelData.elo;

                string nextRank3Dstring = string.Format("icon_rank{0}.$ns", userRank + 2);
                nextClassImage.LoadAsync(nextRank3Dstring);
                nextClassText.text = (userRank + 2).ToString();

                // The slider spans the current level's elo to the next level's; with 1000 and 1200
                // and an honor of 1100, it sits halfway.
                classProgressSlider.maxValue = (float)nextLevelData.elo;
                classProgressSlider.minValue = (float)pvPEloLevelData.elo;
                classProgressSlider.value = Game.instance.user.PvPElo;
            }
            else
            {
                nextClassImage.gameObject.SetActive(false);
                classProgressSlider.gameObject.SetActive(false);
            }

            int nRewardIndex = 0;
            int highestReward = 0;
            // Runs up to pvpMaxArena inclusive; coinLevel is one-based, so 1 is subtracted to
            // index pvpCoinLevels.
            for (int i = 0; i <= Game.instance.data.constants.pvpMaxArena; ++i)
            {
                int winReward = (int)Game.instance.data.pvpCoinLevels[(pvPEloLevelData.coinLevel - 1)].GetCoinReward(i);
                // Only strict increases fill a slot, so each slot marks the win count where the
                // reward first rises. Rewards of 10, 10, 20, 20, 30 for 0 to 4 wins give 10 at 0+,
                // 20 at 2+ and 30 at 4. The arrays need one slot per increase.
                if (winReward > highestReward)
                {
                    highestReward = winReward;
                    rewards[nRewardIndex].text = winReward.ToString();
                    // The third slot, index 2, gets no plus sign.
                    rewardsReq[nRewardIndex].text = i + (nRewardIndex == 2 ? string.Empty : "+") + " " + Game.instance.text.GetText("pvp_streak_rewards_wins");
                    ++nRewardIndex;
                }
            }

            // One list row per eight ranks, rounded up; 20 ranks make 3 rows, and each row
            // receives its index.
            double numberOfRows = ((double)Game.instance.data.pvpEloLevels.Count) / 8.0d;
            int roundedRows = (int)System.Math.Ceiling(numberOfRows);
            for (int i = 0; i < roundedRows; ++i)
            {
                listView.AddItem(i);
            }
        }

        private void OnInfo()
        {
            // Opens the season info prefab as a popup window.
            PvpSeasonControl control = Control.Clone(pvpSeasonPrefab);

            WindowManager.instance.SetPopupWindow(control);
        }

        private void OnExit()
        {
            // Reverses the change made in Start, but only when a LayoutPvP exists; the popup
            // closes either way.
            if (Game.instance.views.GetLayout<LayoutPvP>() != null)
            {
                Game.instance.playerHud.forceShowSettingsAndRankings = true;
            }

            WindowManager.instance.RemovePopupWindow();
        }

        private void OnPrizes()
        {
            PvpSeasonRewardsControl control = Control.Clone(WindowManager.instance.PopupsControls.pvpSeasonRewardsPrefab);

            WindowManager.instance.SetPopupWindow(control);
        }

        private void UpdateVisibility()
        {
            // Each panel and its bottom bar follow their own tab's toggle state, so what shows
            // depends only on what the two toggles report.
            myRankPanel.gameObject.SetActive(myRankTab.isToggled);
            leaderboardBotPanel.SetActive(myRankTab.isToggled);
            allRanksBotPanel.SetActive(allRanksTab.isToggled);
            allRanksPanel.gameObject.SetActive(allRanksTab.isToggled);
        }

        private void Update()
        {
        }
        #endregion
    }
}
