/*
 * Popup announcing a season reward, with the gem amount, a localized place line built from the
 * reward's rank and a button that opens the full season rewards list. The data must be a
 * PvPSeasonRewards, and the place text key is formed from its rank, e.g. rank 2 looks up
 * season_reward_2.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
    public class PvpSeasonRewardPopupControl : ObjectControl
    {
        public TextMeshProUGUI amountText;
        public TextMeshProUGUI rankingText;
        public ButtonController infoButton;

        private PvPSeasonRewards reward
        {
            get
            {
                return this.data as PvPSeasonRewards;
            }
        }

        protected override void Start()
        {
            base.Start();

            this.infoButton.onClick.AddListener(OnInfo);
        }

        protected override void OnDestroy()
        {
            this.infoButton.onClick.RemoveListener(OnInfo);
            base.OnDestroy();
        }

        protected override void OnUpdateUI()
        {
            this.amountText.text = string.Format("x{0}", reward.gems);
            this.rankingText.text = string.Format(Game.instance.text.GetText("place_reward"), Game.instance.text.GetText(string.Format("season_reward_{0}", reward.rank)));
        }

        private void OnInfo()
        {
            var rewards = Clone<PvpSeasonRewardsControl>(WindowManager.instance.PopupsControls.pvpSeasonRewardsPrefab);
            WindowManager.instance.SetPopupWindow(rewards);
        }
    }
}
