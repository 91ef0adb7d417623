/*
 * Builds and shows the game's popup windows through two config-driven controls: AlertPopupControl
 * for dialogs and choices, and EventPopupControl for rewards and notifications. Each static method
 * fills a fresh Config with a title, texts, image names and up to three buttons (mode, label,
 * cost, action), then passes it to Show, and some methods adjust the returned control afterwards.
 * Caller callbacks are wrapped in button or exit actions, so they run only when the player acts,
 * not when the popup is built. Some methods also change shared state directly: the energyRefillRef
 * counter, the user's gems and promotion flags, "seen" flags on slots, or server commands. Several
 * popups chain into others: MissingGemsShow into FirstGemsPopup or the gem package view,
 * DailyFragmentPopup into MysteryBagPopup, and PvpRewardProgressPopup into PvpBagRewardPopup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

namespace Bellanor {
	// Load pop ups for each object type
	public class PopupUtils {
		/// <summary>
		/// EnergyRefillPopupShow increments this counter before it shows a popup, and that popup's
		/// exit and gems-button actions decrement it. No other code in this class reads it.
		/// </summary>
		public static long energyRefillRef = 0;
		
		/// <summary>
		/// Shows a system alert with only a positive button, placed in button2. The button sends
		/// the player to the first-gems offer if they have seen neither form of it, and to the gem
		/// package view otherwise.
		/// </summary>
		public static AlertPopupControl MissingGemsShow(bool ignoreUnselect = false) {
			var config = new AlertPopupControl.Config();
			config.isSystem = true;
			config.ignoreBlur = true;
			config.ignoreUnselect = ignoreUnselect;
			config.topImage = "offer4";
			config.title = Game.instance.text.GetText("missing_gems_title");
			config.body = Game.instance.text.GetText("missing_gems_message");
			config.button2 = new AlertPopupControl.Button();
			config.button2.mode = AlertPopupControl.Button.Mode.Positive;
			config.button2.text = Game.instance.text.GetText("missing_gems_button");
			config.button2.action += () => {
				// FirstGemsPopup sets Promotions.firstGems to 1, so the next time this button is
				// pressed it falls through to the package view.
				if(!Game.instance.user.firstGems && Game.instance.user.Promotions.firstGems <= 0) {
					FirstGemsPopup();
				} else if (Game.instance.views.GetView<ViewGemPackages>() == null) { 
					var v = Game.instance.views.ViewCreate<ViewGemPackages>();
					v.ViewShow();
				}
			};
			// This static filter flag is set on every call, before any button is pressed, and
			// whether or not the player later opens the package view.
			GemPackageFiltersControl.ForceFilterGems = true;
			return AlertPopupControl.Show(config);
		}

		/// <summary>
		/// Shows a one-button alert. The description goes to the plain body, or, when middleImage
		/// is given, to the right-hand text beside that image on the left.
		/// </summary>
		public static AlertPopupControl OkPopupShow(string title, string description, Action onExit = null, bool isSystem = false, bool showExit = true, bool canExit = true, 
			bool ignoreBlur = false, bool isFullscreen = false, string confirmText = null, string middleImage = null, bool useBannerImage = true) {
			var config = new AlertPopupControl.Config();
			config.isSystem = isSystem;
			config.title = title;
			config.ignoreBlur = ignoreBlur;
			config.isFullscreen = isFullscreen;

			// For example, a null or empty middleImage puts the text in body. "icon_x" puts the
			// text in middleRightBody and shows "icon_x" on the left.
			if (string.IsNullOrEmpty(middleImage)) {
				config.body = description;
			}
			else {
				config.middleRightBody = description;
				config.middleLeftImage = middleImage;
			}
		
			// topImage is written only to clear the banner. Otherwise it keeps whatever default
			// the Config supplies.
			if(!useBannerImage)
				config.topImage = string.Empty;
			
			config.onExit = onExit;
			config.showExit = showExit;
			config.canExit = canExit;
			
			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = AlertPopupControl.Button.Mode.Positive;
			// When Game.instance.data is null, the localized lookup is skipped and the literal
			// "Ok" is used. A non-empty confirmText wins in both branches.
			if (Game.instance.data == null)
				config.button1.text = string.IsNullOrEmpty(confirmText) ? "Ok" : confirmText;
			else
				config.button1.text = string.IsNullOrEmpty(confirmText) ? Game.instance.text.GetText("ok") : confirmText;

			return AlertPopupControl.Show(config);
		}
		
		/// <summary>
		/// Shows OK and Cancel buttons. onOk and onCancel are invoked without a null check, so
		/// callers pass non-null delegates.
		/// </summary>
		public static AlertPopupControl OkCancelPopupShow(string title, string description, Action onOk, Action onCancel, bool isSystem = false, bool showExit = true, bool canExit = true, 
			bool ignoreBlur = false, bool isFullscreen = false, string okText = "ok", AlertPopupControl.Button.Mode okMode = AlertPopupControl.Button.Mode.Positive, 
			AlertPopupControl.Button.Mode cancelMode = AlertPopupControl.Button.Mode.Negative) {
			var config = new AlertPopupControl.Config();
			config.isSystem = isSystem;
			config.title = title;
			config.body = description;
			// Closing through the exit control runs onCancel, the same as pressing the cancel
			// button.
			config.onExit += () => {
				onCancel();
			};
			config.showExit = showExit;
			config.canExit = canExit;
			config.ignoreBlur = ignoreBlur;
			config.isFullscreen = isFullscreen;
			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = okMode;
			// When data is present, okText is treated as a localization key; otherwise it is shown
			// as is. With the default "ok", the label is the localized "ok" text in the first case
			// and the raw string "ok" in the second.
			if (Game.instance.data == null)
				config.button1.text = okText;
			else
			config.button1.text = Game.instance.text.GetText(okText);
			config.button1.action += () => {
				onOk();
			};
			config.button2 = new AlertPopupControl.Button();
			config.button2.mode = cancelMode;
			// The cancel label follows the same rule: the literal "Cancel" when data is null, the
			// localized "cancel" key otherwise.
			if (Game.instance.data == null)
				config.button2.text = "Cancel";
			else
			config.button2.text = Game.instance.text.GetText("cancel");
			config.button2.action += () => {
				onCancel();
			};
			return AlertPopupControl.Show(config);
		}
		
		/// <summary>
		/// Shows a single gems-mode button whose gemsCost is the given amount. Its label is the
		/// same amount formatted with ',' as the separator argument. update is handed straight to
		/// the config.
		/// </summary>
		public static AlertPopupControl ConfirmGemsPopupShow(string title, string description, long gems, Action onGems, Action update = null, bool ignoreBlur = false) {
			var config = new AlertPopupControl.Config();
			config.isFullscreen = false;
			config.ignoreBlur = ignoreBlur;
			config.title = title;
			config.body = description;
			config.update = update;
			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = AlertPopupControl.Button.Mode.Gems;
			config.button1.gemsCost = gems;
			config.button1.text = Utils.FormatNumber(gems, ',');
			config.button1.action += () => {
				onGems();
			};
			return AlertPopupControl.Show(config);
		}
		
		/// <summary>
		/// Offers the same purchase for gold (button1) or gems (button2). The gold label uses
		/// abreviateNumber, while the gems label uses FormatNumber, so the two amounts are written
		/// differently.
		/// </summary>
		public static AlertPopupControl GoldOrGemsPopupShow(string title, string description, long gold, long gems, Action onGold, Action onGems, Action update = null, bool ignoreBlur = false) {
			var config = new AlertPopupControl.Config();
			config.isFullscreen = false;
			config.ignoreBlur = ignoreBlur;
			config.title = title;
			config.body = description;
			config.update = update;
			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = AlertPopupControl.Button.Mode.Gold;
			config.button1.goldCost = gold;
			config.button1.text = Utils.abreviateNumber(gold);
			config.button1.action += () => {
				onGold();
			};
			config.button2 = new AlertPopupControl.Button();
			config.button2.mode = AlertPopupControl.Button.Mode.Gems;
			config.button2.gemsCost = gems;
			config.button2.text = Utils.FormatNumber(gems, ',');
			config.button2.action += () => {
				onGems();
			};
			return AlertPopupControl.Show(config);
		}
		
		/// <summary>
		/// Uses uid as the name of the image in the left middle slot and clears the top banner.
		/// </summary>
		public static AlertPopupControl PurchaseWithGemsPopupShow(string title, string description, string uid, long gems, Action onGems, 
			Action update = null, bool ignoreBlur = false) {
			var config = new AlertPopupControl.Config();
			config.isFullscreen = false;
			config.ignoreBlur = ignoreBlur;
			config.title = title;
			config.topImage = string.Empty;
			config.update = update;
			config.middleLeftImage = uid;
			config.middleRightBody = description;
			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = AlertPopupControl.Button.Mode.Gems;
			config.button1.gemsCost = gems;
			config.button1.text = Utils.abreviateNumber(gems);
			config.button1.action += () => {
				onGems();
			};
			// The scale and the layout switch below act on the shown control instance, so they
			// must come after Show has returned it.
			AlertPopupControl alert = AlertPopupControl.Show(config);
			alert.middleLeftImage.gameObject.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
			alert.customImageLayout.SetActive(true);

			return alert;
		}
		
		/// <summary>
		/// Shows a confirm and cancel pair. confirmText is shown verbatim, while an empty or null
		/// cancelText falls back to the localized "cancel".
		/// </summary>
		public static AlertPopupControl ConfirmPopupShow(string title, string description, string confirmText, string cancelText, Action onConfirm, 
			Action update = null, bool isFullscreen = false, bool ignoreBlur = false, bool ignoreUnselect = false, string topImage = null, bool swapButtons = false,
			AlertPopupControl.Button.Mode confirmMode = AlertPopupControl.Button.Mode.Positive, AlertPopupControl.Button.Mode cancelMode = AlertPopupControl.Button.Mode.Negative) {
			var config = new AlertPopupControl.Config();
			config.isFullscreen = isFullscreen;
			config.ignoreBlur = ignoreBlur;
			config.ignoreUnselect = ignoreUnselect;
			config.title = title;
			config.body = description;
			config.update = update;
			config.topImage = topImage;
			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = confirmMode;
			config.button1.text = confirmText;
			config.button1.action += () => {
				onConfirm();
			};
			// The cancel button gets no action here, so pressing it runs no caller code.
			// swapButtons is passed to Show and only changes the layout.
			config.button2 = new AlertPopupControl.Button();
			config.button2.mode = cancelMode;
			config.button2.text = string.IsNullOrEmpty(cancelText) ? Game.instance.text.GetText("cancel") : cancelText;
			return AlertPopupControl.Show(config, swapButtons);
		}
		
		/// <summary>
		/// Shows a fullscreen speed-up dialog for either a crafting slot or a quest. slot takes
		/// priority when both are given. The gems button (button2) runs onFinish, and the cancel
		/// button exists only for slots. An updateObj callback keeps the progress bar, time text,
		/// gem cost and button states current, and closes the window once the job is done.
		/// </summary>
		public static AlertPopupControl PaySpeedupPopupShow(Slot slot, Quest quest, Action onFinish, Action onConfirmCancel, bool ignoreUnselect) {
			var config = new AlertPopupControl.Config();
			config.isFullscreen = true;
			config.ignoreBlur = false;
			config.useProgress = true;

			config.ignoreUnselect = ignoreUnselect;
			// button1 exists only in the slot case, and the slot block below writes its text and
			// action, relying on it being created here.
			if (slot != null) {
				config.button1 = new AlertPopupControl.Button();
				config.button1.mode = AlertPopupControl.Button.Mode.Negative;
			}
			
			config.button2 = new AlertPopupControl.Button();
			config.button2.mode = AlertPopupControl.Button.Mode.Gems;

			config.button3 = new AlertPopupControl.Button();
			config.button3.mode = AlertPopupControl.Button.Mode.RVD;
			if (slot != null) {
				// For "item", the slot Uid doubles as the top image name. For "module", the module
				// is looked up to get its asset name. "fusion" sets no top image. Any other Type
				// leaves the title and cancel text unset.
				if (slot.Type == "item") {
					config.topImage = slot.Uid;
					config.title = Game.instance.text.GetText("speed_up_item");
					config.button1.text = Game.instance.text.GetText("slot_cancel_item");
				}
				else if (slot.Type == "module") {
					var m = Game.instance.user.FindModuleById(slot.Uid);
					config.topImage = Module.GetAssetName(m.Data);
					config.title = Game.instance.text.GetText("speed_up_module");
					config.button1.text = Game.instance.text.GetText("slot_cancel_module");
				}
				else if (slot.Type == "fusion") {
					config.title = Game.instance.text.GetText("speed_up_fusion");
					config.button1.text = Game.instance.text.GetText("slot_cancel_fusion");
				}
				// Cancel starts enabled or disabled by CanCancelCraft at open time. For slots,
				// updateObj re-evaluates it on each update through negativeButton.
				config.button1.interactable = Game.instance.user.CanCancelCraft();
				// Cancelling opens a second yes/no confirmation instead of cancelling directly,
				// and onConfirmCancel runs only if the player answers yes.
				config.button1.action += () => {
					string title = string.Empty;
					if (slot != null) {
						if (slot.Type == "item") {
							title = Game.instance.text.GetText("slot_cancel_item");
						}
						else if (slot.Type == "module") {
							title = Game.instance.text.GetText("slot_cancel_module");
						}
						else if (slot.Type == "fusion") {
							title = Game.instance.text.GetText("slot_cancel_fusion");
						}
					}
					else if (quest != null)
						title = Game.instance.text.GetText("slot_cancel_quest");
					// The number formatted into "slot_cancel" is 100 for fusion slots and 50 for
					// every other slot.
					ConfirmPopupShow(title, 
							string.Format(Game.instance.text.GetText("slot_cancel"), (slot != null && (string)slot.Type == "fusion") ? 100 : 50), 
							Game.instance.text.GetText("yes"), Game.instance.text.GetText("no"), () => {
								onConfirmCancel();
								}, 
							() => {
									// If the slot finishes or the quest is done while the
									// confirmation is open, the confirmation's own update removes
									// the popup window.
									if((slot != null && slot.Done.value) || (quest != null && quest.State.value == "done"))
										WindowManager.instance.RemovePopupWindow();
								},
								false, false, (slot != null && ((string)slot.Type == "module" || (string)slot.Type == "fusion")));
				};
			}
			else if (quest != null) {
				// The first party member's uid selects the customer. An empty party gives null,
				// and then the generic "icon_adventure" is used even for story quests.
				Customer c = quest.Party.Count > 0 ? Game.instance.user.FindCustomerByUid(quest.Party[0]) : null;
				if (quest.Type == "story" && c != null) {
					config.topImage = c.headTextureName;
				}
				else {
					config.topImage = "icon_adventure";
				}
				config.title = Game.instance.text.GetText("complete_quest_faster");
			}
			
			// The gems button is enabled from CanPayWithGems when the dialog opens. Only the slot
			// path re-checks it during updates.
			config.button2.interactable = Game.instance.user.CanPayWithGems();
			// Runs on each update of the alert and receives the alert itself, so it can touch
			// controls that exist only after Show.
			config.updateObj += (alert) => {
				if (slot != null) {
					// The progress bar and text stay hidden until the slot has an end time or is
					// done.
					alert.progressBar.gameObject.SetActive(slot.Done.value || slot.End.value > 0);
					alert.progressText.gameObject.SetActive(slot.Done.value || slot.End.value > 0);
					// When the slot completes, both the fullscreen window and the popup window are
					// removed.
					if (slot.Done.value) {
						WindowManager.instance.RemoveCurrentFullScreenWindow();
						WindowManager.instance.RemovePopupWindow();
					}
					else if (slot.PausedAt.value > 0) {
						alert.progressText.text = Game.instance.text.GetText("paused");

						// The TimeSpan conversion gives back the same milliseconds. It only
						// changes the type.
						var d = TimeSpan.FromMilliseconds(slot.End.value - slot.PausedAt.value);
						double time = d.TotalMilliseconds;
						double progressValue = 1.0 - (time / (slot.End.value - slot.Begin.value));
						alert.progressBar.value = (float)progressValue;
						
						// The gem cost is reread every update, and button2.gemsCost is kept equal
						// to the label.
						long gems = slot.instantGemCost;
						alert.gemsButton.text = Utils.FormatNumber(gems, ',');
						// TextMeshPro regenerates the text mesh right away, so the new label shows
						// in this frame.
						alert.gemsButton.buttonText.ForceMeshUpdate();
						alert.gemsButton.interactable = !slot.isWaitingForServer && Game.instance.user.CanPayWithGems();
						alert.negativeButton.interactable = !slot.isWaitingForServer && Game.instance.user.CanCancelCraft();
						alert.config.button2.gemsCost = gems;
					}
					else if (slot.End.value > 0) {
						// For a running slot, remaining time is LocalCompleteAt minus
						// DateTime.Now. For example, a 60000 ms job with 15000 ms left gives
						// progress 1 - 15000/60000 = 0.75. Past the end, time is negative, the bar
						// value goes above 1, and the text shows "0s".
						if (!slot.isWaitingForServer) {
							var diff = slot.LocalCompleteAt.Get() - DateTime.Now;
						
							double time = diff.TotalMilliseconds;
							double progressValue = 1 - (time / ((double)slot.End.value - (double)slot.Begin.value));
							alert.progressBar.value = (float)progressValue;
						
							if (time > 0) {
								alert.progressText.text = Utils.FormatTimeSpan(diff, true);
							} else {
								alert.progressText.text = "0s";
							}
						}
						else {
							// While waiting for the server, the full job length is shown and the
							// bar is reset to 0. The isWaitingForServer checks below keep both
							// buttons disabled in that state.
							var diff = TimeSpan.FromMilliseconds(slot.End.value - slot.Begin.value);
							alert.progressText.text = Utils.FormatTimeSpan(diff, true);
							alert.progressBar.value = 0;
						}
				
						long gems = slot.instantGemCost;
						alert.gemsButton.text = Utils.FormatNumber(gems, ',');
						alert.gemsButton.buttonText.ForceMeshUpdate();
						alert.gemsButton.interactable = !slot.isWaitingForServer && Game.instance.user.CanPayWithGems();
						alert.negativeButton.interactable = !slot.isWaitingForServer && Game.instance.user.CanCancelCraft();
						alert.config.button2.gemsCost = gems;
					}
				}
				else if (quest != null) {
					// A quest counts as finished when its State is "done". It closes the same two
					// windows as a finished slot.
					alert.progressBar.gameObject.SetActive(quest.State.value == "done" || quest.End.value > 0);
					alert.progressText.gameObject.SetActive(quest.State.value == "done" || quest.End.value > 0);
					if (quest.State.value == "done") {
						WindowManager.instance.RemoveCurrentFullScreenWindow();
						WindowManager.instance.RemovePopupWindow();
					}
					else if (quest.End.value > 0) {
						// Uses the same remaining-time formula as the slot path. Unlike that path,
						// there is no "0s" clamp, so the raw remaining span is formatted.
						var diff = quest.LocalCompleteAt.Get() - DateTime.Now;
											
						double time = diff.TotalMilliseconds;
						double progressValue = 1 - (time / ((double)quest.End.value - (double)quest.Begin.value));
						alert.progressBar.value = (float)progressValue;
											
						alert.progressText.text = Utils.FormatTimeSpan(diff, true);
						
						// With FreeSpeedUp the cost is 0 and, further down, the label is replaced
						// by the localized "free" text.
						long gems =  Game.instance.user.FreeSpeedUp ? 0 : quest.instantGemCost;
						alert.gemsButton.text = Utils.FormatNumber(gems, ',');
						alert.customImageLayout.gameObject.SetActive(false);
						
						// The rewarded-video layout is used only when the ad cap is not reached,
						// the build is not Amazon and the speed-up is not free.
						if (!AdLimits.HasReachedCap(AdLimits.Type.Fyber) && !BellanorNative.isAmazon && !Game.instance.user.FreeSpeedUp) {
							// switchedAnims limits the button setup and the animation swap to one
							// time per alert, even though this callback runs on every update.
							if(!alert.switchedAnims)
								PopupUtils.AddRewardedVideoButton(alert);
							if(!alert.switchedAnims) {
								alert.switchedAnims = true;
								// Replaces the standard open and close clips with the video-layout
								// versions and plays the new opening clip. WindowTransition gets
								// the same clips, so closing uses the matching animation.
								Animation anim =  alert.GetComponent<Animation>();
								anim.Stop();
								anim.RemoveClip("WindowUp");
								anim.RemoveClip("WindowDown");
								anim.AddClip(alert.RVDWinUpAnim, "WindowUpRVD");
								anim.AddClip(alert.RVDWinDownAnim, "WindowDownRVD");
								anim.Play("WindowUpRVD");

								alert.GetComponent<WindowTransition>().transitionIn = alert.RVDWinUpAnim;
								alert.GetComponent<WindowTransition>().transitionOut = alert.RVDWinDownAnim;
							}
							// The layout tweaks below assign fixed values, so repeating them on
							// every update leaves the result unchanged.
							alert.innLady.SetActive(true);
							alert.gemsConfirm.confirmButton.GetComponent<RectTransform>().sizeDelta = new Vector2(alert.gemsButton.GetComponent<RectTransform>().sizeDelta.x, alert.gemsButton.GetComponent<RectTransform>().sizeDelta.y);
							alert.gemsButtonPanel.anchoredPosition3D = new Vector3(alert.gemsButtonPanel.anchoredPosition3D.x, -8.4f, alert.gemsButtonPanel.anchoredPosition3D.z);
							alert.gemsButtonPanel.localScale = new Vector3(0.7f, 0.7f, 0.7f);
							alert.CompleteNowText.gameObject.SetActive(true);
							alert.CompleteNowText.text = Game.instance.data.GetText("speed_up_instant");
							alert.InnLadyWatchVideoText.text = Game.instance.data.GetText("quest_video_speedup_text");
							alert.gemsConfirm.confirmButton.buttonText.enableAutoSizing = false;
							alert.gemsConfirm.confirmButton.buttonText.fontSize = 32;
							alert.progressRect.transform.localPosition = new Vector3(0,-25.35f,0);
							alert.progressRect.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
							
						}
						
						if (config.button3 != null) {
							config.button3.action = () => {
								
							};
						}
						
						// In free mode the label becomes "free" and the button object is renamed
						// "FreeGemsButton".
						if(Game.instance.user.FreeSpeedUp) {
							alert.gemsButton.text = Game.instance.text.GetText("free");
							alert.gemsButton.name = "FreeGemsButton";
						}
						
						alert.gemsButton.buttonText.ForceMeshUpdate();
						alert.config.button2.gemsCost = gems;
						alert.middleLeftImage.gameObject.SetActive(true);
					}
				}
			};
			// The gems button runs onFinish through Utils.Fire.
			config.button2.action += () => {
				Utils.Fire(onFinish);
			};
			return AlertPopupControl.Show(config);
		}

		/// <summary>
		/// Makes room for the rewarded-video button in the bottom panel and shows it disabled with
		/// a loading animation. EnableRewardedVideoButton or DisableRewardedVideoButton later moves
		/// it out of that waiting state.
		/// </summary>
		public static void AddRewardedVideoButton(AlertPopupControl alert) {
		
			RectTransform rT = alert.bottomPanelLayout.GetComponent<RectTransform>();
			rT.offsetMin = new Vector2(rT.offsetMin.x, 11.5f);
			rT.offsetMax = new Vector2(-24, rT.offsetMax.y);
			rT.localPosition = Vector3.zero;
			
			alert.bottomPanelLayout.spacing = 293;
			
			alert.RewardedAdButton.gameObject.SetActive(true);
			alert.RewardedAdButton.text = Game.instance.data.GetText("watch_video");
			alert.RVButtonText.text = Game.instance.data.GetText("button_quest");
			// For example, a videoAdQuestTimeReduction of 0.25 gives the label "-25%".
			alert.RVReductionPercentage.text = "-" + (Game.instance.data.constants.videoAdQuestTimeReduction * 100f) + "%";
			alert.RewardedAdButton.interactable = false;
			alert.bottomPanelLayout.enabled = true;
			// The loader is started only if it is not already active, so repeated calls do not
			// restart its animation.
			if(!alert.RVDLoader.gameObject.activeSelf) {
				alert.RVDLoader.gameObject.SetActive(true);
				alert.RVDLoader.GetComponent<Animation>().Play();
			}
		}
		
		/// <summary>
		/// Makes the video button pressable and stops the loader that AddRewardedVideoButton
		/// started.
		/// </summary>
		public static void EnableRewardedVideoButton(AlertPopupControl alert) {
			alert.RewardedAdButton.interactable = true;
			alert.bottomPanelLayout.enabled = true;
			if(alert.RVDLoader.gameObject.activeSelf) {
				alert.RVDLoader.gameObject.SetActive(false);
				alert.RVDLoader.GetComponent<Animation>().Stop();
			}
		}
		
		/// <summary>
		/// Hides the video button and stops the loader.
		/// </summary>
		public static void DisableRewardedVideoButton(AlertPopupControl alert) {
			// The layout group is switched off before the gems button is resized and moved, so the
			// group does not override the manual width of 154 and x of 571.75.
			alert.bottomPanelLayout.enabled = false;
			
			RectTransform rtG = alert.gemsButton.GetComponent<RectTransform>();
			rtG.sizeDelta = new Vector2(154, rtG.sizeDelta.y);
			rtG.anchoredPosition3D = new Vector3(571.75f, rtG.anchoredPosition3D.y, rtG.anchoredPosition3D.z);
			
			alert.RewardedAdButton.gameObject.SetActive(false);
			if(alert.RVDLoader.gameObject.activeSelf) {
				alert.RVDLoader.gameObject.SetActive(false);
				alert.RVDLoader.GetComponent<Animation>().Stop();
			}
		}
		
		/// <summary>
		/// Offers an energy refill for gems. The cancel button has no action.
		/// </summary>
		public static AlertPopupControl EnergyRefillPopupShow(Action onConfirm) {
			var config = new AlertPopupControl.Config();
			config.topImage = "icon_energy";
			config.title = Game.instance.text.GetText("refill_energy_title");
			config.body = Game.instance.text.GetText("refill_energy");
			config.isFullscreen = false;
			// Blur is skipped whenever any UI layer is current, and used only when the current
			// layer is None.
			config.ignoreBlur = !(WindowManager.instance.stacksManager.currentLayer == WindowStacksManager.UILayer.None);
			config.onExit += () => {
				energyRefillRef--;
			};
			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = AlertPopupControl.Button.Mode.Negative;
			config.button1.text = Game.instance.text.GetText("cancel");
			config.button2 = new AlertPopupControl.Button();
			config.button2.mode = AlertPopupControl.Button.Mode.Gems;
			// The number of energy effects is capacity minus current energy, for example 50 - 12 =
			// 38, launched from the pointer position converted through the fullscreen stack's
			// camera.
			config.button2.action += () => {
				Camera cam = WindowManager.instance.stacksManager.fullscreenStack.baseCanvas.worldCamera;
				Game.instance.fxManager.EnergyFxToTarget((int)((long)Game.instance.user.Modifier.value["energy_capacity"] - (long)Game.instance.user.Energy), cam.ScreenToWorldPoint(
						Input.mousePosition), cam);
				Utils.Fire(onConfirm);
				energyRefillRef--;
			};
			config.button2.gemsCost = Game.instance.user.RefillEnergyCost;
			config.button2.text = Utils.FormatNumber(Game.instance.user.RefillEnergyCost, ',');
			// The counter is raised before Show, and it is lowered again by the exit or gems
			// action.
			energyRefillRef++;
			return AlertPopupControl.Show(config);
		}

		/// <summary>
		/// Offers to unlock the next crafting slot for gold or gems. The count of unlocked slots is
		/// used both as the index of the next slot's data and as the index into Slots. With 3
		/// unlocked slots, it uses FindCraftSlot(3), the title shows 4 and the handler watches
		/// Slots[3].
		/// </summary>
		public static AlertPopupControl UnlockCraftingSlotPopupShow(Action onUnlocked = null) {
			int sUnlockCount = Game.instance.user.Slots.Count(x => x.Locked.value == false);
			SlotData slotData = Game.instance.data.FindCraftSlot(sUnlockCount);
			var config = new AlertPopupControl.Config();
			config.isFullscreen = false;
			config.topImage = "icon_crafting";
			config.topImageShadow = true;
			config.title = string.Format(Game.instance.text.GetText("slot_add_craft"), Utils.FormatNumber(sUnlockCount+1, ','));
			config.body = Game.instance.text.GetText("slot_add_craft_description");
			config.buttonMiddleText = Game.instance.text.GetText("or");
			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = AlertPopupControl.Button.Mode.GoldAdvanced;
			config.button1.goldCost = slotData.gold;
			config.button1.text = Utils.abreviateNumber(slotData.gold);
			// Gold is allowed only when the player's level reaches the slot's level and the
			// forced-unlock flag is off. With the flag on, the gems button costs 0 and reads
			// "free".
			config.button1.interactable = Game.instance.user.Level >= slotData.level && !Game.instance.user.ForceCanUnlockCraftingSlot;
			config.button1.action += () => {
				Game.instance.ServerSend("command", "UnlockNextSlot", "useGems", false, "gemsPrediction", 0, "kind", "slots");
				if (onUnlocked != null) {
					// onUnlocked is tied to the next slot's Locked change event, so it runs when
					// that value changes after the server command. Each press adds another
					// handler.
					Game.instance.user.Slots[sUnlockCount].Locked.onChange += (object sender, CallbackArg e) => {
						Utils.Fire(onUnlocked);
					};
				}
			};
			// A locked gold button shows the required level on a level badge instead of the plain
			// "add" title.
			if (!config.button1.interactable) {
				config.button1.title = Game.instance.text.GetText("slot_unlock_at");
				config.button1.customImage = "level_player_empty";
				config.button1.customText = Utils.FormatNumber(slotData.level, ',');
			}
			else {
				config.button1.title = Game.instance.text.GetText("slot_add");
			}
			config.button2 = new AlertPopupControl.Button();
			config.button2.name = "BuyWithGemsCraftSlotButton";
			config.button2.mode = AlertPopupControl.Button.Mode.GemsAdvanced;
			config.button2.gemsCost = Game.instance.user.ForceCanUnlockCraftingSlot ? 0 : slotData.gems;
			// The gems button is titled "add now" when gold is not available yet, and "add" when
			// both options are open.
			config.button2.title = config.button1.interactable ? Game.instance.text.GetText("slot_add") : Game.instance.text.GetText("slot_add_now");
			config.button2.text = Game.instance.user.ForceCanUnlockCraftingSlot ? Game.instance.text.GetText("free") : Utils.FormatNumber(slotData.gems, ',');
			config.button2.action += () => {
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_CollectGems);
				Game.instance.ServerSend("command", "UnlockNextSlot", "useGems", true, "gemsPrediction", slotData.gems, "kind", "slots");
				if (onUnlocked != null) {
					Game.instance.user.Slots[sUnlockCount].Locked.onChange += (object sender, CallbackArg e) => {
						Utils.Fire(onUnlocked);
					};
				}
			};
			config.onExit = () => {
			};
			return AlertPopupControl.Show(config);
		}
		
		/// <summary>
		/// Works like the crafting-slot unlock but for quest slots, sending kind "quests". It has
		/// no completion callback and no forced-unlock path.
		/// </summary>
		public static AlertPopupControl UnlockQuestSlotPopupShow() {
			int qUnlockCount = Game.instance.user.Quests.Count(x => x.Locked.value == false);
			SlotData slotData = Game.instance.data.FindQuestSlot(qUnlockCount);
			var config = new AlertPopupControl.Config();
			config.isFullscreen = false;
			config.ignoreBlur = true;
			config.topImage = "icon_adventure";
			config.topImageShadow = true;
			config.title = string.Format(Game.instance.text.GetText("slot_add_quest"), Utils.FormatNumber(qUnlockCount+1, ','));
			config.body = Game.instance.text.GetText("slot_add_quest_description");
			config.buttonMiddleText = Game.instance.text.GetText("or");
			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = AlertPopupControl.Button.Mode.GoldAdvanced;
			config.button1.goldCost = slotData.gold;
			config.button1.text = Utils.abreviateNumber(slotData.gold);
			// Here the gold option depends on the player's level alone.
			config.button1.interactable = Game.instance.user.Level >= slotData.level;
			config.button1.action += () => {
				Game.instance.ServerSend("command", "UnlockNextSlot", "useGems", false, "gemsPrediction", 0, "kind", "quests");
			};
			if (!config.button1.interactable) {
				config.button1.title = Game.instance.text.GetText("slot_unlock_at");
				config.button1.customImage = "level_player_empty";
				config.button1.customText = Utils.FormatNumber(slotData.level, ',');
			}
			else {
				config.button1.title = Game.instance.text.GetText("slot_add");
			}
			config.button2 = new AlertPopupControl.Button();
			config.button2.name = "BuyWithGemsButton";
			config.button2.mode = AlertPopupControl.Button.Mode.GemsAdvanced;
			config.button2.gemsCost = slotData.gems;
			config.button2.title = config.button1.interactable  ? Game.instance.text.GetText("slot_add") : Game.instance.text.GetText("slot_add_now");
			config.button2.text = Utils.FormatNumber(slotData.gems, ',');
			config.button2.action += () => {
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_CollectGems);
				Game.instance.ServerSend("command", "UnlockNextSlot", "useGems", true, "gemsPrediction", slotData.gems, "kind", "quests");
			};
			config.onExit = () => {
			};
			return AlertPopupControl.Show(config);
		}
		
		/// <summary>
		/// Shows a text-input dialog with the given placeholder, info text, character limit and
		/// validation. The confirm button gets no action here.
		/// </summary>
		public static AlertPopupControl TextInputPopupShow(string title, string placeholder, string info, string confirm, int characterLimit, InputField.CharacterValidation validation, bool showExit, bool canExit, bool isFullscreen = true) {
			var config = new AlertPopupControl.Config();
			config.showExit = showExit;
			config.canExit = canExit;
			config.isFullscreen = isFullscreen;

			config.title = title;
			config.useInput = true;
			config.inputPlaceholder = placeholder;
			config.inputInfo = info;
			config.inputLimit = characterLimit;
			config.inputValidation = validation;
			
			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = AlertPopupControl.Button.Mode.Positive;
			config.button1.text = confirm;
			return AlertPopupControl.Show(config);
		}
		
		/// <summary>
		/// Announces a high-quality craft result. It always has an OK button and offers a paid
		/// upgrade to the next quality when one is allowed.
		/// </summary>
		public static EventPopupControl ExceptionalCraftPopup(long slotIndex, long quality, long gemsCost, InventoryItem ii, Action onExit, Action onOk, Action onUpgrade) {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Popup;
			config.closeOnAction = false;
			config.onExit = onExit;
			config.delayButtons = true;
			config.showGems = true;
			config.title = Game.instance.text.GetText("high_quality_popup");
			config.topDescription = Game.instance.text.GetText("high_quality_popup_body");
			config.middleDescription = string.Format("{0} {1}", Utils.FormatTitle(Game.instance.data.GetText("item_quality_" + quality), false), Utils.FormatTitle(ii.itemData.name, false));
			config.itemUid = ii.itemData.uid;
			config.itemQuality = Convert.ToInt32(quality);
			config.showInfoButton = true;
			// The result is shareable only at QUALITY5 or higher.
			config.shareable = quality >= InventoryItem.QUALITY5;

			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text = Game.instance.text.GetText("ok", true, true, true);
			config.button1.action += () => {
				Utils.Fire(onOk);
			};

			// The upgrade button exists only when quality is above the item's MinQuality and below
			// QUALITY5. For example, a MinQuality of 1 and quality 1 gives no upgrade, while
			// quality 2 offers the upgrade to quality 3.
			if (quality > ii.MinQuality && quality < InventoryItem.QUALITY5) {
				config.button2 = new EventPopupControl.Button();
				config.button2.mode = EventPopupControl.Button.Mode.Gems;
				config.button2.gemsCost = gemsCost;
				config.button2.text = Utils.FormatNumber(gemsCost, ',');
				config.button2.gemsBannerTitle = Game.instance.data.GetText("upgrade_to");
				config.button2.gemsBannerText = Game.instance.data.GetText("item_quality_" + (quality+1));
				config.button2.action += () => {
					Utils.Fire(onUpgrade);
				};
			}
			
			var popup = EventPopupControl.Show(config);
			// qualitiesMaterial is indexed by quality. The banner also uses quality + 1, which the
			// check above caps at QUALITY5.
			popup.middleDescription.fontSharedMaterial = popup.qualitiesMaterial[quality];
			if (popup.config.button2 != null) {
				popup.gemsButtonContent.gameObject.SetActive(true);
				popup.gemsBannerContent.gameObject.SetActive(true);
				popup.gemsBannerText.fontSharedMaterial = popup.qualitiesMaterial[(quality + 1)];
			}
			
			return popup;
		}
		
		/// <summary>
		/// Announces a blueprint, titled differently when it came from a chest. A positive
		/// itemLevelUpRecipeAmount replaces the item name with the duplicate-blueprint text, where
		/// the amount is followed by the TextMeshPro sprite tag "&lt;sprite=0&gt;".
		/// </summary>
		public static EventPopupControl UnlockNewRecipePopup(string itemUid, Action onExit, bool isChest = false, long itemLevelUpRecipeAmount = 0) {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Fullscreen;
			config.title = (isChest) ? Game.instance.text.GetText("blueprint_discovered") : Game.instance.text.GetText("blueprint_unlocked");
			config.topDescription = string.Empty;
			config.closeOnAction = true;
			config.onExit = onExit;
			ItemData itemData = Game.instance.data.FindItem(itemUid);
			config.middleDescription = (itemLevelUpRecipeAmount > 0) ? string.Format(Game.instance.text.GetText("duplicate_blueprint"), itemLevelUpRecipeAmount.ToString() + " <sprite=0>") : Utils.FormatTitle(itemData.name, false);
			config.isBlueprint = true;
			config.itemUid = itemUid;
			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text = Game.instance.text.GetText("ok", true, true, true);

			// The unlock sound plays as the popup is built, before it is shown.
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_AchievementUnlock);
			return EventPopupControl.Show(config);
		}
		
		/// <summary>
		/// Shows an item taken from a chest, as quality, name and quantity joined by spaces.
		/// </summary>
		public static EventPopupControl OpenChestItemPopup(ItemData iData, int quantity, int quality, Action onExit) {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Fullscreen;
			config.closeOnAction = true;
			config.onExit = onExit;
			// A quality of 0 or a quantity of 1 leaves an empty part but keeps its space. For
			// example, quality 0 and quantity 3 give " Name x3".
			config.middleDescription = string.Format("{0} {1} {2}", (quality > 0) ? Utils.FormatTitle(Game.instance.data.GetText("item_quality_" + quality), false) : string.Empty, Utils.FormatTitle(iData.name, false), (quantity > 1) ? "x" + quantity : string.Empty);
			config.itemUid = iData.uid;
			config.itemQuality = quality;
			// The info button is hidden for items of type "si".
			config.showInfoButton = iData.type != "si";

			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text = Game.instance.text.GetText("ok", true, true, true); 
			EventPopupControl popup = EventPopupControl.Show(config);
			popup.middleDescription.fontSharedMaterial = popup.qualitiesMaterial[quality];
			
			return popup;
		}
		
		/// <summary>
		/// Marks the fusion slot as seen before showing, so the flag is set even if the popup is
		/// never answered. OK only closes the popup, while Collect closes it and opens ViewFusion
		/// on this slot.
		/// </summary>
		public static EventPopupControl FusionCompletePopup(GameModule module, Slot fusionSlot) {
			fusionSlot.hasSeenContextPopup = true;
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Popup;
			config.title = Game.instance.text.GetText("fusion_complete_title");
			config.topDescription = Game.instance.text.GetText("fusion_complete_description");
			config.closeOnAction = false;
			// The rendered object's name is the module asset name with "Popup" appended.
			config.goNameRT = string.Format("{0}Popup", module.module.GetAssetName());
			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text =  Game.instance.text.GetText("ok", true, true, true);
			config.button1.action += () => {
				WindowManager.instance.RemovePopupWindow();
			};
			config.button2 = new EventPopupControl.Button();
			config.button2.mode = EventPopupControl.Button.Mode.Positive;
			config.button2.text =  Game.instance.text.GetText("call_to_action_collect");
			config.button2.action += () => {
				WindowManager.instance.RemovePopupWindow();
				ViewFusion view = Game.instance.views.ViewCreate<ViewFusion>();
				view.fusionSlot = fusionSlot;
				view.ViewShow();
			};

			return EventPopupControl.Show(config);
		}

		/// <summary>
		/// Reports a finished module upgrade and marks the user's ModuleUpgrade slot as seen. The
		/// text and image describe the next level, Level + 1.
		/// </summary>
		public static EventPopupControl ModuleCompletePopup(GameModule module) {
			Game.instance.user.ModuleUpgrade.hasSeenContextPopup = true;
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Popup;
			config.title = Game.instance.text.GetText("upgrade_complete_title");
			config.topDescription = string.Format(Game.instance.text.GetText("upgrade_complete_description"), module.module.Data.name, module.module.Level + 1);
			config.closeOnAction = true;
			// The id is saved before any upgrade so the module can be found again if the upgrade
			// replaces it.
			var moduleId = module.module.Id;
			var assetName = Module.GetAssetName(module.module.Data.family, module.module.Data.level + 1);
			config.imageName = assetName;
			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text =  Game.instance.text.GetText("call_to_action_deploy");
			config.button1.action += () => {
				// Deploying ends the upgrade slot's crafting and applies the upgrade at that
				// slot's index. If there is no room, the player gets the upgrade footprint and an
				// error message instead.
				if(module.CanUpgrade()) {
					Slot upgSlot = Game.instance.user.ModuleUpgrade;
					upgSlot.EndCrafting();
					module.ExecuteUpgrade(upgSlot.Index);
					
					if(module != null) {
						module.selectionMode = GameModule.SelectionMode.Selected;
					} else {
						// since module was destroyed, get new one
						LayoutWorkshop workshop = Game.instance.views.GetLayout<LayoutWorkshop>();
						// The lookup goes through the workshop layout and its shop view. If either
						// is missing, nothing is selected.
						ViewShop shop = (workshop != null) ? workshop.ViewShop : null;
						module = (shop != null) ? shop.FindGameModule(moduleId) : null;
						if (module != null) {
							module.selectionMode = GameModule.SelectionMode.Selected;
						}
					}
				} else {
					module.ShowUpgradeFootPrint();
					Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_upgrade_no_space"), InfoPanel.MessageType.Error);
				}
			};
			
			return EventPopupControl.Show(config);
		}

		/// <summary>
		/// Announces an exclusive reward. For the giver "cleared_adventure", rewardData is read as
		/// an adventure id and its name fills the trophy text. Any other giver string is inserted
		/// as is.
		/// </summary>
		public static EventPopupControl ExclusiveRewardPopup(ExclusiveRewardEvent e) {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Popup;
			config.title = Game.instance.text.GetText("claim_reward_title");
			if (e.giver == "cleared_adventure") {
				var adventure = Game.instance.data.FindAdventure(e.rewardData);
				config.topDescription = string.Format(Game.instance.text.GetText("reward_trophy"), adventure.name);
			}
			else {
				config.topDescription = string.Format(Game.instance.text.GetText("claim_reward_description"), e.giver);
			}
			config.closeOnAction = true;

			// Only module rewards set a description and an image. The module is also recorded as
			// not yet seen in the recent-unlock tracker.
			if (e.rewardType == "module") {
				var module = Game.instance.user.FindModuleById(e.rewardId);
				Game.instance.recentUnlockManager.modules.AddNotSeen(module.Data);
				config.middleDescription = Game.instance.text.GetModuleText(module.Data);
				string assetName = Module.GetAssetName(module.Data.family, module.Data.level);
				config.goNameRT = string.Format("{0}Popup", assetName);
				config.imageName = assetName;
			}
			
			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text =  Game.instance.text.GetText("continue");
			
			return EventPopupControl.Show(config);
		}
		
		/// <summary>
		/// Explains one item level-up bonus. The unlock type picks the title, description and icon,
		/// and types other than the six handled here get only the item and the OK button.
		/// </summary>
		public static EventPopupControl ItemUnlockPopup(ItemUnlockData unlock, InventoryItem ii, long quality) {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Popup;
			config.closeOnAction = true;
			if (unlock.type == ItemUnlockData.Type.Time) {
				config.title = Game.instance.text.GetText("item_level_up_time_description");
				config.middleDescription = string.Format("-{0}%", unlock.bonus);
				config.middleDescriptionImage = "icon_time";
			}
			else if (unlock.type == ItemUnlockData.Type.Price) {
				config.title = Game.instance.text.GetText("item_level_up_price_description");
				config.middleDescription = string.Format("+{0}%", unlock.bonus);
				config.middleDescriptionImage = "icon_coin";
			}
			else if (unlock.type == ItemUnlockData.Type.Quality) {
				config.title = Game.instance.text.GetText("item_level_up_quality_description");
				config.topDescription = Game.instance.text.GetText("item_level_up_quality_description2");
			}
			else if (unlock.type == ItemUnlockData.Type.Resource) {
				config.title = Game.instance.text.GetText("item_level_up_resource_description");
				config.middleDescription = string.Format("-{0}", unlock.bonusQuantity);
				config.middleDescriptionImage = unlock.bonus;
			}
			else if (unlock.type == ItemUnlockData.Type.Power) {
				config.title = Game.instance.text.GetText("item_level_up_power_description", true, true, true);
				config.middleDescription = string.Format(Game.instance.text.GetText("item_level_up_power_description2"), Game.instance.text.GetText("item_quality_"+unlock.bonusQuantity),
					Game.instance.text.GetPowerName(unlock.bonus));
				// Customers holding this item at the required quality get their hero powers reset,
				// so the new power is taken into account.
				for (int i = 0; i < Game.instance.user.Customers.Count; ++i) {
					Customer customer = Game.instance.user.Customers[i];
					if (customer.HasRequiredItem(ii.Uid, unlock.bonusQuantity)) {
						customer.ResetHeroPowers();
					}
				}
				// If the bonus name ends in a digit, that last character is replaced by "1" to
				// pick the icon. For example, "x12" becomes "x11" and "abc3" becomes "abc1", while
				// a name ending in a letter is used unchanged.
				string lastChar = unlock.bonus.Substring(unlock.bonus.Length-1);
				int parsedInt = 0;
				bool isInt = int.TryParse(lastChar, out parsedInt);
				config.middleDescriptionImage = isInt ? unlock.bonus.Substring(0, unlock.bonus.Length-1)+"1" : unlock.bonus;
			}
			else if (unlock.type == ItemUnlockData.Type.PvPPower) {
				config.title = Game.instance.text.GetText("item_level_up_power_description", true, true, true);
				var pwData = Game.instance.data.FindPvPPower(unlock.bonus);
				config.middleDescription = string.Format(Game.instance.text.GetText("item_level_up_power_description2"), Game.instance.text.GetText("item_quality_"+unlock.bonusQuantity),
					Game.instance.text.GetPvpPowerName(pwData));
				// Does the same as the Power branch, but resets PvP powers and names the power
				// through the PvP power data.
				for (int i = 0; i < Game.instance.user.Customers.Count; ++i) {
					Customer customer = Game.instance.user.Customers[i];
					if (customer.HasRequiredItem(ii.Uid, unlock.bonusQuantity)) {
						customer.ResetHeroPvPPowers();
					}
				}
				string lastChar = unlock.bonus.Substring(unlock.bonus.Length-1);
				int parsedInt = 0;
				bool isInt = int.TryParse(lastChar, out parsedInt);
				config.middleDescriptionImage = isInt ? unlock.bonus.Substring(0, unlock.bonus.Length-1)+"1" : unlock.bonus;
			}

			config.itemUid = ii.Uid;
			config.itemQuality = Convert.ToInt32(quality);

			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text =  Game.instance.text.GetText("ok", true, true, true);

			var popup = EventPopupControl.Show(config);
			// A resource bonus that is not an item key is loaded as a plain image. An item
			// resource instead gets a small cloned item control in the image's place.
			if (unlock.type == ItemUnlockData.Type.Resource) {
				if (!Game.instance.data.items.ContainsKey(unlock.bonus)) {
					popup.middleDescriptionImage.gameObject.SetActive(true);
					popup.middleDescriptionImage.LoadAsync(unlock.bonus);
				}
				else {
					popup.middleDescriptionImage.GetComponent<Image>().enabled = false;
					var c = Control.Clone(popup.itemPrefab, true);
					var itemData = Game.instance.data.Items[unlock.bonus];
					// The quality comes from the recipe: i1q if the resource is item1, otherwise
					// i2q.
					c.quality = ii.itemData.item1 == itemData.uid ? ii.itemData.i1q : ii.itemData.i2q;
					c.data = itemData;
					c.SetParent(popup.middleDescriptionImage.GetComponent<RectTransform>());
					c.size = ItemControl.Size.Small;
				}
			}
			
			return popup;
		}

		/// <summary>
		/// Shows the daily gem gift.
		/// </summary>
		public static EventPopupControl DailyGemsPopup(long gems) {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Popup;
			config.title = Game.instance.text.GetText("daily_gems_title");
			config.topDescription = Game.instance.text.GetText("daily_gems_body");
			config.closeOnAction = true;
			config.showGems = true;
			config.imageName = "offer0";
			config.middleDescriptionImage = "icon_gem";
			config.middleDescription = string.Format("x{0}", Utils.FormatNumber(gems, ','));
			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text =  Game.instance.text.GetText("ok", true, true, true);
			var popup = EventPopupControl.Show(config);
			// As soon as the popup is shown, 10 gem effects fly from its image and the local gem
			// balance is raised by gems. None of this waits for a button press.
			Game.instance.fxManager.GemsFxToGemsTarget(10, popup.image.transform.position, WindowManager.instance.currentCamera);
			Game.instance.user.Gems.Set((long)Game.instance.user.Gems + gems);

			return popup;
		}

		/// <summary>
		/// Shows the daily fragment notice. When used for a bag-opening event, the description
		/// moves into the title and the top text is left empty.
		/// </summary>
		public static EventPopupControl DailyFragmentPopup(bool isOpenBagEvent = false) {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Popup;
			config.title = isOpenBagEvent ? Game.instance.text.GetText("fragment_popup_description") : Game.instance.text.GetText("fragment_popup_title");
			config.topDescription = isOpenBagEvent ? string.Empty : Game.instance.text.GetText("fragment_popup_description");
			config.closeOnAction = true;
			config.imageName = "fragment.$ns";

			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text =  Game.instance.text.GetText("ok", true, true, false);
			// Every streak that is a multiple of 7 (7, 14, and also 0) chains the mystery-bag
			// popup when this one closes, except for bag-opening events.
			if (Game.instance.user.dailyGoal.streak % 7 == 0 && !isOpenBagEvent) {
				config.onExit += () => {
					MysteryBagPopup();
				};
			}
			return EventPopupControl.Show(config);
		}

		/// <summary>
		/// Offers the streak reward bag, chosen by player level.
		/// </summary>
		public static EventPopupControl MysteryBagPopup() {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Popup;
			config.title = Game.instance.text.GetText("daily_streak_complete");
			config.topDescription = Game.instance.text.GetText("daily_streak_complete_description");
			config.closeOnAction = true;
			string bagUid;
			long userLevel = Game.instance.user.Level;
			// Levels above 34 get "bag_wondrous", levels 25 to 34 get "bag_mysterious", and all
			// lower levels get "bag_treasure".
			if (userLevel > 34) {
				bagUid = "bag_wondrous";
			} else if (userLevel > 24) {
				bagUid = "bag_mysterious";
			} else {
				bagUid = "bag_treasure";
			}
			config.imageName = "icon_" + bagUid;
			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text =  Game.instance.text.GetText("ok", true, true, false);
			
			config.button2 = new EventPopupControl.Button();
			config.button2.mode = EventPopupControl.Button.Mode.Positive;
			config.button2.text =  Game.instance.text.GetText("open_bag", true, true, false);
			config.button2.action += () => {
				// All windows are destroyed before the chest state starts, so no popup remains
				// over the chest opening.
				WindowManager.instance.DestroyAll();
				var chest = Game.instance.user.FindInventoryItemProxyByUid(bagUid);
				Game.instance.currentChestOpening = chest;
				Game.instance.gameMachine.TransitionTo<StateChest>();
			};

			return EventPopupControl.Show(config);
		}

		/// <summary>
		/// Shows PvP league reward progress with a custom prefab and its data, without the
		/// background effect.
		/// </summary>
		public static EventPopupControl PvpRewardProgressPopup(ObjectControl prefab, PvPRewardProgressControl.RewardData data) {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Popup;
			config.title = Game.instance.text.GetText("pvp_league_reward");
			// When the current bag counter is 0 and at least one bag was won, the number shown is
			// wins per bag times bags won, for example 5 × 2 = 10. Otherwise it is the bags still
			// to win.
			config.topDescription = string.Format(Game.instance.text.GetText("pvp_league_reward_description"), (Game.instance.user.PvPBag == 0 && Game.instance.user.PvPBagsWon > 0) 
				? Game.instance.data.Constants.pvpArenaBagWins * Game.instance.user.PvPBagsWon : Game.instance.user.PvPBagsToWin);
			config.closeOnAction = true;
			config.closeBeforeAction = true;
			config.showBackgroundFx = false;
			config.prefab = prefab;
			config.prefabData = data;

			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text =  Game.instance.text.GetText("continue");
			// Under the same condition, Continue opens the bag reward popup for data.rewardUid.
			config.button1.action += () => {
				if (Game.instance.user.PvPBag == 0 && Game.instance.user.PvPBagsWon > 0) {
					PvpBagRewardPopup(data.rewardUid);
				}
			};

			return EventPopupControl.Show(config);
		}

		/// <summary>
		/// Shows a won PvP bag. Collect only closes the popup, while "open" finds the bag in the
		/// inventory and switches the game into the chest state.
		/// </summary>
		public static EventPopupControl PvpBagRewardPopup(string bagUid) {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Popup;
			config.title = Game.instance.text.GetText("pvp_league_reward");
			config.topDescription = string.Format(Game.instance.text.GetText("pvp_bag_reward_description"), (Game.instance.user.PvPBag == 0 && Game.instance.user.PvPBagsWon > 0) 
				? Game.instance.data.Constants.pvpArenaBagWins * Game.instance.user.PvPBagsWon : Game.instance.user.PvPBagsToWin);
			config.closeOnAction = true;
			config.imageName = string.Format("icon_{0}", bagUid);
			config.middleDescription = Game.instance.text.GetItemNameByUid(bagUid);

			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text =  Game.instance.text.GetText("collect");
			
			config.button2 = new EventPopupControl.Button();
			config.button2.mode = EventPopupControl.Button.Mode.Positive;
			config.button2.text =  Game.instance.text.GetText("quest_chest_open");
			config.button2.action += () => {
				var chest = Game.instance.user.FindInventoryItemProxyByUid(bagUid);
				Game.instance.currentChestOpening = chest;
				Game.instance.gameMachine.TransitionTo<StateChest>();
			};

			return EventPopupControl.Show(config);
		}

		/// <summary>
		/// Shows the crown jewels won as "x" followed by the count, in the image's bottom-right
		/// corner.
		/// </summary>
		public static EventPopupControl PvpCoinsRewardPopup(int coinsWon) {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Popup;
			config.title = Game.instance.text.GetText("pvp_coins_reward");
			config.topDescription = Game.instance.text.GetText("pvp_coins_reward_description");
			config.closeOnAction = true;
			config.imageName = "icon_crownjewel";
			config.imageText = string.Format("x{0}", coinsWon);
			config.imageTextAlignment = TextAlignmentOptions.BottomRight;
			config.imageTextFontSize = 80;

			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text = Game.instance.text.GetText("collect");
			
			return EventPopupControl.Show(config);
		}

		/// <summary>
		/// Announces a new PvP rank.
		/// </summary>
		public static EventPopupControl PvpNewRankPopup(PvPEloLevelData eloData) {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Popup;
			config.title = Game.instance.text.GetText("pvp_new_rank_title");
			config.topDescription = string.Format(Game.instance.text.GetText("pvp_new_rank_desc")+ " {0}", Utils.FormatTitle(Game.instance.text.GetItemNameByUid(eloData.league), false));
			// The honor text is added only when the new Elo is at or above the season reset Elo.
			if (eloData.elo >= Game.instance.data.constants.pvpSeasonResetElo) {
				config.middleDescription = Game.instance.text.GetText("honor_on_defense");
			}
			config.closeOnAction = true;
			// GetPvpRankByElo returns a rank that is shown one higher in both the icon name and
			// the label. Rank 0 gives "icon_rank1.$ns" and "1".
			int rank = Game.instance.user.GetPvpRankByElo(eloData.elo);
			config.imageName = string.Format("icon_rank{0}.$ns", rank + 1);
			config.imageText = (rank + 1).ToString();
			config.imageTextAlignment = TextAlignmentOptions.Top;
			config.imageTextFontSize = 45;

			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text = Game.instance.text.GetText("continue");
			
			return EventPopupControl.Show(config);
		}
		
		/// <summary>
		/// Confirms a gem change or package purchase. The branches are tested in order and the
		/// first match wins, so a support transaction that carries a package uses that package's
		/// branch.
		/// </summary>
		public static EventPopupControl TransactionPopup(long gems, GemsChangeEvent.TxType txType, GemPackageData gData = null, StarterPackageData sData = null, Action onExit = null, 
				CharmPackageData cData = null, BpfPackageData bpfData = null) {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Popup;
			config.closeOnAction = true;

			bool isSupport = txType == GemsChangeEvent.TxType.SupportTx;
			
			// If not a package
			if (isSupport && gData == null && sData == null && bpfData == null && cData == null) {
				config.title = Game.instance.text.GetText("gems_received");
				// gems is treated as the new total here. The amount shown is gems minus the
				// current balance, for example 150 - 100 = 50.
				config.middleDescription = string.Format(Game.instance.text.GetText("received_support"), gems - (long)Game.instance.user.Gems, Game.instance.text.GetText("roulette_gems"));
				config.imageName = "icon_gem";
			}
			else if (txType == GemsChangeEvent.TxType.InviteRewardTx) {
				config.title = Game.instance.text.GetText("gems_received");
				config.middleDescription = string.Format(Game.instance.text.GetText("received_invitereward"),gems - (long)Game.instance.user.Gems);
				config.imageName = "icon_gem";
			}
			else if (txType == GemsChangeEvent.TxType.TapJoy) {
				config.title = Game.instance.text.GetText("gems_received");
				config.middleDescription = string.Format(Game.instance.text.GetText("offer_complete_text"), gems - (long)Game.instance.user.Gems);
				config.imageName = "icon_gem";
			}
			else if (gData != null) {
				if (isSupport) {
					config.title = Game.instance.text.GetText("package_received");
					config.middleDescription = string.Format(Game.instance.text.GetText("received_support"), 1, Game.instance.text.GetGemPackagesText(gData));
				}
				else {
					// If this is the first gem purchase, the bonus is the package gems plus the
					// ceiling of gems × promotionFirstTimeGem, for example 100 + ceil(100 × 0.5) =
					// 150. The flag is cleared so later purchases show the plain amount.
					int gemsBonus = Game.instance.user.wasFirstGems ? gData.gems + Mathf.CeilToInt(gData.gems * Game.instance.data.Constants.promotionFirstTimeGem) : gData.gems;
					Game.instance.user.wasFirstGems = false;

					config.title = string.Format(Game.instance.text.GetText("package_purchase"), Game.instance.text.GetGemPackagesText(gData));
					config.middleDescription = string.Format(Game.instance.text.GetText("package_content"), 
						gemsBonus, 
						Game.instance.text.GetText("roulette_gems"), Game.instance.text.GetGemPackagesText(gData));
				}
				config.imageName = gData.uid;
			} 
			else if (sData != null) {
				if (isSupport) {
					config.title = Game.instance.text.GetText("package_received");
					config.middleDescription = string.Format(Game.instance.text.GetText("received_support"), 1, sData.name);
				}
				else {
					// The "tutorial" starter package gets its own title, and every starter
					// package's image is its uid followed by "pack".
					config.title = sData.uid != "tutorial" ? string.Format(Game.instance.text.GetText("package_purchase"), sData.name) : Game.instance.text.GetText("tutorial_claim_gems_received");
					config.middleDescription = string.Empty;
				}
				config.imageName = sData.uid + "pack";
			}
			else if(cData != null) {
				if (isSupport) {
					config.title = Game.instance.text.GetText("package_received");
					config.middleDescription = string.Format(Game.instance.text.GetText("received_support"), 1, Game.instance.text.GetCharmPackagesText(cData));
				}
				else {
					config.title = string.Format(Game.instance.text.GetText("package_purchase"), Game.instance.text.GetCharmPackagesText(cData));
					config.middleDescription = string.Empty;
				}
				config.imageName = cData.uid;
			}
			else if (bpfData != null) {
				if (isSupport) {
					config.title = Game.instance.text.GetText("package_received");
					config.middleDescription = string.Format(Game.instance.text.GetText("received_support"), 1, Game.instance.text.GetBPFPackagesText(bpfData));
				}
				else {
					config.title = string.Format(Game.instance.text.GetText("package_purchase"), Game.instance.text.GetBPFPackagesText(bpfData));
					config.middleDescription = Game.instance.text.GetBPFShortDescriptionText(bpfData);
				}
				config.imageName = bpfData.uid;
			}
			

			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text =  Game.instance.text.GetText("ok", true, true, true);

			// The OK and exit actions are attached after Show because they capture the returned
			// popup's image position for the gem effect. Both play the effect and fire onExit.
			var popup = EventPopupControl.Show(config);
			config.button1.action += () => {
				Game.instance.fxManager.GemsFxToGemsTarget(10, popup.image.gameObject.transform.position, WindowManager.instance.stacksManager.popupStack.baseCanvas.worldCamera);
				Utils.Fire(onExit);
			};
			config.onExit = () => {
				Game.instance.fxManager.GemsFxToGemsTarget(10, popup.image.gameObject.transform.position, WindowManager.instance.stacksManager.popupStack.baseCanvas.worldCamera);
				Utils.Fire(onExit);
			};
			
			return popup;
		}
		
		/// <summary>
		/// Clones the "Package_firstGems" prefab and shows it as a popup. Before showing, it
		/// reports the promotion as seen to the server and sets the local flag. If the clone or its
		/// PackageFirstGemsPopupControl is missing, nothing is sent or shown.
		/// </summary>
		public static void FirstGemsPopup() {
			string name = string.Format("Package_{0}", "firstGems");
			var go = Game.instance.assets.CloneGameObject(name);
			if (go != null) {
				var view = go.GetComponent<PackageFirstGemsPopupControl>();
				if (view != null) {
					Game.instance.ServerSend("command", "SeenPromotion", "promotion", "firstGems");
					Game.instance.user.Promotions.firstGems = 1;
					WindowManager.instance.SetPopupWindow(view, false, false);
				}
			}
		}
		
		/// <summary>
		/// Uses the same prefab as FirstGemsPopup but records the "firstGems2" promotion and its
		/// flag instead.
		/// </summary>
		public static void FirstGemsPopup2() {
			string name = string.Format("Package_{0}", "firstGems");
			var go = Game.instance.assets.CloneGameObject(name);
			if (go != null) {
				var view = go.GetComponent<PackageFirstGemsPopupControl>();
				if (view != null) {
					Game.instance.ServerSend("command", "SeenPromotion", "promotion", "firstGems2");
					Game.instance.user.Promotions.firstGems2 = 1;
					WindowManager.instance.SetPopupWindow(view, false, false);
				}
			}
		}
		
		/// <summary>
		/// Announces a PvP skill unlock, with the OK button placed in button2. The Detail button
		/// exists only when the skill's story requirement is above 1 and the user has already
		/// selected a PvP power.
		/// </summary>
		public static EventPopupControl UnlockPvPSkillPopup(ObjectControl prefab, DetailHeroPvpSkillControl.HeroPvpSkillInfo data) {
			var config = new EventPopupControl.Config();
			config.layer = WindowStacksManager.UILayer.Fullscreen;
			config.title = Game.instance.text.GetText("skill_unlocked_title");
			config.topDescription = string.Format(Game.instance.text.GetText("skill_unlocked_description"), data.hero.data.name);
			config.closeOnAction = false;
			config.showBackgroundFx = false;
			config.showGems = true;
			config.prefab = prefab;
			config.prefabData = data;

			config.button2 = new EventPopupControl.Button();
			config.button2.mode = EventPopupControl.Button.Mode.Positive;
			config.button2.text =  Game.instance.text.GetText("ok", true, true, false);
			config.button2.action += () => {
				WindowManager.instance.RemoveCurrentFullScreenWindow();
			};

			if (data.pvpPowerInfo.storyReq > 1 && Game.instance.user.HasSelectedPvPPower()) {
				config.button1 = new EventPopupControl.Button();
				config.button1.mode = EventPopupControl.Button.Mode.Positive;
				config.button1.text =  Game.instance.text.GetText("detail", true, true, false);
				config.button1.name = "PvPSkillUnlockDetailButton";
				// Closes this fullscreen window first, then opens the hero detail view on the PvP
				// abilities tab.
				config.button1.action += () => {
					WindowManager.instance.RemoveCurrentFullScreenWindow();

					var view = Game.instance.views.ViewCreate<ViewDetail>();
					view.hero = data.hero;
					view.openOnPvPAbilitiesTab = true;
					view.ViewShow();
				};
			}

			return EventPopupControl.Show(config);
		}
		
		/// <summary>
		/// Shows the season-end placement and the reward data looked up for that rank.
		/// </summary>
		public static EventPopupControl PvpSeasonRewardPopup(Action onExit, bool isStartup = false, long gems = 0) {
			var config = new EventPopupControl.Config();
			long rank = Game.instance.user.AchievementStats.pvpSeasonRank.value;
			config.layer = WindowStacksManager.UILayer.Popup;
			config.title = Game.instance.text.GetText("season_end_reward_title");
			config.topDescription = string.Format(Game.instance.text.GetText("season_end_placement"), rank);
			config.closeOnAction = true;
			config.prefab = WindowManager.instance.PopupsControls.pvpSeasonRewardsPopup;
			config.prefabData = Game.instance.data.GetRankReward(Game.instance.user.AchievementStats.pvpSeasonRank.value);

			config.button1 = new EventPopupControl.Button();
			config.button1.mode = EventPopupControl.Button.Mode.Positive;
			config.button1.text = Game.instance.text.GetText("continue");
			config.button1.action += () => {
				// At startup, Continue sets the balance to the given gems as an absolute value
				// rather than adding it. Then onExit fires.
				if (isStartup) {
					Game.instance.user.Gems.Set(gems);
				}
				Utils.Fire(onExit);
			};
			return EventPopupControl.Show(config);
		}

		/// <summary>
		/// Tells the player the arena season has ended.
		/// </summary>
		public static AlertPopupControl PvpEndedPopup(Action onExit = null) {
			var config = new AlertPopupControl.Config();
			config.isFullscreen = false;
			config.topImage = "icon_honor";
			config.topImageShadow = true;
			config.middleLeftImage = "Yue";
			config.title = Game.instance.text.GetText("arena_season_ended");
			config.middleRightBody = Game.instance.text.GetText("arena_unavailable") + "\n" + Game.instance.text.GetText("check_back_later");
			config.ignoreUnselect = true;
			// A negative x scale mirrors the left image, and it is reapplied on each update.
			config.updateObj += (alert) => {
				alert.middleLeftImage.gameObject.transform.localScale = new Vector3(-0.85f, 1.25f, 1.0f);
			};
			// onExit replaces the config's exit action only when one is given.
			if (onExit != null) {
				config.onExit = () => {
					Utils.Fire(onExit);
				};
			}
			return AlertPopupControl.Show(config);
		}
		
		/// <summary>
		/// Shows a two-button dialog that cannot be dismissed, since exit is hidden and disabled.
		/// Because closeOnAction is false, a button press does not close it through this config.
		/// Both callbacks are invoked without a null check, so callers pass non-null delegates.
		/// </summary>
		public static AlertPopupControl ShowTwoButtonPopup(string title, string description, string button1Txt, string button2Txt, Action Onbutton1, Action Onbutton2, Action update = null, bool isFullscreen = false, bool ignoreBlur = false, bool ignoreUnselect = false, string topImage = null) 
		{
			var config = new AlertPopupControl.Config();
			config.isFullscreen = isFullscreen;
			config.ignoreBlur = ignoreBlur;
			config.ignoreUnselect = ignoreUnselect;
			config.title = title;
			config.body = description;
			config.update = update;
			config.topImage = topImage;
			config.showExit = false;
			config.canExit = false;
			config.closeOnAction = false;

			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = AlertPopupControl.Button.Mode.Positive;
			config.button1.text = button1Txt;
			config.button1.action += () => {
				Onbutton1();
			};
			config.button2 = new AlertPopupControl.Button();
			config.button2.mode = AlertPopupControl.Button.Mode.Positive;
			config.button2.text = button2Txt;
			config.button2.action += () => {
				Onbutton2();
			};
			return AlertPopupControl.Show(config);
		}
		
	}
}
