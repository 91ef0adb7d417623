using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The user's bulk order. Offered (Visit): the order with its rewards, to accept or postpone
	/// (BulkVisitorControl); once answered the window closes. Running (Wait) and finished (Ack):
	/// its three requirements (BulkTavernObjectiveControl, delivered one by one), the time left,
	/// and, when finished, the collect button (CompleteBulk).
	/// </summary>
	public class BulkControl : Control {
		public TextMeshProUGUI titleText;
		public TextMeshProUGUI timerText;
		public ButtonController exitButton;
		public ButtonController collectButton;
		public RectTransform visitorContent;
		public BulkVisitorControl visitorPrefab;
		public RectTransform objectivesContent;
		public BulkTavernObjectiveControl objectivePrefab;

		private BulkVisitorControl _visitorControl;
		private readonly List<BulkTavernObjectiveControl> _objectives = new List<BulkTavernObjectiveControl>();
		private Bulk.State _shownState = Bulk.State.None;

		private Bulk bulk {
			get { return Game.instance.user.Bulk; }
		}

		protected override void Start() {
			base.Start();
			exitButton.onClick.AddListener(OnExit);
			collectButton.onClick.AddListener(OnCollect);
			collectButton.text = Game.instance.text.GetText("collect");
			if (bulk == null) {
				// No order to show.
				OnExit();
				return;
			}
			bulk.state.onChange += OnBulkChange;
			bulk.uid.onChange += OnBulkChange;
			bulk.item1.onChange += OnBulkChange;
			bulk.item2.onChange += OnBulkChange;
			bulk.item3.onChange += OnBulkChange;
			Show();
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			exitButton.onClick.RemoveListener(OnExit);
			collectButton.onClick.RemoveListener(OnCollect);
			if (Game.instance != null && Game.instance.user != null && bulk != null) {
				bulk.state.onChange -= OnBulkChange;
				bulk.uid.onChange -= OnBulkChange;
				bulk.item1.onChange -= OnBulkChange;
				bulk.item2.onChange -= OnBulkChange;
				bulk.item3.onChange -= OnBulkChange;
			}
		}

		private void OnBulkChange(object sender, CallbackArg e) {
			// An offer answered (accepted or postponed) ends this window.
			if (_shownState == Bulk.State.Visit && bulk.currentState != Bulk.State.Visit) {
				OnExit();
				return;
			}
			Show();
		}

		private void Show() {
			Bulk.State state = bulk.currentState;
			_shownState = state;
			BulkData data = string.IsNullOrEmpty((string)bulk.uid) ? null : bulk.data;
			titleText.text = data != null ? Game.instance.text.GetText("bulk_" + data.family, true) : string.Empty;

			bool offered = state == Bulk.State.Visit;
			visitorContent.gameObject.SetActive(offered && data != null);
			objectivesContent.gameObject.SetActive(!offered && data != null);
			collectButton.gameObject.SetActive(state == Bulk.State.Ack);

			if (data == null) {
				return;
			}

			if (offered) {
				if (_visitorControl == null) {
					_visitorControl = Control.Clone<BulkVisitorControl>(visitorPrefab, false);
					_visitorControl.SetParent(visitorContent);
				}
				_visitorControl.data = null;
				_visitorControl.data = bulk;
			} else {
				for (int i = 0; i < 3 && i < data.requirements.Count; i++) {
					if (i >= _objectives.Count) {
						BulkTavernObjectiveControl objective = Control.Clone<BulkTavernObjectiveControl>(objectivePrefab, false);
						objective.SetParent(objectivesContent);
						_objectives.Add(objective);
					}
					BulkTavernObjectiveControl.ItemInfo info = new BulkTavernObjectiveControl.ItemInfo();
					info.bulk = bulk;
					info.index = i + 1;
					_objectives[i].data = info;
				}
			}
			UpdateTimer();
		}

		private void UpdateTimer() {
			System.TimeSpan left = bulk.localCompleteAt.value - System.DateTime.Now;
			bool running = bulk.currentState == Bulk.State.Wait && left.TotalSeconds > 0;
			timerText.gameObject.SetActive(running);
			if (running) {
				timerText.text = left.FormatTimeSpan(true);
			}
		}

		private void Update() {
			if (_shownState == Bulk.State.Wait) {
				UpdateTimer();
			}
		}

		/// <summary>
		/// Ends a finished order: the rewards of the delivered requirements are given.
		/// </summary>
		private void OnCollect() {
			if (bulk.currentState != Bulk.State.Ack) {
				return;
			}
			Game.instance.ServerSend("command", "CompleteBulk", "retry", false);
			OnExit();
		}

		private void OnExit() {
			ViewBulk view = Game.instance.views.GetView<ViewBulk>();
			if (view != null) {
				view.ViewClose();
			} else {
				WindowManager.instance.RemoveCurrentFullScreenWindow();
			}
		}
	}
}
