/*
 * Popup that reports either a season end or a single honor change, depending on the runtime type
 * of its data. A season end shows the final elo with its rank icon and keeps the button that opens
 * the rankings. An honor change shows the signed delta and the win and loss counts, and hides the
 * rank icon and the view button. Continue and close both remove the popup, and on destruction the
 * control unhooks its buttons and runs the rank-up check.
 */
using Bellanor;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Bellanor
{
    public class PvpHonorChangedControl : ObjectControl
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI description;
        public TextMeshProUGUI amountText;
        public TextMeshProUGUI bottomText;
        public ImageLoader rankIcon;
        public RectTransform infoContent;
        public ButtonController infoButton;
        public ButtonController continueButton;
        public ButtonController viewButton;
        public ButtonController closeButton;
        public PvPRankingsControl pvpRankingsPrefab;
        public TooltipControl tooltipPrefab;

        /// <summary>
        /// Null unless data is a PvpEloChangeEvent; OnUpdateUI tests the two event properties in
        /// turn.
        /// </summary>
        public PvpEloChangeEvent changeEvent
        {
            get
            {
                return this.data as PvpEloChangeEvent;
            }
        }

		public PvpSeasonEndEvent seasonEndEvent
		{
			get
			{
				return this.data as PvpSeasonEndEvent;
			}
		}

        protected override void Start()
        {
            base.Start();

            this.infoButton.onClick.AddListener(OnInfo);
            this.continueButton.onClick.AddListener(OnContinue);
            this.closeButton.onClick.AddListener(OnContinue);
            this.viewButton.onClick.AddListener(OnViewRanks);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.infoButton.onClick.RemoveListener(OnInfo);
            this.continueButton.onClick.RemoveListener(OnContinue);
            this.closeButton.onClick.RemoveListener(OnContinue);
            this.viewButton.onClick.RemoveListener(OnViewRanks);
            // Runs the rank-up check whenever the popup is destroyed, whichever button closed it.
            this.OnExit();
        }

        protected override void OnUpdateUI()
        {
            // The season-end branch is tested first, so it wins if data satisfies both casts.
            if (this.seasonEndEvent != null)
            {
                this.title.text = Game.instance.text.GetText("honor_reset_title");
                this.description.text = Game.instance.text.GetText("honor_reset_description");
                this.viewButton.text = Game.instance.text.GetText("view_ranks");
                this.bottomText.text = string.Empty;
                this.infoButton.gameObject.SetActive(false);

                // The rank index is zero-based, hence the + 1 in the icon name.
                var rank = Game.instance.user.GetPvpRankByElo(this.seasonEndEvent.elo);

                this.amountText.text = this.seasonEndEvent.elo.ToString();
                this.rankIcon.LoadAsync(string.Format("icon_rank{0}.$ns", rank + 1));
            }
            else if (this.changeEvent != null)
            {
                // Only a positive delta gets an explicit "+ " prefix; a negative value already
                // carries its minus sign, and zero shows as 0.
                this.amountText.text = string.Format("{0}{1}", this.changeEvent.delta > 0 ? "+ " : string.Empty, this.changeEvent.delta);
                this.title.text = Game.instance.text.GetText("honor_change_title");    
                // A zero delta leaves the description blank.
                this.description.text = this.changeEvent.delta > 0 ? Game.instance.text.GetText("honor_gained") : this.changeEvent.delta < 0 ? Game.instance.text.GetText("honor_lost") : string.Empty;    
        
                this.bottomText.text = string.Format("{0} {1} / {2} {3}", this.changeEvent.wins, Game.instance.text.GetText("pvp_streak_rewards_wins"), this.changeEvent.losses, Game.instance.text.GetText("losses"));            
                this.viewButton.gameObject.SetActive(false);

                this.rankIcon.gameObject.SetActive(false);
            }
        }

        private void OnContinue()
        {
            WindowManager.instance.RemovePopupWindow(this);
        }

        private void OnViewRanks()
        {
            var ranking = Clone<PvPRankingsControl>(pvpRankingsPrefab);


            WindowManager.instance.SetPopupWindow(ranking);
        }

        private void OnInfo()
        {
            var tooltip = Clone<TooltipControl>(tooltipPrefab);
            tooltip.Init(this.infoContent, Game.instance.text.GetText("honor_on_defense"));
        }

        private void OnExit()
        {
            if (this.changeEvent != null)
            {
                var newRank = Game.instance.user.GetPvpRankByElo(this.changeEvent.elo);
                // The rank before the change is recovered from the new elo minus the delta, e.g.
                // elo 1250 with delta +50 gives 1200.
                var prevRank = Game.instance.user.GetPvpRankByElo(this.changeEvent.elo - this.changeEvent.delta);

                // Only a promotion opens the new-rank popup; a drop or the same rank does nothing.
                if (newRank > prevRank)
                {
                    // The new rank also serves as the index into the elo level table.
                    var levelData = Game.instance.data.pvpEloLevels[Convert.ToInt32(newRank)];

                    PopupUtils.PvpNewRankPopup(levelData);    
                }
            }
        }
    }
}
