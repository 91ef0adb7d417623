using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The achievements screen: one row per visible achievement family (the next level to reach,
	/// or the last one when the family is done), families with rewards to claim first. Rows are
	/// DetailShopkeeperAchievementControl, which claim (ClaimReward). The list follows the user's
	/// achievements; exit closes the view.
	/// </summary>
	public class AchievementsControl : Control {
		public TextMeshProUGUI titleText;
		public ButtonController exitButton;
		public ListView listView;

		protected override void Start() {
			base.Start();
			titleText.text = Game.instance.text.GetText("shopkeeper_achievements", true);
			exitButton.onClick.AddListener(OnExit);
			Game.instance.user.Achievements.onChange += OnAchievementsChange;
			Game.instance.user.Achievements.onChildChange += OnAchievementsChange;
			RefreshItems();
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			exitButton.onClick.RemoveListener(OnExit);
			if (Game.instance != null && Game.instance.user != null) {
				Game.instance.user.Achievements.onChange -= OnAchievementsChange;
				Game.instance.user.Achievements.onChildChange -= OnAchievementsChange;
			}
		}

		private void OnAchievementsChange(object sender, CallbackArg e) {
			RefreshItems();
		}

		/// <summary>
		/// The rows to show, in order.
		/// </summary>
		public static List<DetailShopkeeperAchievementControl.Info> BuildInfos() {
			Dictionary<string, List<AchievementData>> unclaimed = new Dictionary<string, List<AchievementData>>();
			Dictionary<string, AchievementData> top = new Dictionary<string, AchievementData>();
			foreach (Achievement achievement in Game.instance.user.Achievements) {
				AchievementData data = achievement.data;
				AchievementData best;
				if (!top.TryGetValue(data.family, out best) || data.level > best.level) {
					top[data.family] = data;
				}
				if (!data.hidden && !achievement.claimed) {
					Utils.AddValueToList(unclaimed, data.family, data);
				}
			}

			List<DetailShopkeeperAchievementControl.Info> infos = new List<DetailShopkeeperAchievementControl.Info>();
			foreach (KeyValuePair<string, List<AchievementData>> family in Game.instance.data.AchievementFamilies) {
				AchievementData shown;
				AchievementData reached;
				if (top.TryGetValue(family.Key, out reached)) {
					if (reached.hidden) {
						continue;
					}
					// Levels start at 1, so the level reached is the index of the next one.
					shown = reached.level < family.Value.Count ? family.Value[Convert.ToInt32(reached.level)] : reached;
				} else {
					shown = family.Value[0];
					if (shown.hidden) {
						continue;
					}
				}
				List<AchievementData> claims;
				if (!unclaimed.TryGetValue(family.Key, out claims)) {
					claims = new List<AchievementData>();
				}
				infos.Add(new DetailShopkeeperAchievementControl.Info(shown, claims));
			}

			// Rewards to claim first, then the nearest threshold not reached, then the reached ones.
			return infos.OrderByDescending(x => x.unclaimedAchievements.Count)
				.ThenBy(x => {
					long gap = x.achievementData.threshold - Game.instance.user.AchievementStats.GetValue(x.achievementData.family);
					return gap <= 0 ? long.MaxValue : gap;
				})
				.ToList();
		}

		public void RefreshItems() {
			listView.DeleteAll();
			foreach (DetailShopkeeperAchievementControl.Info info in BuildInfos()) {
				listView.AddItem(info);
			}
		}

		private void OnExit() {
			ViewAchievements view = Game.instance.views.GetView<ViewAchievements>();
			if (view != null) {
				view.ViewClose();
			} else {
				WindowManager.instance.RemoveCurrentFullScreenWindow();
			}
		}
	}
}
