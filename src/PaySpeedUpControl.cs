/*
 * Runs a speed-up dialog for one crafting slot, a list of slots, one quest or a list of quests,
 * picking the case from the runtime type of data. OnUpdateUI sets labels and images, while Update
 * recomputes remaining time, progress and gem cost every frame. Update closes the windows once the
 * work is done. Paying or confirming a cancel reports a DialogResult through callback and then
 * calls Close. Close sets _closing, which stops Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class PaySpeedUpControl : ObjectControl
	{
		/// <summary>
		/// Outcome passed to callback: Instant follows a paid or free speed-up, CancelSlot a
		/// confirmed cancel.
		/// </summary>
		public enum DialogResult
		{
			Instant = 0,
			CancelSlot,
			Exit
		}

		private enum Mode
		{
			Unknown = 0,
			Slot,
			Slots,
			Quest,
			Quests
		}

		public TextMeshProUGUI topText;
		public Image topImage;
		public Sprite craftingImage;
		public Sprite questingImage;
		public ImageLoader contextImage;

		public Slider progressBar;
		public TextMeshProUGUI progressText;

		public ButtonController exitButton;
		public ButtonController cancelButton;

		public TextMeshProUGUI gemsInstant;
		public ButtonController gemsButton;

		public ConfirmPopupControl confirmPrefab;
		ConfirmPopupControl confirmControl;
		public ConfirmGemsPurchaseControl confirmPurchasePrefab;
		public MissingGemsControl missingGemsPrefab;
		MissingGemsControl missingGemsControl;

		/// <summary>
		/// Set by Close so later Update frames stop touching the UI and removing windows.
		/// </summary>
		bool _closing = false;

		public Action<DialogResult> callback { get; set; }

		/// <summary>
		/// Derived from data on each access; any other type gives Unknown, for which OnUpdateUI and
		/// Update do nothing mode-specific.
		/// </summary>
		Mode mode
		{
			get
			{
				if (data is Slot)
				{
					return Mode.Slot;
				}
				else if (data is Quest)
				{
					return Mode.Quest;
				}
				else if (data is List<Slot>)
				{
					return Mode.Slots;
				}
				else if (data is List<Quest>)
				{
					return Mode.Quests;
				}
				else
					return Mode.Unknown;
			}
		}
		Slot slot { get { return data as Slot; } }
		List<Slot> slots { get { return data as List<Slot>; } }
		Quest quest { get { return data as Quest; } }
		List<Quest> quests { get { return data as List<Quest>; } }

		protected override void Start()
		{
			base.Start();

			cancelButton.onClick.AddListener(OnCancelClick);
			gemsButton.onClick.AddListener(OnGemsClick);

			exitButton.onClick.AddListener(OnExit);

			//Set default text and values
			progressText.text = string.Empty;
			gemsButton.text = string.Empty;

			Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			cancelButton.onClick.RemoveListener(OnCancelClick);
			gemsButton.onClick.RemoveListener(OnGemsClick);

			exitButton.onClick.RemoveListener(OnExit);

			// Clearing callback drops the caller's handler together with the dialog.
			callback = null;
		}

		protected override void OnUpdateUI()
		{
			gemsInstant.text = Game.instance.text.GetText("speed_up_instant");

			// For a single slot the image and cancel label depend on the slot type; the cancel
			// button is shown only in this mode.
			if (mode == Mode.Slot)
			{
				if (slot.Type == "item")
				{
					contextImage.LoadAsync(slot.Uid);
					topText.text = Game.instance.text.GetText("speed_up_item");

					cancelButton.text = Game.instance.text.GetText("slot_cancel_item");
				}
				else if (slot.Type == "module")
				{
					Module module = Game.instance.user.FindModuleById(slot.Uid);
					contextImage.LoadAsync(Module.GetAssetName(module.Data));
					topText.text = Game.instance.text.GetText("speed_up_module");

					cancelButton.text = Game.instance.text.GetText("slot_cancel_module");
				}
				else if (slot.Type == "fusion")
				{
					topText.text = Game.instance.text.GetText("speed_up_fusion");

					cancelButton.text = Game.instance.text.GetText("slot_cancel_fusion");
				}

				cancelButton.gameObject.SetActive(true);
				topImage.sprite = craftingImage;
			}
			else if (mode == Mode.Slots)
			{
				contextImage.LoadAsync("icon_crafting");
				topText.text = Game.instance.text.GetText("speed_up_item");

				cancelButton.gameObject.SetActive(false);
			}
			else if (mode == Mode.Quest)
			{
				// A story quest with a party shows the first member's head; otherwise the generic
				// questing sprite is used.
				Customer questParty = (quest.Party.Count > 0) ? Game.instance.user.FindCustomerByUid(quest.Party[0]) : null;
				if (quest.Type == "story" && questParty != null)
				{
					contextImage.LoadAsync(questParty.headTextureName);
				}
				else
				{
					topImage.sprite = questingImage;
				}

				topText.text = Game.instance.text.GetText("speed_up_quest");

				cancelButton.gameObject.SetActive(false);
			}
			else if (mode == Mode.Quests)
			{
				contextImage.LoadAsync("icon_adventure");
				topText.text = Game.instance.text.GetText("speed_up_quest");

				cancelButton.gameObject.SetActive(false);
			}

			// In single-slot mode Update overrides this every frame, also requiring that no server
			// reply is pending.
			gemsButton.interactable = Game.instance.user.CanPayWithGems();
		}

		void Update()
		{
			if (_closing) return;

			if (mode == Mode.Slot)
			{
				Slot slot = data as Slot;

				// Progress widgets appear only once the slot is done or has an end time.
				progressBar.gameObject.SetActive(slot.Done.value || slot.End > 0);
				progressText.gameObject.SetActive(slot.Done.value || slot.End > 0);

				// A finished slot closes both the full-screen window and the popup.
				if (slot.Done.value)
				{
					WindowManager.instance.RemoveCurrentFullScreenWindow();
					WindowManager.instance.RemovePopupWindow();
				}
				else if (slot.PausedAt > 0)
				{
					// Calculate timespan left
					progressText.text = Game.instance.text.GetText("paused");
					// While paused, remaining time is End minus PausedAt, so the bar stays frozen:
					// Begin 0, End 10000 and PausedAt 4000 leave 6000 ms and a bar value of 0.4.
					TimeSpan timespan = TimeSpan.FromMilliseconds(slot.End.value - slot.PausedAt.value);
					double ms = timespan.TotalMilliseconds;
					double value = 1 - (ms / (slot.End.value - slot.Begin.value));
					progressBar.value = (float)value;
					// gem cost
					long cost = slot.instantGemCost;
					gemsButton.text = Utils.FormatNumber(cost, ',');
					gemsButton.buttonText.ForceMeshUpdate();

					gemsButton.interactable = !slot.isWaitingForServer && Game.instance.user.CanPayWithGems();
					cancelButton.interactable = !slot.isWaitingForServer;
				}
				else if (slot.End > 0)
				{
					// Remaining time comes from the local completion time: a 10000 ms job with
					// 4000 ms left gives 1 - 4000/10000 = 0.6. A non-positive remainder reads
					// "0s".
					if (!slot.isWaitingForServer) // wait for server response before doing anything else
					{
						// Calculate timespan left
						TimeSpan timespan = slot.LocalCompleteAt.Get() - DateTime.Now;
						double ms = timespan.TotalMilliseconds;
						double value = 1 - (ms / (slot.End.value - slot.Begin.value));
						progressBar.value = (float)value;

						if (ms > 0)
						{
							progressText.text = Utils.FormatTimeSpan(timespan);
						}
						else
						{
							progressText.text = "0s";
						}
					}
					else
					{
						// While a server reply is pending, the full duration is shown with an
						// empty bar.
						TimeSpan timespan = TimeSpan.FromMilliseconds(slot.End.value - slot.Begin.value);
						progressText.text = Utils.FormatTimeSpan(timespan);
						progressBar.value = 0;
					}

					// gem cost
					long cost = slot.instantGemCost;
					gemsButton.text = Utils.FormatNumber(cost, ',');
					gemsButton.buttonText.ForceMeshUpdate();

					gemsButton.interactable = !slot.isWaitingForServer && Game.instance.user.CanPayWithGems();
					cancelButton.interactable = !slot.isWaitingForServer;
				}
			}
			else if (mode == Mode.Slots)
			{
				// Sums remaining time, gem cost, begin and end over unfinished slots only.
				// Progress compares summed remaining time with summed durations: two 10000 ms
				// slots with 4000 and 6000 ms left give 1 - 10000/20000 = 0.5.
				long commmonCost = 0;
				TimeSpan totalTimeSpan = new TimeSpan();
				long totalStart = 0;
				long totalEnd = 0;

				foreach (Slot slot in slots)
				{
					if (!slot.Done.value)
					{
						if (slot.PausedAt > 0)
						{
							totalTimeSpan += TimeSpan.FromMilliseconds(slot.End.value - slot.PausedAt.value);
						}
						else if (slot.End > 0)
						{
							if (!slot.isWaitingForServer) // wait for server response before doing anything else
							{
								totalTimeSpan += slot.LocalCompleteAt.Get() - DateTime.Now;
							}
							else
							{
								totalTimeSpan += TimeSpan.FromMilliseconds(slot.End.value - slot.Begin.value);
							}
						}

						// gem cost
						commmonCost += slot.instantGemCost;
						totalStart += slot.Begin;
						totalEnd += slot.End;
					}
				}

				// Once no time remains in total, the dialog closes the windows itself.
				if (totalTimeSpan.TotalMilliseconds > 0)
				{
					gemsButton.text = Utils.FormatNumber(commmonCost, ',');
					progressText.text = Utils.FormatTimeSpan(totalTimeSpan);
					gemsButton.buttonText.ForceMeshUpdate();

					double value = 1 - (totalTimeSpan.TotalMilliseconds / (totalEnd - totalStart));
					progressBar.value = (float)value;
				}
				else
				{
					WindowManager.instance.RemoveCurrentFullScreenWindow();
					WindowManager.instance.RemovePopupWindow();
				}
			}
			else if (mode == Mode.Quest)
			{
				Quest quest = data as Quest;

				progressBar.gameObject.SetActive(quest.State == "done" || quest.End.value > 0);
				progressText.gameObject.SetActive(quest.State == "done" || quest.End.value > 0);

				if (quest.State == "done")
				{
					WindowManager.instance.RemoveCurrentFullScreenWindow();
					WindowManager.instance.RemovePopupWindow();
				}
				else if (quest.End.value > 0)
				{
					// Calculate timespan left
					TimeSpan timespan = quest.LocalCompleteAt.Get() - DateTime.Now;
					double ms = timespan.TotalMilliseconds;
					double value = 1 - (ms / (quest.End.value - quest.Begin.value));
					progressBar.value = (float)value;

					progressText.text = Utils.FormatTimeSpan(timespan);

					// gem cost
					long cost = quest.instantGemCost;
					gemsButton.text = Utils.FormatNumber(cost, ',');
					// pay for instant speed up with FREE
					if (Game.instance.user.FreeSpeedUp)
					{
						gemsButton.text = Game.instance.text.GetText("free");
					}
					gemsButton.buttonText.ForceMeshUpdate();
				}
			}
			else if (mode == Mode.Quests)
			{
				// Same totals as the slot list, counting quests whose state is not "done".
				long commmonCost = 0;
				TimeSpan totalTimeSpan = new TimeSpan();
				long totalStart = 0;
				long totalEnd = 0;

				foreach (Quest quest in quests)
				{
					if (quest.State != "done")
					{
						TimeSpan timespan = quest.LocalCompleteAt.Get() - DateTime.Now;
						totalTimeSpan += timespan;
						commmonCost += quest.instantGemCost;

						totalStart += quest.Begin;
						totalEnd += quest.End;
					}
				}

				if (totalTimeSpan.TotalMilliseconds > 0)
				{
					gemsButton.text = Utils.FormatNumber(commmonCost, ',');
					progressText.text = Utils.FormatTimeSpan(totalTimeSpan);
					gemsButton.buttonText.ForceMeshUpdate();

					double value = 1 - (totalTimeSpan.TotalMilliseconds / (totalEnd - totalStart));
					progressBar.value = (float)value;
				}
				else
				{
					WindowManager.instance.RemoveCurrentFullScreenWindow();
					WindowManager.instance.RemovePopupWindow();
				}
			}
		}

		void OnGemsClick()
		{
			// Free speed-up skips the gem check and confirmation and reports Instant straight
			// away.
			if (Game.instance.user.FreeSpeedUp)
			{
				Utils.Fire(callback, DialogResult.Instant);
				Close();
				return;
			}

			// Cost is summed with the same rules as Update, so the check matches the number on the
			// button.
			long cost = 0;
			if (mode == Mode.Slot)
			{
				cost = (data as Slot).instantGemCost;
			}
			else if (mode == Mode.Slots)
			{
				foreach (Slot slot in slots)
				{
					if (!slot.Done.value)
					{
						cost += slot.instantGemCost;
					}
				}
			}
			else if (mode == Mode.Quest)
			{
				cost = quest.instantGemCost;
			}
			else if (mode == Mode.Quests)
			{
				foreach (Quest quest in quests)
				{
					if (quest.State != "done")
					{
						cost += quest.instantGemCost;
					}
				}
			}

			// With enough gems, the confirmation control held in confirmPurchasePrefab is
			// activated in place rather than cloned; the lambda captures cost for the analytics
			// events. Any mode other than Slot is logged as "Quest".
			if (Game.instance.user.Gems >= cost)
			{
				confirmPurchasePrefab.gameObject.SetActive(true);
				confirmPurchasePrefab.Init((ConfirmGemsPurchaseControl.DialogResult result) =>
				{
					if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
					{
						Analytics.LogEvent("Gems:Purchase:SpeedUp:" + ((mode == Mode.Slot) ? ((data as Slot).Type) : ("Quest")) + ":" + cost);
						Analytics.LogEvent("Gems:ConfirmFlow:ConfirmPopup:Confirmed:SpeedUp:" + ((mode == Mode.Slot) ? ((data as Slot).Type) : ("Quest")) + ":" + cost);
						Utils.Fire(callback, DialogResult.Instant);
						Close();
					}
					else
					{
						Analytics.LogEvent("Gems:ConfirmFlow:ConfirmPopup:Refused:SpeedUp:" + ((mode == Mode.Slot) ? ((data as Slot).Type) : ("Quest")) + ":" + cost);
					}
				});
			}
			else
			{
				// Not enough gems: a missing-gems popup is cloned and shown instead.
				Analytics.LogEvent("Gems:ConfirmFlow:MissingGemsPopup:SpeedUp");
				missingGemsControl = Clone<MissingGemsControl>(missingGemsPrefab, false);

				WindowManager.instance.SetPopupWindow(missingGemsControl, true, false);
			}

		}

		void OnCancelClick()
		{
			// Slot types other than item, module or fusion, and both list modes, leave the title
			// empty.
			confirmControl = Clone<ConfirmPopupControl>(confirmPrefab, false);

			string title = string.Empty;

			if (mode == Mode.Slot)
			{
				Slot slot = data as Slot;
				if (slot.Type == "item")
				{
					title = Game.instance.text.GetText("slot_cancel_item");
				}
				else if (slot.Type == "module")
				{
					title = Game.instance.text.GetText("slot_cancel_module");
				}
				else if (slot.Type == "fusion")
				{
					title = Game.instance.text.GetText("slot_cancel_fusion");
				}
			}
			else if(mode == Mode.Quest)
			{
				title = Game.instance.text.GetText("slot_cancel_quest");
			}

			confirmControl.Init(title,
			                    Game.instance.text.GetText("slot_cancel"),
			                    Game.instance.text.GetText("yes"),
			                    (ConfirmPopupControl.DialogResult result) =>
			                    {
									if (result == ConfirmPopupControl.DialogResult.Confirm)
									{
										Utils.Fire(callback, DialogResult.CancelSlot);
										Close();
									}
								},
			                    () =>
			                    {
									//remove confirm popup when item has finish.
									if (mode == Mode.Slot && slot.Done.value)
									{
										WindowManager.instance.RemovePopupWindow();
									}
								},
			                    Game.instance.text.GetText("no"));

			WindowManager.instance.SetPopupWindow(confirmControl, false, false);
		}

		void OnExit()
		{
			Close();
		}

		void Close()
		{
			// Setting the flag before removing the popup keeps Update from acting again on
			// following frames.
			_closing = true;
			WindowManager.instance.RemovePopupWindow();
		}
	}
}
