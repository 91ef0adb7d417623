/*
 * Builds one tier card of the PvP ladder, where data is a tier index and each tier covers eight
 * consecutive entries of the elo level table. OnUpdateUI fills the header, the required elo and
 * the reward bag from the tier's first level. It then rebuilds one rank row per level and makes
 * the user's current rank glow. Only the last tier shows a countdown to the start of next month in
 * UTC, which Update redraws every frame from the format and target time that OnUpdateUI stores.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Bellanor;
using UnityEngine.Events;

using TMPro;

namespace Bellanor
{
	public class PvPTierRankControl : SelectableObjectControl
	{
        public TextMeshProUGUI title;
		public ImageLoader tierImage;
		public TextMeshProUGUI tierRequiredElo;
        public RectTransform tierRanksContent;
		public ImageLoader tierRewardImage;
		public TextMeshProUGUI tierRewardText;
		public RectTransform resetHonorContent;
		public TextMeshProUGUI resetHonorText;
		public PvPRankControl pvpRankPrefab;

		public Image backgroundImage;
		public Color[] tierBackgroundColors;

        private List<PvPRankControl> _tierRanks = new List<PvPRankControl>();
		private DateTime _nextReset;
		private string _resetFormat;

		/// <summary>
		/// Casts data straight to int, so data must hold a boxed int; tier 0 is shown as class 1.
		/// </summary>
		private int tier
		{
			get
			{
				return (int)data;
			
			}
		}

		protected override void OnUpdateUI()
		{
			// Index of this tier's first level, e.g. tier 2 starts at level 16; the required elo
			// and the reward bag both come from that level.
			var rankInit = tier * 8;
				
            this.title.text = string.Format(Game.instance.text.GetText("pvp_tier_class_title", true), tier + 1);
			this.tierImage.LoadAsync(string.Format("icon_division{0}", tier + 1));
			this.tierRequiredElo.text = string.Format("{0}+", Game.instance.data.pvpEloLevels[rankInit].elo);

			this.tierRewardText.text = Game.instance.text.GetText("pvp_tier_reward", true);
			this.tierRewardImage.LoadAsync(Game.instance.data.pvpEloLevels[rankInit].bag);

			backgroundImage.color = tierBackgroundColors[tier];

			// (Count - 1) / 8 is the index of the last tier, so with 40 levels this matches tier 4;
			// only that tier shows the honor reset countdown.
			if (tier == Mathf.Floor((Game.instance.data.pvpEloLevels.Count - 1) / 8))
			{
				// if is last tier

				resetHonorContent.gameObject.SetActive(true);

				// Start of the next month in UTC, e.g. any day in March gives 1 April 00:00.
				this._nextReset = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(1);
                // The localized text is resolved once with the reset elo, and the nested {0}
                // inside the rich-text tags is left for Update to fill with the remaining time.
                this._resetFormat = string.Format(Game.instance.text.GetText("pvp_honor_reset"), Game.instance.data.constants.pvpSeasonResetElo, "<sprite=0> <font=\"Trans800 SDF\" material=Trans800 Gold Outline DarkBlue>{0}");
			}
			else
			{
				resetHonorContent.gameObject.SetActive(false);
			}
				
			_tierRanks.Clear();

            // Rows are rebuilt from scratch on each refresh, so the old children and the tracked
            // list are cleared first.
            Utils.DestroyChildren(this.tierRanksContent);

			// Stops after eight rows or at the end of the table, so a shorter last tier gets fewer
			// rows.
			for(int i = rankInit; i < rankInit + 8 && i < Game.instance.data.pvpEloLevels.Count; i++)
			{
				var rank = Clone<PvPRankControl>(pvpRankPrefab);
				rank.SetParent(tierRanksContent);
				rank.rank.text = (i + 1).ToString();
				rank.rankImage.LoadAsync(string.Format("icon_rank{0}.$ns", (i + 1)));
				// Only the row whose zero-based level index equals the rank of the user's elo
				// glows.
				rank.glow.enabled = i == Game.instance.user.GetPvpRankByElo(Game.instance.user.PvPElo);

				_tierRanks.Add(rank);
			}
		}

		private void Update()
		{
			// This uses the same last-tier test as OnUpdateUI, and _resetFormat and _nextReset are
			// set only in that branch, so OnUpdateUI must have run first.
			if (tier == Mathf.Floor((Game.instance.data.pvpEloLevels.Count - 1) / 8))
			{
                this.resetHonorText.text = string.Format(this._resetFormat, Utils.FormatTimeSpan(this._nextReset - DateTime.UtcNow));
			}
		}
	}
}
