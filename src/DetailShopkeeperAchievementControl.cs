/*
 * Shows a single achievement entry with its name, stars, progress bar, description and gem reward,
 * and lets the player claim the reward. OnUpdateUI reads the Info held in data. If unclaimed
 * rewards remain, it shows the first one as finished and shows the claim button. Otherwise it
 * compares the user's stat with the current achievement and shows either progress or a completed
 * state. OnClaim sends a ClaimReward command. When the server responds, OnRewardClaimed removes
 * that entry and redraws the entry, which brings up the next unclaimed reward or the current
 * progress.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Bellanor
{
	public class DetailShopkeeperAchievementControl : SelectableObjectControl
	{
		public Image star1;
		public Image star2;
		public Image star3;
		public Image star4;
		public Image star5;
		public Image background;
		public Sprite enabledStar;
		public Sprite disabledStar;
		public RectTransform rewardPanel;
		public Material saturation;
		public Material completedAchievementMat;
		public Material defaultAchievementMat;
		public TMPro.TextMeshProUGUI achievementName;
		public Slider achievementProgress;
		public TMPro.TextMeshProUGUI achievementProgressText;
		public TMPro.TextMeshProUGUI gemsReward;
		public Image gemsIcon;
		public TMPro.TextMeshProUGUI achievementDescription;
		public ButtonController claimButton;
		/// <summary>
		/// Created in Initialize and set to null in Shutdown, so a late server response must check
		/// it before unsubscribing.
		/// </summary>
		ServerCommand _command;

		/// <summary>
		/// The unclaimed list is stored by reference, so the RemoveAt calls in OnRewardClaimed also
		/// shrink the caller's list.
		/// </summary>
		public class Info
		{
			public AchievementData achievementData;
			public List<AchievementData> unclaimedAchievements;

			public Info (AchievementData achievementData, List<AchievementData> unclaimedAchievements)
			{
				this.achievementData = achievementData;
				this.unclaimedAchievements = unclaimedAchievements;
			}
		}

		/// <summary>
		/// Both accessors require data to be an Info; any other value makes the cast yield null and
		/// the access throw.
		/// </summary>
		AchievementData achievementData {
			get { return (data as Info).achievementData; }
		}

		List<AchievementData> unclaimedRewards {
			get { return (data as Info).unclaimedAchievements; }
		}

		/// <summary>
		/// Levels start at 1 but the family list starts at 0, so level n's predecessor is at index
		/// n-2; level 3 reads index 1. Level 1 has no predecessor.
		/// </summary>
		AchievementData GetPreviousAchievement (AchievementData aData)
		{
			if (aData.level > 1)
				return Game.instance.data.AchievementFamilies [aData.family] [Convert.ToInt32 (aData.level - 2)];

			return null;
		}

		protected override void Initialize ()
		{
			base.Initialize();
			_command = new ServerCommand ();
			claimButton.onClick.AddListener (OnClaim);
		}

		protected override void Shutdown ()
		{
			base.Shutdown();
			_command = null;
			claimButton.onClick.RemoveListener (OnClaim);
		}

		string GetName (AchievementData achData)
		{
			return Game.instance.text.GetAchievementsText (achData);
		}

		string GetDescription (AchievementData achData)
		{
			return Game.instance.text.GetAchievementsDescription (achData);
		}

		protected override void OnUpdateUI ()
		{
			gemsIcon.gameObject.SetActive (true);
			rewardPanel.gameObject.SetActive (true);
			background.material = defaultAchievementMat;
			if (unclaimedRewards.Count > 0) {
				claimButton.gameObject.SetActive (true);
				AchievementData unclaimedData = unclaimedRewards [0];
				AchievementData previousData = GetPreviousAchievement (unclaimedData);
				achievementName.text = Utils.FormatTitle (GetName (unclaimedData));
				// Lights one star fewer than the level, so level 3 lights stars 1 and 2.
				ActivateStars (unclaimedData.level - 1);
				achievementProgress.minValue = 0;
				// The bar covers only this level's span: with thresholds 100 and 250, level 2's
				// bar runs from 0 to 150.
				achievementProgress.maxValue = previousData == null ? unclaimedData.threshold : unclaimedData.threshold - previousData.threshold;
				achievementProgress.value = achievementProgress.maxValue;
				// An unclaimed reward is already earned, so the bar is full and the text reads
				// max/max.
				achievementProgressText.text = string.Format ("{0}/{1}", Utils.FormatNumber(achievementProgress.maxValue), Utils.FormatNumber(achievementProgress.maxValue)); 
				achievementDescription.text = string.Format (GetDescription (unclaimedData), string.Format ("{0}",Utils.FormatNumber (achievementProgress.maxValue))); 
				// The reward string is split on commas and field 1 is shown as the gem count.
				gemsReward.text = Utils.FormatNumber (Convert.ToInt32 (unclaimedData.reward.Split (',') [1]));
				return;
			}
			if (achievementData != null) {
				claimButton.gameObject.SetActive (false);
				achievementName.text = Utils.FormatTitle (GetName (achievementData));
				AchievementData previousData = GetPreviousAchievement (achievementData);
				achievementProgress.minValue = 0;
				achievementProgress.maxValue = previousData == null ? achievementData.threshold : achievementData.threshold - previousData.threshold;
				// The stat is a running total for the family; subtracting the previous threshold
				// places it inside this level's span.
				long value = Game.instance.user.AchievementStats.GetValue (achievementData.family);
				achievementProgress.value = previousData == null ? value : value - previousData.threshold;
				// Reaching the threshold with nothing left to claim shows the finished state: five
				// stars, a completed label and no reward.
				if (value >= achievementData.threshold) {
					ActivateStars (5);
					achievementProgressText.text = string.Empty;	
					achievementDescription.text = string.Format ("{0}", Game.instance.text.GetText ("completed", true)); 
					background.material = completedAchievementMat;
					gemsReward.text = string.Empty;
					gemsIcon.gameObject.SetActive (false);
					rewardPanel.gameObject.SetActive (false);
					return;
				}
				ActivateStars (achievementData.level - 1);
				achievementProgressText.text = string.Format ("{0}/{1}", Utils.FormatNumber(achievementProgress.value), Utils.FormatNumber(achievementProgress.maxValue)); 
				achievementDescription.text = string.Format (GetDescription (achievementData), string.Format ("{0}",Utils.FormatNumber (achievementProgress.maxValue))); 

				gemsReward.text = Utils.FormatNumber (Convert.ToInt32 (achievementData.reward.Split (',') [1]));

			}

		}

		private void ActivateStars(long numberToActivate)
		{
			foreach (var keyValuePair in stars) {
				// Stars numbered above the count are dimmed: 0 dims all of them, 5 lights all of
				// them.
				if (keyValuePair.Key > numberToActivate) {
					keyValuePair.Value.sprite = disabledStar;
				} else {
					keyValuePair.Value.sprite = enabledStar;
				}
			}
		}

		IEnumerable<KeyValuePair<long, Image>> stars
		{
			get {
				yield return new KeyValuePair<long, Image>(1, star1);
				yield return new KeyValuePair<long, Image>(2, star2);
				yield return new KeyValuePair<long, Image>(3, star3);
				yield return new KeyValuePair<long, Image>(4, star4);
				yield return new KeyValuePair<long, Image>(5, star5);
			}
		}

		void OnClaim ()
		{
			if (unclaimedRewards.Count > 0) {
				// Stays disabled until the response arrives, so the same uid is not sent twice.
				claimButton.interactable = false;
				_command.onServerResponseEvent += OnRewardClaimed;
				_command.Send (
					"command", "ClaimReward",
					"uid", unclaimedRewards[0].uid
				);
				// The effect's gem amount is parsed from the label that OnUpdateUI filled.
				Game.instance.fxManager.GemsFxToGemsTarget(int.Parse(gemsReward.text), gemsIcon.transform.position, WindowManager.instance.stacksManager.fullscreenStack.baseCanvas.worldCamera);
			}
		}

		void OnRewardClaimed ()
		{
			if (_command != null) {
				// Unsubscribes so that each send triggers this handler only once.
				_command.onServerResponseEvent -= OnRewardClaimed;
			}
			claimButton.interactable = true;
			// If data was cleared while waiting for the response, the list is left unchanged.
			if (data == null)
				return;

			unclaimedRewards.RemoveAt(0);
			UpdateUI ();
		}
	}
}
