/*
 * Fills a hero-screen banner when it is attached. The top title depends on the hero screen mode.
 * In leader or follower selection, a quest panel shows a prompt and a recommended power, taken
 * from adventure data or else from PvE info. Callers must set mode, advData, pveInfo and isBoss
 * before Attach runs, because Attach reads them once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
	public class HeroBannerControl : Control
	{
		public TextMeshProUGUI topText;

		public RectTransform questPanel;
		public TextMeshProUGUI questTitle;
		public TextMeshProUGUI questRecommendedPowerTitle;
		public TextMeshProUGUI questRecommendedPower;

		public HeroControl.Mode mode { get; set; }
		public AdventureData advData { get; set; }
		public PveInfo pveInfo { get; set; }
		public bool isBoss { get; set; }

		//==========================================
		//
		//==========================================
		public override void Attach()
		{
			base.Attach();

			// Only the hero list and PvP selector modes get the localized heroes title; every
			// other mode starts blank, and TeamRedeploy replaces the blank below.
			topText.text = mode == HeroControl.Mode.eViewHeroes || mode == HeroControl.Mode.PvPSelector ? Utils.FormatTitle(Game.instance.text.GetText("heroes")) : string.Empty;
			
			// selector
			if (mode == HeroControl.Mode.LeaderSelector || mode == HeroControl.Mode.FollowerSelector)
			{
				questPanel.gameObject.SetActive(true);
				questTitle.text = Game.instance.text.GetText(mode == HeroControl.Mode.LeaderSelector ? "choose_leader" : "choose_follower");
				questRecommendedPowerTitle.text = string.Format("{0}:", Game.instance.text.GetText("quest_recommanded"));

				// advData wins when both sources are set; when neither is set, the power text
				// keeps whatever it already held.
				if (advData != null)
				{
					double recommendedPower = 1;
					AdventureStatus adventure = Game.instance.user.FindAdventureStatusByUid(advData.uid);
					// Example: a score of 2 with an exponent of 1.5 gives about 2.83, times 100 is
					// about 283, times the adventure's difficulty multiplier (1 when the user has
					// no status for it), then rounded to a nice number before formatting.
					recommendedPower = Quest.GetAdventureScore(advData);
					recommendedPower = Math.Pow(recommendedPower, Game.instance.data.Constants.questDifficultyPower);
					recommendedPower *= 100f;
					recommendedPower *= adventure != null ? adventure.GetDifficultyMultiplier(isBoss) : 1f;
					recommendedPower = Utils.roundToNiceNumber(recommendedPower);
					questRecommendedPower.text = Utils.FormatNumber(recommendedPower);
				}
				else if (pveInfo != null)
				{
					questRecommendedPower.text = Utils.FormatNumber(pveInfo.recommendedPower);
				}
			}
			else
			{
				if (mode == HeroControl.Mode.TeamRedeploy)
				{
					topText.text = Game.instance.text.GetText("choose_team");
				}

				questPanel.gameObject.SetActive(false);
			}
		}
	}
}
