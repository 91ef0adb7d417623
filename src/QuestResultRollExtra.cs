/*
 * Roulette state that spins a highlight over the questers and stops on the one whose second loot
 * entry is selected. TransitionIn picks a random start and shows the selected bonus sub-reward.
 * Each Update moves the highlight and slows the spin after every full lap. Once a stop is found,
 * the next Update goes to QuestResultIdle. TransitionOut then shows the continue button and pops
 * out the rewards that were not won.
 */
using UnityEngine;

namespace Bellanor
{
	public class QuestResultRollExtra : QuestResultState 
	{
		/// <summary>
		/// Doubles the tick interval after each full lap, and also sets the initial spin time in
		/// seconds.
		/// </summary>
		private const float SPIN_DURATION_MULTIPLIER = 2f;
		private int _currentIndex; 
		private bool _finishedSpin = false;
		private float _spinDuration = SPIN_DURATION_MULTIPLIER;
		/// <summary>
		/// Seconds until the next highlight step.
		/// </summary>
		private float _currentSpinTimeLeft = 0.1f;
		/// <summary>
		/// Current gap between steps: 0.1, then 0.2, then 0.4 as laps complete.
		/// </summary>
		private float _baseSpinDuration = 0.1f;

		public QuestResultRollExtra(){}

		protected override void TransitionIn(State previous)
		{
			base.TransitionIn(previous);

			// Unity's integer Range excludes the maximum, so the start falls in 0 to Count-2; with
			// one quester, Range(0,0) returns 0.
			_currentIndex = Random.Range (0, Machine.Context.questersList.Count-1);

			for (int i = 0; i < Machine.Context.questersList.Count; i++) {
				if (Machine.Context.questersList [i].status != null && 
					Machine.Context.questersList [i].status.subLoot != null &&
					Machine.Context.questersList [i].status.subLoot.Count > 1 &&
					Machine.Context.questersList [i].status.subLoot[1] != null &&
					Machine.Context.questersList [i].status.subLoot[1].selected) {
					QuestReward reward = Machine.Context.questersList [i].status.subLoot[1];

					// Gold and fragment amounts are abbreviated, while gems and items show the raw
					// number. If several questers qualify, the last one's reward is what stays on
					// screen.
					if (reward.type == "bpf") {
						Machine.Context.questLootSub.LoadAsync ("fragment.$ns");
						Machine.Context.totalLootAmountTextSub.text = string.Format ("x{0}", Utils.abreviateNumber (reward.amount));
					} else if (reward.type == "gold") {
						Machine.Context.questLootSub.LoadAsync ("icon_coin");
						Machine.Context.totalLootAmountTextSub.text = string.Format ("x{0}", Utils.abreviateNumber (reward.amount));
					} else if (reward.type == "gems") {
						Machine.Context.questLootSub.LoadAsync ("icon_gem");
						Machine.Context.totalLootAmountTextSub.text = string.Format ("x{0}", reward.amount.ToString ());
					} else if (reward.type == "item") {
						Machine.Context.questLootSub.LoadAsync (reward.rewardUid);
						Machine.Context.totalLootAmountTextSub.text = string.Format ("x{0}", reward.amount.ToString ());
					} else {
						Machine.Context.questLootSub.LoadAsync ("icon_none");
						Machine.Context.totalLootAmountTextSub.text = string.Empty;
					}

					Machine.Context.totalLootPanelSub.gameObject.SetActive (true);
					Machine.Context.bonusDropsText.gameObject.SetActive (true);
				}
			}
		}

		protected override State.Result Update()
		{
			// With nothing to spin, each quester is marked at once from their own loot[1]
			// selection.
			if (Machine.Context.skipRoll || Machine.Context.questersList.Count == 1) {
				for (int i = 0; i < Machine.Context.questersList.Count; i++) {
					Machine.Context.questersList [i].SetRewardContentSelection (Machine.Context.questersList [i].status.loot.Count > 1 && Machine.Context.questersList [i].status.loot [1].selected, true);
				}
				return State.Result.TransitionTo<QuestResultIdle> ();
			}
						

			// Redrawn every frame so only the current index shows as selected.
			for (int i = 0; i < Machine.Context.questersList.Count; i++) {
				Machine.Context.questersList [i].SetRewardContentSelection (_currentIndex == i, true);
			}
			
			if (!_finishedSpin) {

				_spinDuration -= Time.deltaTime;

				// For the first two seconds the wheel just ticks and may not stop. After that,
				// every step checks for the winning quester.
				if (_spinDuration > 0f) {
					
					_currentSpinTimeLeft -= Time.deltaTime;

					if (_currentSpinTimeLeft < 0f) {
						Game.instance.soundManager.PlaySound (eSoundId.eSFX_RouletteTick);

						_currentIndex++;

						if (_currentIndex >= Machine.Context.questersList.Count) {
							_currentIndex = 0;
							// For example, with 0.1 s steps a lap of 4 questers takes 0.4 s, then
							// the next lap uses 0.2 s steps.
							_baseSpinDuration *= SPIN_DURATION_MULTIPLIER;
						}

						_currentSpinTimeLeft = _baseSpinDuration;
					}

				} else {

					_currentSpinTimeLeft -= Time.deltaTime;

					if (_currentSpinTimeLeft < 0f) {
						Game.instance.soundManager.PlaySound (eSoundId.eSFX_RouletteTick);

						_currentIndex++;

						if (_currentIndex >= Machine.Context.questersList.Count) {
							_currentIndex = 0;
							_baseSpinDuration *= SPIN_DURATION_MULTIPLIER;
						}

						// Reads loot[1] only when the quester has a second loot entry, so a
						// quester with a single loot entry never stops the wheel.
						if (Machine.Context.questersList [_currentIndex].status.loot.Count > 1 && Machine.Context.questersList [_currentIndex].status.loot [1].selected) {
							_finishedSpin = true;
						} 

						_currentSpinTimeLeft = _baseSpinDuration;
					}
				}

				return State.Result.Continue;
			}

			// Reached on the Update after _finishedSpin is set.
			return State.Result.TransitionTo<QuestResultIdle> ();
		}

		protected override void TransitionOut(State next)
		{
			base.TransitionOut(next);

			Machine.Context.lootAll = false;

			Machine.Context.ApplySpecialLootEffects ();

			Machine.Context.continueButton.gameObject.SetActive (true);

			Machine.Context.continueButton.text = Game.instance.text.GetText ("continue");

			Machine.Context.clickCatcherButton.gameObject.SetActive (false);

			Game.instance.soundManager.PlaySound (eSoundId.eSFX_AchievementUnlock);

			foreach (QuesterResultControl q in Machine.Context.questersList) {
				// Questers whose loot[1] was not chosen lose their reward display; questers with
				// one loot entry are left alone.
				if (q.status.loot.Count > 1 && !q.status.loot [1].selected) {
					q.RewardPopOut ();
				}
			}
		}
	}
}
