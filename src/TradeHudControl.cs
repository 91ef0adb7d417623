/*
 * Shows the user's gold and gems as comma-grouped numbers and redraws both whenever either
 * currency fires onChange. The exit button closes the trade view if there is one. Start subscribes
 * to the button and to both currencies. OnDestroy removes those handlers but skips the currency
 * ones once the game or its user is gone.
 */
using UnityEngine;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The trade house HUD: the player's gold and gems, and the way out (closes the trade view).
	/// </summary>
	public class TradeHudControl : Control {
		public TextMeshProUGUI goldText;
		public TextMeshProUGUI gemsText;
		public ButtonController exitButton;

		protected override void Start() {
			base.Start();
			exitButton.onClick.AddListener(OnExit);
			Game.instance.user.Gold.onChange += OnCurrencyChange;
			Game.instance.user.Gems.onChange += OnCurrencyChange;
			UpdateUI();
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			exitButton.onClick.RemoveListener(OnExit);
			if (Game.instance != null && Game.instance.user != null) {
				Game.instance.user.Gold.onChange -= OnCurrencyChange;
				Game.instance.user.Gems.onChange -= OnCurrencyChange;
			}
		}

		private void OnCurrencyChange(object sender, CallbackArg e) {
			UpdateUI();
		}

		public void UpdateUI() {
			goldText.text = Utils.FormatNumber((long)Game.instance.user.Gold, ',');
			gemsText.text = Utils.FormatNumber((long)Game.instance.user.Gems, ',');
		}

		private void OnExit() {
			ViewTrade view = Game.instance.views.GetView<ViewTrade>();
			if (view != null) {
				view.ViewClose();
			}
		}
	}
}
