/*
 * Shows the PvP season reward table as a popup in one of two modes, chosen by isClaiming, which
 * must be set before Start runs. In claiming mode a claim button sends a server command and closes
 * the popup when the response arrives; otherwise a countdown to the monthly reset is redrawn every
 * frame. Start fills the list view with one row per reward entry after the first. When the player
 * has a positive rank, it looks up the matching entry and clones one item control per non-empty
 * reward into myRewardsHolder. OnDestroy detaches the listeners and clears content.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor
{
	public class PvpSeasonRewardsControl : Control
	{
        public TextMeshProUGUI title;
		public ButtonController exitButton;

		public RectTransform content;
		public PvpSeasonRewardControl rewardPrefab;
		public PvpSeasonRewardItemControl rewardItemPrefab;

        public TextMeshProUGUI myRank;
		public TextMeshProUGUI rankText;

		public ButtonController claimButton;
        public ListView listView;

        public TextMeshProUGUI seasonEndText;
        /// <summary>
        /// First day of next month at 00:00 UTC; set only when not claiming.
        /// </summary>
        private DateTime _nextReset;
        /// <summary>
        /// Already formatted once, with a literal "{0}" left in its markup for Update to fill with
        /// the time left.
        /// </summary>
        private string _resetFormat;
		private string _endFormat;




		public Transform myRewardsHolder;

        /// <summary>
        /// Read only in Start and Update, so changing it later does not switch the mode.
        /// </summary>
        public bool isClaiming;

        private ServerCommand _command = new ServerCommand();

		protected override void Start()
        {
            base.Start();

            if (isClaiming)
            {
                seasonEndText.gameObject.SetActive(false);
                claimButton.gameObject.SetActive(true);
                claimButton.onClick.AddListener(OnClaimPrizes);

                claimButton.text = Game.instance.text.GetText("claim");
            }
            else
            {
                // calculate time until pvp reset, which is the beginning of next month
                // at 0 utc, aka july is the date between s2 and s3, s3 and s4 etc
                _nextReset = new DateTime(
                    DateTime.UtcNow.Year,
                    DateTime.UtcNow.Month,
                    1,
                    0, 0, 0,
                    DateTimeKind.Utc
                ).AddMonths(1);

                // set end text
                _resetFormat = string.Format(
                    Game.instance.text.GetText("pvp_honor_reset"),
                    Game.instance.data.constants.pvpSeasonResetElo,
                    "<sprite=0> <font=\"Trans800 SDF\" material=Trans800 Gold Outline DarkBlue>{0}"
                );

                _endFormat = string.Format(
                    Game.instance.text.GetText("season_end_time"),
                    "<sprite=0> <font=\"Trans800 SDF\" material=Trans800 Gold Outline Black Underlay>{0}</font>"
                );
            }


            exitButton.onClick.AddListener(OnExit);
			title.text = Game.instance.text.GetText("season_reward_title");
			rankText.text = Game.instance.text.GetText("cvc_rewards_yourrank");



            // Each row gets the rank of the entry before it as its lower bound, starting from 0:
            // ranks 1, 10, 100 after index 0 give rows (0,1), (1,10), (10,100).
            int bottomRank = 0;
            //skip 0 index, bc that is your rewards
			for (int i = 1; i < Game.instance.data.pvPSeasonRewards2.Count; i++)
            {

                listView.AddItem(new PvpSeasonRewardControl.RewardData(bottomRank, Game.instance.data.pvPSeasonRewards2[i]));
                bottomRank = Game.instance.data.pvPSeasonRewards2[i].rank;
            }

            // Claiming uses the rank stored for the finished season; otherwise it uses the live
            // current rank.
            int rank = (isClaiming ? (int)(long)Game.instance.user.AchievementStats.pvpSeasonRank : Game.instance.user.currentPvPRank);

            if (rank > 0)
            {
                myRank.text = rank.ToString();
                var reward = GetRewardForRank(rank);

                if (reward == null)
                {
                    // No entry covers this rank, so nothing can be claimed.
                    claimButton.interactable = false;
                }
                else
                {
                    List<string> rewards = new List<string>();
                    // Gems are added only when positive, encoded as "gems,N" like the other reward
                    // strings.
                    if (reward.gems > 0)
                    {
                        rewards.Add("gems," + reward.gems);
                    }

                    rewards.Add(reward.reward1);
                    rewards.Add(reward.reward2);
                    rewards.Add(reward.reward3);
                    rewards.Add(reward.reward4);
                    rewards.Add(reward.iconName);

                    for (int i = 0; i < rewards.Count; i++)
                    {
                        // Unused reward slots are null or empty and produce no item.
                        if (rewards[i] == null) { continue; }
                        if (rewards[i].Equals(string.Empty)) { continue; }

                        PvpSeasonRewardItemControl item = Clone(rewardItemPrefab);
                        item.transform.SetParent(myRewardsHolder);
                        item.transform.localScale = Vector3.one;
                        item.data = new PvpSeasonRewardItemControl.Info(PvpSeasonRewardControl.ParseReward(rewards[i]));
                    }
                }
            }
            else
            {
                myRank.text = Game.instance.data.GetText("no") + " " + Game.instance.data.GetText("rank");
            }
        }

		/// <summary>
		/// Returns the first entry, in list order, whose rank is at least the given rank: with
		/// entry ranks 1, 10, 100, rank 7 gets the 10 entry. Returns null if the rank is above
		/// every entry.
		/// </summary>
		public PvPSeasonRewards2 GetRewardForRank(int rank)
		{

			PvPSeasonRewards2 temp = null;
			foreach (PvPSeasonRewards2 reward in Game.instance.data.pvPSeasonRewards2)
			{

				if (rank > reward.rank)
					continue;

				// we've found the closest reward now set it as the current reward
				temp = reward;
				break;
			}

			return temp;
		}


        private void Update()
        {
            if (!isClaiming)
            {
                // Above the reset Elo threshold the reset message is shown instead of the plain
                // end message; both count down to _nextReset.
                seasonEndText.text = string.Format((
                     Game.instance.user.PvPElo >= Game.instance.data.Constants.pvpSeasonResetElo
                     ? _resetFormat
                     : _endFormat
                ), Utils.FormatTimeSpan(_nextReset - DateTime.UtcNow));
            }
        }

        void OnClaimPrizes()
        {
            // The response handler is added right after sending, and on response the popup closes.
            _command.Send("command", "PvpClaimLeaderboardPrizes");
            _command.onServerResponseEvent += OnRewardClaimedResponse;
        }


        void OnRewardClaimedResponse()
        {
            OnExit();
        }

        protected override void OnDestroy()
        {
            exitButton.onClick.RemoveListener(OnExit);
            claimButton.onClick.RemoveListener(OnClaimPrizes);
            _command.onServerResponseEvent -= OnRewardClaimedResponse;

            // Destroys the objects under content when the popup goes away.
            Utils.DestroyChildren(content);
            base.OnDestroy();
        }

        public void OnExit()
        {
            WindowManager.instance.RemovePopupWindow(this);
        }


	}
}
