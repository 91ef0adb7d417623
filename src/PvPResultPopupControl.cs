/*
 * Turns a finished solo arena fight into its result screen. UpdateHeroVictories walks the fight's
 * events once: each AttackEvent marks the next hero slot as won or lost, and the EndEvent sets the
 * winner and the new streak. The method then sets the title, banner, effects, sound, lives and
 * streak text. SetBattleLog stores the log entries and shows the battle log button only when there
 * are entries. That button opens a log popup; a replay from there closes this popup and raises
 * onReplay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The result of a solo arena fight: victory or defeat, which of the player's heroes won
	/// their duel, the lives and the win streak before and after, the battle log (with replay) and
	/// continue. The fight's last event (EndEvent) holds the winner and the new streak.
	/// </summary>
	public class PvPResultPopupControl : Control {
		public TextMeshProUGUI title;
		public ImageLoader banner;
		public RectTransform fxPanel;
		public ImageLoader[] userHeroes;
		public Image[] userHeroesWinIcons;
		public TextMeshProUGUI livesText;
		public TextMeshProUGUI streakText;
		public ButtonController battleLogButton;
		public ButtonController continueButton;
		public Material desaturate;
		public PvPResultLogsControl pvpResultLogsPrefab;

		public event Action onReplay;

		private List<PvPLogControl.PvPLogData> _logDataList = new List<PvPLogControl.PvPLogData>();
		private bool _isPlayerWinner;
		private int _heroesWon;
		private long _livesBefore;
		private long _streakBefore;
		private long _streak;

		protected override void Start() {
			base.Start();
			continueButton.onClick.AddListener(OnContinue);
			battleLogButton.onClick.AddListener(OnBattleLog);
			continueButton.text = Game.instance.text.GetText("continue");
			battleLogButton.text = Game.instance.text.GetText("pvp_battle_log");
			// Start may run after SetBattleLog has already filled the list, so the button's
			// visibility is worked out again here.
			battleLogButton.gameObject.SetActive(_logDataList != null && _logDataList.Count > 0);
		}

		protected override void OnDestroy() {
			continueButton.onClick.RemoveListener(OnContinue);
			battleLogButton.onClick.RemoveListener(OnBattleLog);
			base.OnDestroy();
		}

		/// <summary>
		/// Reads the fight: one AttackEvent per hero duel (success: the player's hero won), then
		/// the EndEvent (winner 0: the player; currentStreak).
		/// </summary>
		public void UpdateHeroVictories(PvpAttackResultEvent atkevt, long livesBeforeFight, long streakBeforeFight) {
			_livesBefore = livesBeforeFight;
			_streakBefore = streakBeforeFight;
			// Starting from the old streak means that, without a currentStreak in the EndEvent,
			// the streak text shows a single number.
			_streak = streakBeforeFight;
			_heroesWon = 0;

			// AttackEvents are matched to hero slots by order: the second AttackEvent marks slot
			// 1. Events past the last slot still add to _heroesWon but change no image or icon.
			int heroIdx = 0;
			for (int i = 0; i < userHeroes.Length && i < Game.instance.user.PvPTeam.Count; i++) {
				PvPTeamMember member = Game.instance.user.PvPTeam[i];
				if (member != null && member.hero != null) {
					userHeroes[i].LoadAsync(member.hero.headTextureName);
				}
			}

			if (atkevt != null && atkevt.events != null) {
				foreach (object o in atkevt.events) {
					Dictionary<string, object> e = o as Dictionary<string, object>;
					if (e == null) {
						continue;
					}
					Dictionary<string, object> data = e["data"] as Dictionary<string, object>;
					switch (e["event"] as string) {
						case "AttackEvent":
							// A missing data dictionary or success key counts as a lost duel. The
							// hero is then drawn with the desaturate material and its win icon is
							// hidden.
							bool won = data != null && data.ContainsKey("success") && Convert.ToBoolean(data["success"]);
							if (won) {
								_heroesWon++;
							}
							if (heroIdx < userHeroes.Length) {
								userHeroes[heroIdx].SetMaterial(won ? null : desaturate);
							}
							if (heroIdx < userHeroesWinIcons.Length) {
								userHeroesWinIcons[heroIdx].gameObject.SetActive(won);
							}
							heroIdx++;
							break;
						case "EndEvent":
							// Winner 0 is the player. Without an EndEvent, _isPlayerWinner keeps
							// whatever value it already had.
							_isPlayerWinner = data != null && Convert.ToInt64(data["winner"]) == 0L;
							if (data != null && data.ContainsKey("currentStreak")) {
								_streak = Convert.ToInt64(data["currentStreak"]);
							}
							break;
					}
				}
			}

			fxPanel.gameObject.SetActive(_isPlayerWinner);
			title.text = Game.instance.text.GetText(_isPlayerWinner ? "pvp_victory" : "pvp_defeat", true);
			banner.LoadAsync(_isPlayerWinner ? "banner_victory" : "banner_defeat");
			Game.instance.soundManager.PlaySound(_isPlayerWinner ? eSoundId.eSFX_PvpVictory : eSoundId.eSFX_PvpFailure);

			long lives = (long)Game.instance.user.PvPLives;
			// Lives are read from the user after the fight. With 3 before and 2 now this shows "3
			// > 2"; if unchanged, it shows just "2".
			livesText.text = lives != _livesBefore ? string.Format("{0} > {1}", _livesBefore, lives) : lives.ToString();
			streakText.text = _streak != _streakBefore ? string.Format("{0} > {1}", _streakBefore, _streak) : _streak.ToString();
		}

		public void SetBattleLog(List<PvPLogControl.PvPLogData> logDataList) {
			_logDataList = logDataList ?? new List<PvPLogControl.PvPLogData>();
			battleLogButton.gameObject.SetActive(_logDataList.Count > 0);
		}

		private void OnBattleLog() {
			PvPResultLogsControl control = Clone(pvpResultLogsPrefab);
			foreach (PvPLogControl.PvPLogData logData in _logDataList) {
				// Each stored entry is switched to the Result type before it is added, so the list
				// itself is changed too.
				logData.type = PvPLogControl.Type.Result;
				control.AddLog(logData);
			}
			// The log popup raises onReplay and then closes itself, which leads to OnReplay below.
			control.onReplay += OnReplay;
			WindowManager.instance.SetPopupWindow(control);
		}

		private void OnContinue() {
			WindowManager.instance.RemovePopupWindow(this);
		}

		/// <summary>
		/// The log window has closed itself; this popup closes too, then the replay is asked for.
		/// </summary>
		private void OnReplay() {
			WindowManager.instance.RemovePopupWindow(this);
			Utils.Fire(onReplay);
		}
	}
}
