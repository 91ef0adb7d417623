/*
 * Offers to unlock an extra slot for crafting, employees, quests or trades, paid with gold or
 * gems, and reports the choice through the public callback. The caller sets mode and assigns
 * SlotData as data. OnUpdateUI then reads the gold and gems prices and the required level from
 * that data, picks the texts for the mode and enables gold only for a user with enough level and
 * gold. Paying with gems normally goes through the embedded confirmation panel when the balance is
 * enough, or opens the missing-gems popup otherwise. In the tutorial free mode the gems button is
 * forced visible, gold is disabled and the gems payment skips both the balance check and the
 * confirmation. Every path that sends a result then removes the top popup.
 */
namespace Bellanor
{
	using System;
	using UnityEngine;
	using UnityEngine.Events;

	public class PaySlotUnlockControl : ObjectControl  {

		public ButtonController goldButton;
		public ButtonController gemsButton;
		public ButtonController cancelButton;

		public TMPro.TextMeshProUGUI topText;
		public TMPro.TextMeshProUGUI middleText;
		public TMPro.TextMeshProUGUI levelRequiredText;
		public RectTransform levelRequirement;
		public ConfirmGemsPurchaseControl confirmControl;

		public enum DialogResult {
			Gold,
			Gems,
			Cancel,
		}

		public MissingGemsControl missingGemsPrefab;
		private MissingGemsControl _missingGemsControl;


		/// <summary>
		/// A public setter lets the caller assign the handler before the popup starts.
		/// </summary>
		public Action<DialogResult> callback { get; set; }

		public enum Mode {
			Craft,
			Employee,
			Quest,
			Trade
		}

		public Mode mode { get; set; }

		/// <summary>
		/// True only for a craft slot while ForceCanUnlockCraftingSlot is set, or for an employee
		/// slot while ForceCanHireWorker is set. Quest and trade slots never qualify.
		/// </summary>
		private bool IsTutorialFreeMode() {
			return (mode == Mode.Craft && Game.instance.user.ForceCanUnlockCraftingSlot)
				   || (mode == Mode.Employee && Game.instance.user.ForceCanHireWorker);
		}

		protected override void Start() {
			base.Start();
			cancelButton.onClick.AddListener(this.OnCancelClick);
			goldButton.onClick.AddListener(this.OnGoldClick);
			gemsButton.onClick.AddListener(this.OnGemsClick);
			// The gems button is hidden for users who cannot pay with gems, unless the tutorial
			// check below shows it again.
			gemsButton.gameObject.SetActive(Game.instance.user.CanPayWithGems());
			gameObject.name = "PaySlotUnlockControl";
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
			// In tutorial free mode only the gems route stays usable, so the tutorial leads the
			// player down the gems path.
			if (IsTutorialFreeMode()) {
				gemsButton.gameObject.SetActive(true);
				goldButton.interactable = false;
			}
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			cancelButton.onClick.RemoveListener(OnCancelClick);
			goldButton.onClick.RemoveListener(OnGoldClick);
			gemsButton.onClick.RemoveListener(OnGemsClick);
			callback = null;
		}

		protected override void OnUpdateUI() {
			var user = Game.instance.user;
			// data must be a SlotData, since its fields are read right away.
			var slotData = data as SlotData;
			var gems = slotData.gems;
			var gold = slotData.gold;
			var levelRequired = slotData.level;
			if (mode == Mode.Craft) {
				topText.text = Game.instance.text.GetText("slot_add_craft");
				middleText.text = Game.instance.text.GetText("slot_add_craft_description");
			} else if (mode == Mode.Employee) {
				topText.text = Game.instance.text.GetText("slot_add_employee");
				middleText.text = Game.instance.text.GetText("slot_add_employee_description");
			} else if (mode == Mode.Quest) {
				topText.text = Game.instance.text.GetText("slot_add_quest");
				middleText.text = Game.instance.text.GetText("slot_add_quest_description");
			} else if (mode == Mode.Trade) {
				topText.text = Game.instance.text.GetText("slot_add_trade");
				middleText.text = Game.instance.text.GetText("slot_add_trade_description");
			} else {
				Debug.Assert(true);
			}
			// Example: a level 4 user with a required level of 6 gets a disabled gold button with
			// empty text, and the requirement panel shows 6.
			goldButton.interactable = user.Level >= levelRequired && user.Gold >= gold;
			gemsButton.text = Utils.abreviateNumber(gems,1);
			// The gold price is hidden until the level requirement is met, and the
			// levelRequirement panel is shown instead.
			goldButton.text = user.Level >= levelRequired ? Utils.abreviateNumber(gold,1) : string.Empty;
			goldButton.buttonText.ForceMeshUpdate();
			gemsButton.buttonText.ForceMeshUpdate();
			levelRequiredText.text = levelRequired.ToString();
			levelRequirement.gameObject.SetActive(user.Level < levelRequired);
		}

		private void OnCancelClick() {
			if (callback != null) {
				callback(DialogResult.Cancel);
			}
			Close();
		}

		private void OnGoldClick() {
			if (callback != null) {
				callback(DialogResult.Gold);
			}
			Close();
		}

		/// <summary>
		/// The two analytics events are logged only when a callback exists. The popup closes either
		/// way.
		/// </summary>
		private void BuyWithGemsInternal(long cost) {
			if (callback != null) {
				Analytics.LogEvent(String.Format("Gems:Purchase:SlotUnlock:{0}:{1}", mode, cost));
				Analytics.LogEvent(String.Format("Gems:ConfirmFlow:ConfirmPopup:Confirmed:SlotUnlock:{0}:{1}", mode, cost));
				callback(DialogResult.Gems);
			}
			Close();
		}

		private void OnGemsClick() {
			// Tutorial free mode passes even when the user cannot normally pay with gems.
			if (!Game.instance.user.CanPayWithGems() && !IsTutorialFreeMode()) {
				return;
			}
			var slotData = data as SlotData;
			var cost = slotData.gems;
			// The tutorial path skips both the balance check and the confirmation panel.
			if (IsTutorialFreeMode()) {
				BuyWithGemsInternal(cost);
			} else if (Game.instance.user.Gems >= cost) {
				confirmControl.gameObject.SetActive(true);
				// Only Confirm completes the purchase. A refusal is logged and leaves this popup
				// open.
				confirmControl.Init(result => {
					if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm) {
						BuyWithGemsInternal(cost);
					} else {
						Analytics.LogEvent(String.Format("Gems:ConfirmFlow:ConfirmPopup:Refused:SlotUnlock:{0}:{1}", mode, cost));
					}
				});
			} else {
				Analytics.LogEvent(String.Format("Gems:ConfirmFlow:MissingGemsPopup:SlotUnlock"));
				// The missing-gems popup opens on top, and this popup stays open without sending a
				// result.
				_missingGemsControl = Clone(missingGemsPrefab);
				WindowManager.instance.SetPopupWindow(_missingGemsControl, true);
			}
		}

		void Close() {
			WindowManager.instance.RemovePopupWindow();
		}

	}
}
