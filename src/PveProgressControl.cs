using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The city PvE progress after a party's return (data: Info): the items the city has
	/// gathered (plus the party's, when it is a prediction) against the tier caps, the tier
	/// reached and the next cap. Continue closes the view.
	/// </summary>
	public class PveProgressControl : ObjectControl {
		public class Info {
			public long itemsGathered;
			public bool isPrediction;

			public Info(long itemsGathered, bool isPrediction) {
				this.itemsGathered = itemsGathered;
				this.isPrediction = isPrediction;
			}
		}

		public TextMeshProUGUI titleText;
		public TextMeshProUGUI gatheredText;
		public TextMeshProUGUI tierText;
		public TextMeshProUGUI nextCapText;
		public Slider progress;
		public ButtonController continueButton;

		protected override void Start() {
			base.Start();
			continueButton.onClick.AddListener(OnContinue);
			continueButton.text = Game.instance.text.GetText("continue");
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			continueButton.onClick.RemoveListener(OnContinue);
		}

		/// <summary>
		/// The tier (1-based, 0 before the first cap) an item total reaches.
		/// </summary>
		public static int GetTier(long items) {
			int tier = 0;
			foreach (PveLevelData level in Game.instance.data.pveLevels) {
				if (items >= level.cap) {
					tier++;
				}
			}
			return tier;
		}

		protected override void OnUpdateUI() {
			Info info = data as Info;
			if (info == null) {
				return;
			}

			long cityItems = (long)Game.instance.user.City.pveItem;
			long total = info.isPrediction ? cityItems + info.itemsGathered : cityItems;
			int tier = GetTier(total);
			List<PveLevelData> levels = Game.instance.data.pveLevels;

			titleText.text = Game.instance.text.GetText(info.isPrediction ? "pve_progress_prediction" : "pve_progress", true);
			gatheredText.text = string.Format("+{0}", Utils.FormatNumber(info.itemsGathered, ','));
			tierText.text = tier.ToString();

			long previousCap = tier > 0 && tier <= levels.Count ? levels[tier - 1].cap : 0;
			if (tier < levels.Count) {
				long nextCap = levels[tier].cap;
				nextCapText.text = string.Format("{0}/{1}", Utils.FormatNumber(total, ','), Utils.FormatNumber(nextCap, ','));
				progress.minValue = previousCap;
				progress.maxValue = nextCap;
				progress.value = total;
			} else {
				nextCapText.text = Utils.FormatNumber(total, ',');
				progress.minValue = 0;
				progress.maxValue = 1;
				progress.value = 1;
			}
		}

		private void OnContinue() {
			ViewPveProgress view = Game.instance.views.GetView<ViewPveProgress>();
			if (view != null) {
				view.ViewClose();
			} else {
				WindowManager.instance.RemoveCurrentFullScreenWindow();
			}
		}
	}
}
