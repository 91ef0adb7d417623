using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// Progress toward the next arena league bag (data: RewardData, the bag won): wins counted out
	/// of the wins a bag needs, and the bag's image. Shown inside the league reward popup.
	/// </summary>
	public class PvPRewardProgressControl : ObjectControl {
		public class RewardData {
			public string rewardUid;

			public RewardData(string rewardUid) {
				this.rewardUid = rewardUid;
			}
		}

		public ImageLoader rewardImage;
		public TextMeshProUGUI rewardName;
		public Slider progress;
		public TextMeshProUGUI progressText;

		/// <summary>
		/// Wins toward the current bag; a bag just won (counter back at 0 with bags won) shows
		/// full.
		/// </summary>
		public static long GetWins(out long needed) {
			needed = System.Math.Max(1, Game.instance.data.Constants.pvpArenaBagWins);
			long bag = (long)Game.instance.user.PvPBag;
			if (bag == 0 && (long)Game.instance.user.PvPBagsWon > 0) {
				return needed;
			}
			return System.Math.Min(bag, needed);
		}

		protected override void OnUpdateUI() {
			RewardData reward = data as RewardData;
			if (reward == null) {
				return;
			}

			rewardImage.LoadAsync(string.Format("icon_{0}", reward.rewardUid));
			rewardName.text = Game.instance.text.GetItemNameByUid(reward.rewardUid);

			long needed;
			long wins = GetWins(out needed);
			progress.minValue = 0;
			progress.maxValue = needed;
			progress.value = wins;
			progressText.text = string.Format("{0}/{1}", wins, needed);
		}
	}
}
