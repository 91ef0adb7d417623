/*
 * Renders one roulette streak tile from a RouletteStreakData value. Setting streak stores the
 * value and redraws immediately. The redraw picks one of two icon slots by streak type. Icons and
 * reward text are tinted white when the user's current roulette streak has reached the tile's
 * threshold or the arrow flag is set, and transparent otherwise. It then loads the type's icon and
 * fills the reward label. A null streak hides the arrow and both icons and clears both labels.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Bellanor
{
	public class RouletteStreakItemControl : Control
	{
		public Image arrowNext;
		public ImageLoader streakReward;
		public ImageLoader streakCenteredReward;
		public TextMeshProUGUI streakRewardText;
		public TextMeshProUGUI streakRequirement;
		public Color transparent;
		public Material desaturate;

		/// <summary>
		/// Read only inside UpdateUI, so changing it has no visible effect until streak is assigned
		/// again; set it before streak.
		/// </summary>
		public bool useArrow
		{
            get;
            set;
        }
        /// <summary>
        /// Every assignment, even of the same object, triggers a full redraw.
        /// </summary>
        public RouletteStreakData streak {
			get { return _streak; }
			set {
				_streak = value;
				UpdateUI();
			}
		}

		/// <summary>
		/// A per-instance copy of desaturate, made on the first redraw, so tinting it leaves the
		/// shared material asset unchanged.
		/// </summary>
		private Material _desaturate;
		private RouletteStreakData _streak;

		protected override void OnDestroy()
		{
			base.OnDestroy();

			_desaturate = null;
		}

		private void UpdateUI()
		{
			if (_desaturate == null)
			{
				_desaturate = Instantiate(desaturate) as Material;
				_desaturate.color = transparent;
			}

			if (streak != null)
			{
				arrowNext.gameObject.SetActive(useArrow);
				// Gems, gold and spin rewards use the icon slot paired with a value label; every
				// other type falls to the centered slot.
				streakReward.gameObject.SetActive(streak.streakType == RouletteStreakData.StreakType.GemsAdd || streak.streakType == RouletteStreakData.StreakType.GoldMultiplier || streak.streakType == RouletteStreakData.StreakType.SpinQuantity);
				// activeSelf ignores the tile's own state, so exactly one icon is enabled even
				// on a hidden tile.
				streakCenteredReward.gameObject.SetActive(!streakReward.gameObject.activeSelf);

				// For example, a user streak of 12 against a tile requiring 10 shows white icons
				// and the label "10". A streak of 8 leaves the tile transparent and the
				// requirement label blank, unless useArrow forces the reached look.
				if (Game.instance.user.Roulette.Streak >= streak.streak || useArrow)
				{
					// Both slots are tinted whichever one is active, so a reused tile that changes
					// type keeps a consistent tint.
					streakReward.SetColor(Color.white);
					streakReward.GetComponent<Image>().color = Color.white;
					streakCenteredReward.SetColor(Color.white);
					streakCenteredReward.GetComponent<Image>().color = Color.white;

					streakRewardText.color = Color.white;
					streakRequirement.text = Utils.FormatNumber(streak.streak, ',');
				}
				else
				{
					streakReward.SetColor(transparent);
					streakReward.GetComponent<Image>().color = transparent;
					streakCenteredReward.SetColor(transparent);
					streakCenteredReward.GetComponent<Image>().color = transparent;

					streakRewardText.color = transparent;
					streakRequirement.text = string.Empty;
				}

				switch (streak.streakType)
				{
					case RouletteStreakData.StreakType.GemsAdd:
						streakReward.LoadAsync("icon_gem");
						streakRewardText.text = string.Format("+{0}", Utils.FormatNumber(streak.add, ','));
						break;

					case RouletteStreakData.StreakType.GoldMultiplier:
						streakReward.LoadAsync("icon_coin");
						// mult is a multiplier shown as a percent bonus: 1.25 gives (1.25 - 1) *
						// 100 = 25, rounded and shown as "+25%".
						streakRewardText.text = string.Format("+{0}%", Utils.FormatNumber(Utils.RealRound((streak.mult - 1f) * 100f), ','));
						break;

					case RouletteStreakData.StreakType.ItemQuality:
						streakCenteredReward.LoadAsync("icon_item_quality");
						streakRewardText.text = string.Empty;
						break;

					case RouletteStreakData.StreakType.ItemQuantity:
						streakCenteredReward.LoadAsync("icon_item_quantity");
						streakRewardText.text = string.Empty;
						break;

					case RouletteStreakData.StreakType.SiQuantity:
						streakCenteredReward.LoadAsync("icon_si_quantity");
						streakRewardText.text = string.Empty;
						break;

					case RouletteStreakData.StreakType.SpinQuantity:
						streakReward.LoadAsync("icon_free_spin");
						// Spin tiles show the count from max, with no plus sign.
						streakRewardText.text = string.Format("{0}", Utils.FormatNumber(streak.max, ','));
						break;
					case RouletteStreakData.StreakType.KeyQuantity:
						streakCenteredReward.LoadAsync("icon_key_quantity");
						streakRewardText.text = string.Empty;
						break;
				}
			}
			else
			{
				arrowNext.gameObject.SetActive(false);
				streakReward.gameObject.SetActive(false);
				streakCenteredReward.gameObject.SetActive(false);

				streakRewardText.text = string.Empty;
				streakRequirement.text = string.Empty;
			}
		}
	}
}
