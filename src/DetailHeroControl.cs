/*
 * Shows the detail screen for one hero, a Customer held in data. Setting data moves the
 * equipment-change subscriptions from the old hero to the new one, and those changes refresh the
 * survival score and set bonus. OnUpdateUI rebuilds the powers and equipment lists and the level
 * bar, loads the hero body asynchronously, and marks the hero seen the first time. Update runs
 * every frame and picks busy, cooldown or ready status, which drives the heal panel and the idle
 * animation. The arrow buttons cycle through unlocked heroes, and healing sends a gem-paid
 * cooldown reset after a confirmation dialog.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
	public class DetailHeroControl : ObjectControl {
		/// <summary>
		/// When set, OnDestroy marks this view destroyed and closes it, and the exit button closes
		/// it.
		/// </summary>
		public ViewDetail view { get; set; }

		public TextMeshProUGUI heroName;
		public TextMeshProUGUI heroClassType;
		public TextMeshProUGUI heroLevelText;
		public ButtonController exitButton;
		public Transform hdRoot;

		public Slider heroProgress;
		public TextMeshProUGUI progressText;
		public TextMeshProUGUI heroNextLevelText;
		public TextMeshProUGUI nextLevelText;
		public TextMeshProUGUI heroScore;
		public Material boostedScoreMaterial;
		public Material unboostedScoreMaterial;

		public TextMeshProUGUI healText;
		public ButtonController healButton;
		public RectTransform healPanel;

		public ButtonToggleController equipmentsButton;
		public ButtonToggleController powersButton;

		public RectTransform equipmentsPanel;
		public RectTransform powersPanel;
		public TextMeshProUGUI statusText;
		public TextMeshProUGUI statusInfoText;
		public TextMeshProUGUI cooldownInfoText;

		public TextMeshProUGUI powersText;
		public RectTransform powersContent;
		public DetailHeroSkillControl powerPrefab;

		public TextMeshProUGUI equipmentBottomText;
		public TextMeshProUGUI equipmentBottomText2;
		public Image equipmentBottomImage;
		public Material equipmentBottomNormal;
		public Material equipmentBottomPower;

		public TextMeshProUGUI equipmentText;
		public RectTransform equipmentsContent;
		public DetailHeroEquipmentControl equipmentPrefab;

		public ButtonController nextHero;
		public ButtonController prevHero;
		/// <summary>
		/// Unlocked heroes, sorted once in Start; the arrow buttons step through this array.
		/// </summary>
		private Customer[] _heroesSortedList;
		/// <summary>
		/// Set by Array.IndexOf, so it is -1 when the shown hero is not in the list; NextHero then
		/// moves to 0 and PreviousHero wraps to the last hero.
		/// </summary>
		private int _currentHeroIndex;
		
		public Material infoMat;
		public Material unlockedMat;
		public Material lockedMat;
		public Material grayMat;

		public Material desaturate;
		/// <summary>
		/// Private copies of the desaturate material, created lazily so that setting _Contrast does
		/// not change the shared asset.
		/// </summary>
		Material _desaturate;
		Material _powersDesaturate;

		GameObject _heroBody;
		/// <summary>
		/// Handle for the body prefab load; its name tells OnUpdateUI whether the loaded body
		/// belongs to the current hero.
		/// </summary>
		LoadingReference _bodyReference;

		public Material fontReady;
		public Material fontBusy;

		SkeletonAnimation _skeletonAnim;
		/// <summary>
		/// Seconds spent in the ready state since the last idle2 play, compared against
		/// _randomAnimTimerInterval.
		/// </summary>
		float _idleTimerAnim;
		/// <summary>
		/// Drawn with the int overload of Random.Range(5,15), so it is a whole number from 5 to 14.
		/// </summary>
		float _randomAnimTimerInterval;

		public ConfirmGemsPurchaseControl confirmHealControl;

		public MissingGemsControl missingGemsPrefab;
		MissingGemsControl _missingGemsControl;

		/// <summary>
		/// A single command object serves every heal request; while it is in a call, Update
		/// disables the heal button.
		/// </summary>
		ServerCommand _command;

		public override object data {
			get {
				return base.data;
			}
			set {
				// The hero getter reads data, so before the assignment it returns the old hero;
				// its seven slots are unsubscribed here, or that hero's changes would keep
				// refreshing this screen.
				if(hero != null) {
					hero.Weapon.callbackContext.onChanges -= OnHeroEquipmentChange;
					hero.BodyArmor.callbackContext.onChanges -= OnHeroEquipmentChange;
					hero.HelmetArmor.callbackContext.onChanges -= OnHeroEquipmentChange;
					hero.GloveArmor.callbackContext.onChanges -= OnHeroEquipmentChange;
					hero.BootArmor.callbackContext.onChanges -= OnHeroEquipmentChange;
					hero.Usable.callbackContext.onChanges -= OnHeroEquipmentChange;
					hero.Jewel.callbackContext.onChanges -= OnHeroEquipmentChange;
				}

				base.data = value;

				// After the assignment hero is the new value, or null if the value is not a
				// Customer, in which case nothing is subscribed.
				if(hero != null) {
					hero.Weapon.callbackContext.onChanges += OnHeroEquipmentChange;
					hero.BodyArmor.callbackContext.onChanges += OnHeroEquipmentChange;
					hero.HelmetArmor.callbackContext.onChanges += OnHeroEquipmentChange;
					hero.GloveArmor.callbackContext.onChanges += OnHeroEquipmentChange;
					hero.BootArmor.callbackContext.onChanges += OnHeroEquipmentChange;
					hero.Usable.callbackContext.onChanges += OnHeroEquipmentChange;
					hero.Jewel.callbackContext.onChanges += OnHeroEquipmentChange;
				}
			}
		}

		/// <summary>
		/// Null when data is null or not a Customer.
		/// </summary>
		Customer hero {
			get {
				return data as Customer;
			}
		}

		protected override void Start() {
			base.Start();
			_randomAnimTimerInterval = UnityEngine.Random.Range(5,15);

			_command = new ServerCommand();

			exitButton.onClick.AddListener(OnExit);
			healButton.onClick.AddListener(OnHeal);

			nextHero.onClick.AddListener(NextHero);
			prevHero.onClick.AddListener(PreviousHero);

			equipmentsButton.onToggled += UpdateVisibility;
			powersButton.onToggled += UpdateVisibility;

			// The arrows are shown only when no ViewQuest is open and no hero is forced; prev
			// follows next's actual hierarchy state.
			nextHero.gameObject.SetActive(Game.instance.views.GetView<ViewQuest>() == null && Game.instance.user.ForceSelectHero == null);
			prevHero.gameObject.SetActive(nextHero.gameObject.activeInHierarchy && Game.instance.user.ForceSelectHero == null);

			// Locked heroes are excluded, so a locked hero opened here gets index -1.
			_heroesSortedList = Game.instance.user.Customers.Where(x => !x.isLocked).ToArray();
			Utils.Quicksort(_heroesSortedList, SortingUtils.SortCustomerByLocked);
			_currentHeroIndex = Array.IndexOf(_heroesSortedList, hero);
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);

			// The equipment tab starts selected, and UpdateVisibility then shows the matching
			// panel.
			equipmentsButton.isToggled = true;
			UpdateVisibility();
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			UnloadBody();

			exitButton.onClick.RemoveListener(OnExit);
			healButton.onClick.RemoveListener(OnHeal);

			nextHero.onClick.RemoveListener(NextHero);
			prevHero.onClick.RemoveListener(PreviousHero);

			equipmentsButton.onToggled -= UpdateVisibility;
			powersButton.onToggled -= UpdateVisibility;

			// Goes through the data setter, which removes the equipment callbacks from the current
			// hero.
			data = null;
			_desaturate = null;
			_powersDesaturate = null;

			if(view != null) {
				// The view is flagged as destroyed before ViewClose is called.
				view.hasBeenDestroyed = true;
				view.ViewClose();
			}
		}

		void OnHeroEquipmentChange(object sender, CallbackArgs e) {
			UpdateSurvivalScore();
			UpdateSetBonus();
		}

		/// <summary>
		/// Rebuilds every section of the screen from the current hero, and does nothing when there
		/// is none.
		/// </summary>
		protected override void OnUpdateUI() {
			if(hero != null) {
				// Each private material is copied from desaturate once for the life of this
				// control.
				if(_desaturate == null) {
					_desaturate = UnityEngine.Object.Instantiate(desaturate) as Material;
				}
				_desaturate.SetFloat("_Contrast", 0.5f);

				if(_powersDesaturate == null) {
					_powersDesaturate = UnityEngine.Object.Instantiate(desaturate) as Material;
					_powersDesaturate.SetFloat("_Contrast", 0.5f);
				}

				// Old rows are removed first so that repeated updates do not stack duplicate power
				// and equipment entries.
				Utils.DestroyChildren(powersContent, true);
				Utils.DestroyChildren(equipmentsContent, true);
				
				heroName.text = Utils.FormatTitle(hero.data.name);

				statusText.text = Game.instance.text.GetText("status");

				// Any class string other than the three listed shows the invalid_class text.
				switch(hero.data.classtype) {
					case "rogue":
						heroClassType.text = Game.instance.text.GetText("class_rogue");
					break;
					case "fighter":
						heroClassType.text = Game.instance.text.GetText("class_fighter");
					break;
					case "magic":
						heroClassType.text = Game.instance.text.GetText("class_magic");
					break;
					default:
						heroClassType.text = Game.instance.text.GetText("invalid_class");
					break;
				}

				UpdateSurvivalScore();

				UpdateSetBonus();

				powersText.text = Game.instance.text.GetText("powers");
				foreach(Customer.PowerInfo powerInfo in hero.PowersInfo) {
					var powerControl = Control.Clone<DetailHeroSkillControl>(powerPrefab, false);
					powerControl.SetParent(powersContent);

					var tentativeText = Game.instance.text.GetPowerDescription(powerInfo.power);
					// If the localized text contains "%", the modifier is shown as an absolute
					// rounded percent, so -0.15 becomes "15"; otherwise the raw value is inserted.
					bool containsPercent = Utils.FastIndexOf(tentativeText, "%") >= 0;
					powerControl.description.text = string.Format(tentativeText, containsPercent ? Mathf.Abs(Mathf.RoundToInt((float)powerInfo.power.modifierValue * 100f)).ToString() : powerInfo.power.modifierValue.ToString());

					if(powerInfo.power.condition == "leader") {
						powerControl.description.text += " " + Game.instance.text.GetText("power_condition_leader");
					}

					// A trailing digit marks a staged power. For "x3", the icon loads "x1", so all
					// stages share one icon, and stage 3 gets the gold shield. Digits other than 1
					// to 3 load no background.
					string stage = powerInfo.power.uid.Substring(powerInfo.power.uid.Length - 1);
					int stageInt = 0;

					bool isProgressBased = int.TryParse(stage, out stageInt);
					if(isProgressBased) {
						powerControl.image.LoadAsync(powerInfo.power.uid.Substring(0, powerInfo.power.uid.Length - 1) + "1");
					} else {
						powerControl.image.LoadAsync(powerInfo.power.uid);
					}

					if(isProgressBased) {
						switch(stageInt) {
							case 1: powerControl.background.LoadAsync("bronze_shield"); break;
							case 2: powerControl.background.LoadAsync("silver_shield"); break;
							case 3: powerControl.background.LoadAsync("gold_shield"); break;
						}
					} else {
						// Powers whose uid does not end in a digit always use the blue shield.
						powerControl.background.LoadAsync("blue_shield");
					}

					powerControl.skill.text = Game.instance.text.GetPowerName(powerInfo.power);

					// Powers the hero has reached the level for show in normal colours; the others
					// are greyed and show the level they unlock at.
					if(powerInfo.levelReq <= hero.Level) {
						powerControl.unlockLevel.gameObject.SetActive(false);
						powerControl.skill.fontSharedMaterial = unlockedMat;
						powerControl.description.fontSharedMaterial = infoMat;
					} else {
						powerControl.image.SetMaterial(_powersDesaturate);
						powerControl.background.SetMaterial(_powersDesaturate);
						powerControl.panel.material = grayMat;

						powerControl.unlockLevel.text = string.Format("{0}{1}", Game.instance.text.GetText("skill_unlock_level"), powerInfo.levelReq.ToString());
						
						powerControl.skill.fontSharedMaterial = lockedMat;
						powerControl.description.fontSharedMaterial = lockedMat;
					}
				}

				equipmentText.text = Game.instance.text.GetText("equipment");
				// One equipment control per enum value, skipping the NUM_EQUIPMENT count entry.
				foreach(Customer.EquipmentType equipType in (Customer.EquipmentType[])Enum.GetValues(typeof(Customer.EquipmentType))) {
					if(equipType == Customer.EquipmentType.NUM_EQUIPMENT) {
						continue;
					}

					var equipmentControl = Control.Clone<DetailHeroEquipmentControl>(equipmentPrefab, false);
					equipmentControl.hero = hero;
					equipmentControl.type = equipType;
					equipmentControl.SetParent(equipmentsContent);
				}

				healText.text = Game.instance.text.GetText("heal");

				heroLevelText.text = hero.Level.ToString();

				// At max level the bar is pinned full at 1 of 1 and the XP label is cleared.
				if(hero.Level >= hero.maxLevel) {
					heroNextLevelText.text = string.Empty;
					nextLevelText.text = Game.instance.text.GetText("max_level");
					heroProgress.minValue = 0f;
					heroProgress.maxValue = 1f;
					heroProgress.value = 1f;
					progressText.text = string.Empty;

				} else {
					float fNextLevelXp = (float)hero.nextLevelXp;

					nextLevelText.text = (hero.Level + 1).ToString();
					heroNextLevelText.text = Game.instance.text.GetText("next_level");
					heroProgress.minValue = 0f;
					// Otherwise the bar runs from 0 to the next level's XP with the current Xp as
					// its value, and the label reads "value / max" with comma grouping.
					heroProgress.maxValue = fNextLevelXp;
					heroProgress.value = (float)hero.Xp.value;
					progressText.text = string.Format("{0} <color=#DDDDDD>/ {1}",Utils.FormatNumber(heroProgress.value, ','), Utils.FormatNumber(heroProgress.maxValue, ','));
				}

				// If a different hero's body is loaded, it is unloaded, and a new load starts only
				// when none exists. Repeated updates for the same hero therefore do not reload it.
				var bodyRes = string.Concat(hero.data.miniAsset, "DetailCard");
				if(_bodyReference != null && bodyRes != _bodyReference.name) {
					UnloadBody();
				}

				if(_bodyReference == null) {
					_bodyReference = new LoadingReference();
					_bodyReference.OnAsyncResult += OnHeroBodyLoad;
					_bodyReference.LoadAsync(bodyRes, typeof(GameObject));
				}
				
				Flag heroDataFlag = hero.data.flag;
				// The first time a hero is viewed, its recent-unlock mark is cleared and its flag
				// is set locally and on the server; later views skip this block.
				if(!Game.instance.user.Flags.HasFlag(heroDataFlag)) {
					if(Game.instance.recentUnlockManager.customers.HasUnseen(hero.data)) {
						Game.instance.recentUnlockManager.customers.SetSeen(hero.data);
					}

					Game.instance.user.Flags.SetFlag(heroDataFlag);
					Game.instance.ServerSend("command", "SetFlag", "flag", heroDataFlag, "value", true);
				}
			}
		}

		/// <summary>
		/// Drops the load handle and cached references; the instantiated body stays under hdRoot,
		/// and the hero-switch methods remove it.
		/// </summary>
		void UnloadBody() {
			if(_bodyReference != null) {
				_bodyReference.OnAsyncResult -= OnHeroBodyLoad;
				_bodyReference.Unload();
				_bodyReference = null;
				_heroBody = null;
				_skeletonAnim = null;
			}
		}

		void OnHeroBodyLoad(LoadResult result) {
			// The callback is removed so that it runs at most once per load.
			_bodyReference.OnAsyncResult -= OnHeroBodyLoad;

			if(result == LoadResult.Success) {

				GameObject retrievedObject = _bodyReference.GetAsset<GameObject>();
				_heroBody = UnityEngine.Object.Instantiate(retrievedObject) as GameObject;
				_heroBody.name = retrievedObject.name;
				// With worldPositionStays false, the prefab keeps its local layout under hdRoot.
				_heroBody.transform.SetParent(hdRoot.transform, false);
				_skeletonAnim = _heroBody.GetComponentInChildren<SkeletonAnimation>();
				if(_skeletonAnim != null) {
					// A negative QuestAt plays walking, an active cooldown plays injured or idle,
					// and otherwise idle plays; Reset applies the choice.
					if(hero.QuestAt < 0) {
						_skeletonAnim.AnimationName = "walking";
					}
					else if(hero.LocalNextQuestAt > DateTime.Now) {
						if(hero.IsInjured) {
							_skeletonAnim.AnimationName = "injured";
						} else {
							_skeletonAnim.AnimationName = "idle";
						}
					} else {
						_skeletonAnim.AnimationName = "idle";
					}
					_skeletonAnim.Reset();
				}
			}
		}

		/// <summary>
		/// Common function to centralize logic for updating the set bonus UI.
		/// </summary>
		void UpdateSetBonus() {
			if(hero == null) {
				return;
			}

			// Counts filled slots whose item adequacy meets the threshold; empty slots are
			// skipped.
			long equipmentSetCount = 0;
			foreach(Customer.EquipmentType equipType in (Customer.EquipmentType[])Enum.GetValues(typeof(Customer.EquipmentType))) {
				if(equipType == Customer.EquipmentType.NUM_EQUIPMENT) {
					continue;
				}

				CustomerEquipment custEquip = hero.GetEquipment(equipType);	

				if(!string.IsNullOrEmpty(custEquip.uid)) {
					ItemData itemDataEquip = Game.instance.data.FindItem(custEquip.uid);
					float adequacy = hero.GetItemAdequacy(itemDataEquip.level, itemDataEquip.type);
					if(adequacy >= Game.instance.data.Constants.equipmentAdequacyThreshold) {
						equipmentSetCount += 1;
					}
				}
			}

			equipmentBottomText.fontSharedMaterial = equipmentBottomNormal;
			equipmentBottomText2.fontSharedMaterial = equipmentBottomNormal;

			// Below 3 matching items only the hint shows. From 3 to 6 it shows progress as "n /
			// 7". At 7 or more it shows the bonus, so a set bonus of 0.1 reads "+10%" in the power
			// material.
			if(equipmentSetCount < 3) {
				equipmentBottomText.text = Game.instance.text.GetText("equipment_info");
				equipmentBottomText2.text = string.Empty;
				equipmentBottomImage.gameObject.SetActive(false);
			} else if(equipmentSetCount < 7) {
				equipmentBottomText.text = Game.instance.text.GetText("equipment_info_set_info1");
				equipmentBottomText2.text = string.Format(Game.instance.text.GetText("equipment_info_set_info2"), equipmentSetCount, "7");
				equipmentBottomImage.gameObject.SetActive(true);
			} else {
				equipmentBottomText.text = Game.instance.text.GetText("equipment_info_set_active1");
				equipmentBottomText2.text = string.Format(Game.instance.text.GetText("equipment_info_set_active2"), "+" + Utils.RealRound(Game.instance.data.constants.equipmentSetBonus * 100).ToString() + "%");
				equipmentBottomText2.fontSharedMaterial = equipmentBottomPower;
				equipmentBottomImage.gameObject.SetActive(true);
			}

			// The bottom texts are visible only on the equipment tab. The image stays on only if
			// the branch above enabled it and that tab is selected.
			equipmentBottomText.gameObject.SetActive(equipmentsButton.isToggled);
			equipmentBottomText2.gameObject.SetActive(equipmentsButton.isToggled);
			equipmentBottomImage.gameObject.SetActive(equipmentBottomImage.gameObject.activeInHierarchy && equipmentsButton.isToggled);
		}

		/// <summary>
		/// Common function to centralize logic for updating the survival score both on init and when equipment changes.
		/// </summary>
		void UpdateSurvivalScore() {
			// Has no null guard; it runs only from OnUpdateUI inside its hero check and from the
			// equipment callbacks of a set hero.
			Customer.HeroPowerInfo heroPowerInfo = hero.GetHeroPowerInfo(hero.powers);

			heroScore.text = string.Format("{0}", Utils.FormatNumber(heroPowerInfo.power, ','));

			// Any positive boost switches the score to the boosted material.
			if(heroPowerInfo.boostPower > 0.0d) {
				heroScore.fontSharedMaterial = boostedScoreMaterial;
			} else {
				heroScore.fontSharedMaterial = unboostedScoreMaterial;
			}
		}

		void Update() {
			if(hero != null) {
				// A negative QuestAt means busy, so the heal panel is hidden and there is no
				// timer.
				if(hero.QuestAt < 0) {
					// Font materials are assigned only when they differ, which avoids reassigning
					// them on every frame.
					if(statusInfoText.fontSharedMaterial != fontBusy) {
						statusInfoText.fontSharedMaterial = fontBusy;
					}
					statusInfoText.text = Game.instance.text.GetText("quest_preparation_busy");
					cooldownInfoText.text = string.Empty;
					healPanel.gameObject.SetActive(false);
				}

				else if(hero.LocalNextQuestAt > DateTime.Now) {
					TimeSpan ts = hero.LocalNextQuestAt.Get() - DateTime.Now;
					string timerText = Utils.FormatTimeSpan(ts);

					if(statusInfoText.fontSharedMaterial != fontBusy) {
						statusInfoText.fontSharedMaterial = fontBusy;
					}
               string healthText;
					if(hero.IsInjured) {
						healthText = string.Format("{0}",Game.instance.text.GetText("quest_preparation_healing"));
					} else {
						healthText = string.Format("{0}",Game.instance.text.GetText("quest_preparation_resting"));
					}
               statusInfoText.text = healthText;

					healButton.text = Utils.FormatNumber(hero.healGemCost, ',');
					healButton.interactable = !_command.isInCall;
					
					healPanel.gameObject.SetActive(true);
					cooldownInfoText.text = timerText;
				}

				else {
					if(statusInfoText.fontSharedMaterial != fontReady) {
                  statusInfoText.fontSharedMaterial = fontReady;
               }
					statusInfoText.text = string.Format("{0}",Game.instance.text.GetText("quest_preparation_ready"));
					cooldownInfoText.text = string.Empty;
					healPanel.gameObject.SetActive(false);

					if(_skeletonAnim != null) {
						_idleTimerAnim += Time.deltaTime;
						// Once the timer passes the interval and idle2 is not already playing,
						// idle2 starts, a new interval is drawn, and AnimComplete returns to idle.
						if(_idleTimerAnim > _randomAnimTimerInterval && _skeletonAnim.AnimationName != "idle2") {
							_skeletonAnim.AnimationName = "idle2";
							_skeletonAnim.Reset();
							_skeletonAnim.state.Complete += AnimComplete;
							_randomAnimTimerInterval = UnityEngine.Random.Range(5,15);
							_idleTimerAnim = 0f;
						}
					}
				}
			}
		}

		void AnimComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
			_skeletonAnim.AnimationName = "idle";
			_skeletonAnim.Reset();
			// Unsubscribing makes each idle2 play return to idle only once.
			state.Complete -= AnimComplete;
		}

		void OnHeal() {
			// The cost is read once, so the analytics events and the server prediction use the
			// same value.
			long gemsCost = hero.healGemCost;

			// Check if the user has enough gems to meet the buy gem amount
			if(Game.instance.user.Gems >= gemsCost) {
				confirmHealControl.gameObject.SetActive(true);
				confirmHealControl.Init(result => {
					if(result == ConfirmGemsPurchaseControl.DialogResult.Cancel) {
						return;
					}

					Analytics.LogEvent(string.Format("Hero:{0}:Heal:Gems:{1}", hero.Uid, gemsCost));
					Analytics.LogEvent(string.Format("Gems:Purchase:HealHero:{0}:{1}", hero.Uid, gemsCost));

					healPanel.gameObject.SetActive(false);

					// Subscribing before Send means the response handler is in place for the
					// reply.
					_command.onServerResponseEvent += OnServerResponse;
					_command.Send("command", "ResetHeroCooldown", "customer", hero.Uid, "gemsPrediction", gemsCost);
				});
			} else {
				_missingGemsControl = Control.Clone<MissingGemsControl>(missingGemsPrefab, false);
				WindowManager.instance.SetPopupWindow(_missingGemsControl);
			}
		}

		void OnServerResponse() {
			if(_command != null) {
				// One-shot handler; the UI refreshes only if a hero is still shown.
				_command.onServerResponseEvent -= OnServerResponse;
			}

			if(data != null) {
				UpdateUI();
			}
		}

		void NextHero() {
			//go next
			_currentHeroIndex++;

			// Wraps forward: with 4 heroes, index 3 goes to 4 and then back to 0.
			if(_currentHeroIndex >= _heroesSortedList.Length) {
				_currentHeroIndex = 0;
			}

			Customer nextHero = _heroesSortedList[_currentHeroIndex];

			// Only a different hero clears the old body and replaces data.
			if(data != nextHero) {
				Utils.DestroyChildren(hdRoot, true);
				data = nextHero;
			}
		}

		void PreviousHero() {
			//go prev
			_currentHeroIndex--;

			// Wraps backward: index 0 goes to -1 and then to the last index.
			if(_currentHeroIndex < 0) {
				_currentHeroIndex = _heroesSortedList.Length - 1;
			}

			Customer nextHero = _heroesSortedList[_currentHeroIndex];

			if(data != nextHero) {
				Utils.DestroyChildren(hdRoot, true);
				data = nextHero;
			}
		}

		void OnExit() {
			if(view != null) {
				view.ViewClose();
			}
		}

		void UpdateVisibility() {
			// Refreshes the set bonus first so that the bottom texts follow the equipment toggle,
			// then shows each panel according to its own toggle.
			UpdateSetBonus();

			equipmentsPanel.gameObject.SetActive(equipmentsButton.isToggled);
			powersPanel.gameObject.SetActive(powersButton.isToggled);
		}
	}
}
