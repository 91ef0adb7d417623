using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The roulette screen over the user's Roulette: spins left, the time to the next free spin,
	/// the streak rewards reached and to come, and the spin button. A spin sends SpinRoulette; the
	/// wheel (RouletteObjControl) turns to the slot drawn from the roulette seed, the server's
	/// reply applies the reward and the new seed. When the wheel stops, the reward flies from its
	/// slot to the spins counter and is announced.
	/// </summary>
	public class RouletteControl : Control {
		public TextMeshProUGUI titleText;
		public TextMeshProUGUI spinsText;
		public TextMeshProUGUI nextSpinText;
		public TextMeshProUGUI streakText;
		public TextMeshProUGUI rewardText;
		public ButtonController spinButton;
		public ButtonController exitButton;
		public RectTransform streaksContent;
		public RouletteStreakItemControl streakItemPrefab;

		public RouletteObjControl rouletteObjControl { get; set; }
		public Camera worldCamera { get; set; }
		public Canvas canvas { get; set; }

		private readonly List<RouletteStreakItemControl> _streakItems = new List<RouletteStreakItemControl>();
		private readonly ServerCommand _command = new ServerCommand();
		private List<RouletteItemData> _items;
		private RouletteItemData _pendingReward;
		private bool _spinning;

		private Roulette roulette {
			get { return Game.instance.user.Roulette; }
		}

		protected override void Start() {
			base.Start();

			spinButton.onClick.AddListener(OnSpin);
			exitButton.onClick.AddListener(OnExit);
			titleText.text = Game.instance.text.GetText("roulette_title", true);
			spinButton.text = Game.instance.text.GetText("roulette_spin", true);

			// The spins counter is where won rewards fly to.
			FxTarget target = spinsText.GetComponent<FxTarget>();
			if (target == null) {
				spinsText.gameObject.AddComponent<FxTarget>().SetTargetName(FxTarget.ROULETTE_SPIN_TARGET_NAME);
			}

			roulette.onChange += OnRouletteChange;
			roulette.Spins.onChange += OnSpinsChange;
			roulette.RewardedSpins.onChange += OnSpinsChange;

			RefreshWheel();
			UpdateUI();
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			spinButton.onClick.RemoveListener(OnSpin);
			exitButton.onClick.RemoveListener(OnExit);
			if (Game.instance != null && Game.instance.user != null && roulette != null) {
				roulette.onChange -= OnRouletteChange;
				roulette.Spins.onChange -= OnSpinsChange;
				roulette.RewardedSpins.onChange -= OnSpinsChange;
			}
			_command.ClearCallbacks();
		}

		/// <summary>
		/// The wheel shows the items of the current seed; it is not redrawn while spinning.
		/// </summary>
		private void RefreshWheel() {
			if (_spinning) {
				return;
			}
			_items = new List<RouletteItemData>(roulette.Items);
			if (rouletteObjControl != null) {
				rouletteObjControl.SetItems(_items);
			}
		}

		public void UpdateUI() {
			long spins = roulette.TotalSpins;
			spinsText.text = spins.ToString();
			streakText.text = ((long)roulette.Streak).ToString();
			spinButton.interactable = spins > 0 && !_spinning && !_command.isInCall;

			TimeSpan next = roulette.LocalNextAt.value - DateTime.Now;
			nextSpinText.gameObject.SetActive(next.TotalSeconds > 0);
			if (next.TotalSeconds > 0) {
				nextSpinText.text = next.FormatTimeSpan(true);
			}

			UpdateStreaks();
		}

		/// <summary>
		/// One tile per streak reward: those reached, then the next one with an arrow.
		/// </summary>
		private void UpdateStreaks() {
			List<RouletteStreakData> streaks = Game.instance.data.rouletteStreaks;
			int count = Math.Min(streaks.Count, roulette.streaksAt + 1);
			while (_streakItems.Count > count) {
				Control.Destroy(_streakItems[_streakItems.Count - 1]);
				_streakItems.RemoveAt(_streakItems.Count - 1);
			}
			for (int i = 0; i < count; i++) {
				if (i >= _streakItems.Count) {
					RouletteStreakItemControl item = Control.Clone<RouletteStreakItemControl>(streakItemPrefab, true);
					item.SetParent(streaksContent);
					_streakItems.Add(item);
				}
				_streakItems[i].useArrow = i == roulette.streaksAt;
				_streakItems[i].streak = streaks[i];
			}
		}

		/// <summary>
		/// The slot the next spin stops on: a weighted draw (uniform when the items carry no
		/// weight) from a generator seeded with the roulette seed, which the server draws too,
		/// over the items in their data order; the result is that item's slot on the shuffled
		/// wheel.
		/// </summary>
		public static int DrawResult(List<RouletteItemData> items, long seed) {
			if (items == null || items.Count == 0) {
				return -1;
			}
			List<RouletteItemData> ordered = new List<RouletteItemData>(items);
			ordered.Sort((a, b) => a.order.CompareTo(b.order));
			PRNG prng = new PRNG(seed);
			long total = 0;
			foreach (RouletteItemData item in ordered) {
				total += Math.Max(0, item.weight);
			}
			if (total <= 0) {
				return items.IndexOf(ordered[(int)prng.nextRange(0, ordered.Count - 1)]);
			}
			long pick = prng.nextRange(0, total - 1);
			for (int i = 0; i < ordered.Count; i++) {
				pick -= Math.Max(0, ordered[i].weight);
				if (pick < 0) {
					return items.IndexOf(ordered[i]);
				}
			}
			return items.IndexOf(ordered[ordered.Count - 1]);
		}

		public void OnSpin() {
			if (_spinning || _command.isInCall) {
				return;
			}
			if (roulette.TotalSpins <= 0) {
				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("roulette_no_spins", true), InfoPanel.MessageType.Error);
				return;
			}

			RefreshWheel();
			int index = DrawResult(_items, (long)roulette.Seed);
			if (index < 0) {
				return;
			}

			_spinning = true;
			_pendingReward = _items[index];
			rewardText.text = string.Empty;
			_command.Send("command", "SpinRoulette");

			if (rouletteObjControl == null || !rouletteObjControl.Spin(index, OnWheelStopped)) {
				OnWheelStopped(index);
			}
			UpdateUI();
		}

		private void OnWheelStopped(int index) {
			_spinning = false;
			RouletteItemData reward = _pendingReward;
			_pendingReward = null;

			if (reward != null) {
				rewardText.text = GetRewardText(reward);
				Sprite sprite = rouletteObjControl != null ? rouletteObjControl.GetSlotSprite(index) : null;
				if (sprite != null && worldCamera != null && canvas != null) {
					Game.instance.fxManager.RouletteFxToRouletteUI((int)Math.Min(10, Math.Max(1, reward.quantity)), sprite, rouletteObjControl.GetSlotPosition(index), worldCamera, canvas, null);
				}
				Game.instance.infoPanel.PushMessage(rewardText.text, InfoPanel.MessageType.Info);
			}

			RefreshWheel();
			UpdateUI();
		}

		public static string GetRewardText(RouletteItemData reward) {
			switch (reward.type) {
				case RouletteLevelData.Item.Type.Gems:
					return string.Format("{0} {1}", Utils.FormatNumber(reward.quantity, ','), Game.instance.text.GetText("roulette_gems"));
				case RouletteLevelData.Item.Type.Gold:
					return string.Format("{0} {1}", Utils.FormatNumber(reward.quantity, ','), Game.instance.text.GetText("roulette_gold"));
				case RouletteLevelData.Item.Type.Spin:
					return string.Format("{0} {1}", reward.quantity, Game.instance.text.GetText("roulette_spins"));
				default:
					return string.Format("{0} x{1}", Utils.FormatTitle(Game.instance.text.GetItemNameByUid(reward.uid), false), reward.quantity);
			}
		}

		private void OnRouletteChange() {
			RefreshWheel();
			UpdateUI();
		}

		private void OnSpinsChange(object sender, CallbackArg e) {
			UpdateUI();
		}

		private void Update() {
			// The next free spin counts down.
			if (nextSpinText.gameObject.activeSelf) {
				TimeSpan next = roulette.LocalNextAt.value - DateTime.Now;
				nextSpinText.text = next.TotalSeconds > 0 ? next.FormatTimeSpan(true) : string.Empty;
			}
		}

		/// <summary>
		/// Back to where the roulette was opened from.
		/// </summary>
		private void OnExit() {
			if (_spinning) {
				return;
			}
			ViewLayout layout = Game.instance.views.previousLayout;
			if (layout is LayoutCity) {
				Game.instance.gameMachine.TransitionTo<StateCity>();
			} else if (layout is LayoutTavern) {
				Game.instance.gameMachine.TransitionTo<StateTavern>();
			} else {
				Game.instance.gameMachine.TransitionTo<StateWorkshop>();
			}
		}
	}
}
