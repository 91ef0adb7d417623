/*
 * A detail panel for one workshop module. It shows the module's name, level, level-tier artwork,
 * speciality stats, city boost, upgrade time and footprint, and the gold and gem buttons for
 * buying or upgrading it. The bound data is either an owned Module, which gets the upgrade and
 * speed-up paths, or a bare ModuleData catalog entry, which gets the purchase paths. OnUpdateUI
 * rebuilds every widget from that data and runs again whenever city boosts change. The gold and
 * gem handlers send server commands, apply the cost locally, and then close this view, often
 * handing placement over to the shop view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
	public class DetailModuleControl : ObjectControl
	{
		public TextMeshProUGUI moduleName;
		public TextMeshProUGUI moduleLevel;
		public ButtonController exitButton;
		public Image moduleImage;
		public Image moduleBinImage;
		public TextMeshProUGUI gemsUpgradeText;
		public TextMeshProUGUI goldUpgradeText;

		public RectTransform contextPanel;
		public ImageLoader contextImage;
		public TextMeshProUGUI contextTitleText;
		public TextMeshProUGUI contextText;
		public TextMeshProUGUI contextNextText;
		public TextMeshProUGUI contextNextLevelText;

		public RectTransform cityBoostPanel;
		public TextMeshProUGUI cityBoostTitleText;
		public TextMeshProUGUI cityBoostInactiveText;
		public TextMeshProUGUI cityBoostActiveText;
		public RectTransform cityBoostActivePanel;

		public RectTransform timePanel;
		public TextMeshProUGUI timeTitleText;
		public TextMeshProUGUI timeText;

		public TextMeshProUGUI sizeTitleText;
		public TextMeshProUGUI currentSizeText;
		public TextMeshProUGUI nextLevelSizeText;
		public TilesDisplayControl tilesControl;

		public TextMeshProUGUI level1to5Text;
		public Image level1to5Image;
		public TextMeshProUGUI level6to10Text;
		public Image level6to10Image;
		public TextMeshProUGUI level11to15Text;
		public Image level11to15Image;

		public TextMeshProUGUI upgradeTitleText;
		public ButtonController goldButton;
		public ButtonController gemsButton;
		public GameObject gemsIcon;

		public Material boostedMat;
		public Material unboostedMat;
		public Material desaturate;

		/// <summary>
		/// Per-control copy of the desaturate material, made on the first refresh. It is applied to
		/// the level-tier images whose range does not contain the current level.
		/// </summary>
		private Material _desaturate;

		/// <summary>
		/// The crafting slot whose Uid equals the owned module's Id, looked up on each refresh.
		/// Non-null means an upgrade is in progress, which disables both buttons and turns the gem
		/// path into finishing that slot.
		/// </summary>
		private Slot _upgradingSlot;
		/// <summary>
		/// Created in Start, so the gold and gem handlers must not run before Start.
		/// </summary>
		private ServerCommand _command;

		public ConfirmGemsPurchaseControl confirmControl;
		public MissingGemsControl missingGemsPrefab;
		private MissingGemsControl _missingGemsControl;

		public MissingDisciplinePopupControl missingDisciplinePopupPrefab;
		private MissingDisciplinePopupControl _missingDisciplinePopupControl;

		/// <summary>
		/// The hosting view. OnExit and OnDestroy close it if it is set.
		/// </summary>
		public ViewDetail view { get; set; }

		/// <summary>
		/// Non-null only when the bound data is an owned Module; every upgrade branch below tests
		/// this.
		/// </summary>
		private Module module
		{
			get
			{
				if(data is Module)
				{
					return data as Module;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Resolves both kinds of bound data to their ModuleData, so the display code serves owned
		/// and catalog modules alike. It is null for any other data type, in which case OnUpdateUI
		/// draws nothing.
		/// </summary>
		private ModuleData moduleData
		{
			get
			{
				if (data is Module)
				{
					return (data as Module).Data;
				}
				else if (data is ModuleData)
				{
					return data as ModuleData;
				}
				return null;
			}
		}

		/// <summary>
		/// Registers the button handlers and the boost-change subscription, which OnDestroy removes
		/// in the same set.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			_command = new ServerCommand();
			goldButton.onClick.AddListener(OnModuleGold);
			gemsButton.onClick.AddListener(OnModuleGems);
			exitButton.onClick.AddListener(OnExit);
			Game.instance.user.City.boosts.onChange += OnBoostChange;
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			_desaturate = null;
			goldButton.onClick.RemoveListener(OnModuleGold);
			gemsButton.onClick.RemoveListener(OnModuleGems);
			exitButton.onClick.RemoveListener(OnExit);
			Game.instance.user.City.boosts.onChange -= OnBoostChange;

			// hasBeenDestroyed is set before ViewClose, so the view can tell that this control is
			// already gone.
			if (view != null)
			{
				view.hasBeenDestroyed = true;
				view.ViewClose();
			}
		}

		/// <summary>
		/// Any change to the city's boosts redraws the whole panel, since the boost text depends on
		/// which boosts are active.
		/// </summary>
		private void OnBoostChange(object sender, CallbackArg e)
		{
			OnUpdateUI();
		}

		/// <summary>
		/// Starts by hiding the time panel, both buttons and the active-boost panel, and by
		/// clearing the boost texts. Later steps switch them back on only where they apply, so
		/// stale state from a previous refresh does not survive.
		/// </summary>
		protected override void OnUpdateUI()
		{
			if (_desaturate == null)
			{
				_desaturate = Instantiate(desaturate) as Material;
			}

			if (moduleData != null)
			{
				timePanel.gameObject.SetActive(false);
				goldButton.gameObject.SetActive(false);
				gemsButton.gameObject.SetActive(false);
				cityBoostActivePanel.gameObject.SetActive(false);
				cityBoostInactiveText.text = string.Empty;
				cityBoostActiveText.text = string.Empty;

				ModuleSpecialityData spec = Game.instance.data.FindModuleSpeciality(moduleData);

				// The title always comes from the family's level-1 entry, whatever the current
				// level is.
				moduleName.text = Utils.FormatTitle(Game.instance.data.FindModule(moduleData.family, 1).name);

				// Resource modules draw their art in moduleBinImage instead of moduleImage. Only
				// one of the two images is visible at a time.
				if (spec.speciality != ModuleSpecialityData.Speciality.Resource)
				{
					moduleImage.gameObject.SetActive(true);
					moduleBinImage.gameObject.SetActive(false);
					moduleImage.GetComponent<ImageLoader>().LoadAsync(Module.GetAssetName(moduleData.family, moduleData.level));
				}
				else
				{
					moduleImage.gameObject.SetActive(false);
					moduleBinImage.gameObject.SetActive(true);
					moduleBinImage.GetComponent<ImageLoader>().LoadAsync(Module.GetAssetName(moduleData.family, moduleData.level));
				}

				moduleLevel.text = moduleData.level.ToString();

				// Each tier shows the art of its first level: 1, 6 or 11. Only the tier containing
				// the current level keeps its normal material; the others are desaturated. For
				// example, level 7 leaves only the 6–10 image undimmed.
				level1to5Text.text = Game.instance.text.GetText("module_card_level1to5");
				level1to5Image.GetComponent<ImageLoader>().LoadAsync(Module.GetAssetName(moduleData.family, 1));
				level1to5Image.material = ((moduleData.level >= 1) && (moduleData.level <= 5)) ? null : _desaturate;
				level6to10Text.text = Game.instance.text.GetText("module_card_level6to10");
				level6to10Image.GetComponent<ImageLoader>().LoadAsync(Module.GetAssetName(moduleData.family, 6));
				level6to10Image.material = ((moduleData.level >= 6) && (moduleData.level <= 10)) ? null : _desaturate;
				level11to15Text.text = Game.instance.text.GetText("module_card_level11to15");
				level11to15Image.GetComponent<ImageLoader>().LoadAsync(Module.GetAssetName(moduleData.family, 11));
				level11to15Image.material = ((moduleData.level >= 11) && (moduleData.level <= 15)) ? null : _desaturate;

				timeTitleText.text = Game.instance.text.GetText("module_card_time_to_upgrade");

				cityBoostTitleText.text = Game.instance.text.GetText("module_card_active_city_boost");

				contextPanel.gameObject.SetActive(true);
				cityBoostPanel.gameObject.SetActive(module != null);
				timePanel.gameObject.SetActive(module != null);

				// The number of levels defined for the family, taken as the length of its data
				// list.
				int num_modules_for_family = Game.instance.data.Modules[moduleData.family].Count;

				// Applies when an owned module still has a next level. For example, level 4 in a
				// family of 15 entries qualifies, but level 15 does not.
				if (module != null && (module.Level + 1) <= num_modules_for_family)
				{
					gemsUpgradeText.text = Game.instance.text.GetText("speed_up_module");
					goldUpgradeText.text = Game.instance.text.GetText("upgrade");
					timePanel.gameObject.SetActive(true);
					ModuleData m = Game.instance.data.FindModule(module.Data.family, module.Level + 1);
					// The next level's time is in seconds; it is converted to milliseconds for the
					// TimeSpan. For example, 90 becomes 90000 ms, which is formatted as one and a
					// half minutes.
					long t = Convert.ToInt64(m.time * 1000);
					TimeSpan ts = TimeSpan.FromMilliseconds(t);
					timeText.text = Utils.FormatTimeSpan(ts);
				}
				else
				{
					// Reached for catalog entries and for owned modules at the top level. Level-1
					// catalog entries read as a purchase, and a module at or above the level count
					// gets empty button labels.
					if (moduleData.level == 1)
					{
						gemsUpgradeText.text = Game.instance.text.GetText("purchase");
						goldUpgradeText.text = Game.instance.text.GetText("purchase");
					}
					else
					{
						gemsUpgradeText.text = (moduleData.level >= num_modules_for_family) ? string.Empty : Game.instance.text.GetText("speed_up_module");
						goldUpgradeText.text = (moduleData.level >= num_modules_for_family) ? string.Empty : Game.instance.text.GetText("upgrade");
					}

					timeText.text = Game.instance.text.GetText("maxed");
				}

				switch (spec.speciality)
				{
					case ModuleSpecialityData.Speciality.Discipline:
						{
							contextImage.LoadAsync(spec.specialityUid);
							// Reflection reads the ModuleData field whose name equals
							// specialityUid and casts it to int. It fails if no such field exists
							// or the field is not an int.
							FieldInfo specialityField = moduleData.GetType().GetField(spec.specialityUid);
							contextTitleText.text = Game.instance.text.GetText("module_card_discipline");
							contextText.text = ((int)specialityField.GetValue(moduleData)).ToString();
							sizeTitleText.text = Game.instance.text.GetText("module_card_size");
							currentSizeText.text = Game.instance.text.GetText("module_card_current_size");
							nextLevelSizeText.text = Game.instance.text.GetText("module_card_next_size");
							// find a boost for the encapsulating family that modifies this discipline
							CityBoost val = Game.instance.user.City.boosts.SingleOrDefault(x => x.improvementData != null && x.improvementData.collectives.Count(y => y.modifies == spec.specialityUid && y.collectiveBoostType == BoostData.CollectiveBoostType.Discipline) > 0);
							// SingleOrDefault throws if more than one boost has a matching
							// collective, so at most one boost may modify a given discipline. The
							// panel shows only if that boost is active.
							if (val != null && val.isActive)
							{
								cityBoostActivePanel.gameObject.SetActive(true);
								// Shows the value of the first matching collective of either
								// discipline type, then stops.
								foreach (BoostData i in val.improvementData.collectives)
								{
									if (i.collectiveBoostType == BoostData.CollectiveBoostType.Discipline || i.collectiveBoostType == BoostData.CollectiveBoostType.DisciplineCapacity)
									{
										if (i.modifies == spec.specialityUid)
										{
											cityBoostActiveText.text = string.Format("+{0}", Utils.FormatNumber(i.val));
											break;
										}
									}
								}
							}
							break;
						}
					case ModuleSpecialityData.Speciality.Resource:
						{
							contextImage.LoadAsync(spec.specialityUid);
							contextTitleText.text = Game.instance.text.GetText("module_card_resource");
							contextText.text = moduleData.capacity.ToString() + ",   " + moduleData.resStorage.ToString();

							// Resource boosts are keyed by the speciality id with "_rate"
							// appended, and are matched only against ResourceRate collectives.
							string specialityRate = spec.specialityUid + "_rate";
							// find a boost for the encapsulating resource family cooresponding to the resource rate
							CityBoost val = Game.instance.user.City.boosts.SingleOrDefault(x => x.improvementData != null && x.improvementData.collectives.Count(y => y.modifies == specialityRate && y.collectiveBoostType == BoostData.CollectiveBoostType.ResourceRate) > 0);
							if (val != null && val.isActive)
							{
								cityBoostActivePanel.gameObject.SetActive(true);
								foreach (BoostData i in val.improvementData.collectives)
								{
									if (i.collectiveBoostType == BoostData.CollectiveBoostType.ResourceRate)
									{
										if (i.modifies == specialityRate)
										{
											cityBoostActiveText.text = string.Format("+{0}", Utils.FormatNumber(i.val));
											break;
										}
									}
								}
							}
							break;
						}
					case ModuleSpecialityData.Speciality.EnergyCapacity:
						{
							contextImage.LoadAsync("icon_energy");
							contextTitleText.text = Game.instance.text.GetText("module_card_energy_capacity");
							contextText.text = moduleData.energyCapacity.ToString();
							break;
						}
					case ModuleSpecialityData.Speciality.Fusion:
						{
							contextImage.LoadAsync("icon_fusion");
							contextTitleText.text = Game.instance.text.GetText("module_card_fusion");
							contextText.text = moduleData.energyCapacity.ToString();
							break;
						}

					case ModuleSpecialityData.Speciality.EnergyBonus:
						{
							contextImage.LoadAsync("itemtype_" + moduleData.energyItemtype);
							contextTitleText.text = Game.instance.text.GetText("module_card_energy_bonus");
							contextText.text = moduleData.energyBonus.ToString();
							break;
						}
					case ModuleSpecialityData.Speciality.Storage:
						{
							contextImage.LoadAsync("icon_chest");
							contextTitleText.text = Game.instance.text.GetText("module_card_storage");
							contextText.text = moduleData.storage.ToString();
							break;
						}
				}

				// activeInHierarchy is also false when an ancestor is inactive. The "none" text is
				// therefore set whenever the active panel did not end up visible.
				if (!cityBoostActivePanel.gameObject.activeInHierarchy)
				{
					cityBoostInactiveText.text = Game.instance.text.GetText("module_card_active_city_boost_none");
				}

				// The current footprint is always set. nextSize is assigned only further down,
				// when a next level exists, and SpawnTiles at the end draws both.
				tilesControl.currentSize = new Vector2i(moduleData.width, moduleData.height);

				if (module != null)
				{
					// Slot uids are matched against module ids, so at most one slot may refer to
					// this module or SingleOrDefault throws.
					_upgradingSlot = Game.instance.user.Slots.SingleOrDefault(x => x.Uid == module.Id);
					List<ModuleData> mdList = Game.instance.data.Modules[module.Family];
					// Levels are counted from 1, so a level below the list length still has a
					// following entry.
					bool maxLevelNotReached = (module.Level < mdList.Count);

					if (maxLevelNotReached)
					{
						goldButton.gameObject.SetActive(true);
						gemsButton.gameObject.SetActive(true);
						// Indexing with the 1-based level gives the entry after the current one,
						// assuming the list is in level order. For example, Level 3 reads
						// mdList[3].
						ModuleData nextmd = mdList[(int)module.Level];

						// From here on, spec describes the next level. The stat-delta switch below
						// is chosen by that speciality.
						spec = Game.instance.data.FindModuleSpeciality(nextmd);

						// The user modifier "boost.upgrade" is used as a fractional discount on
						// gold. Any positive value switches the gold label to the boosted font
						// material.
						float boost = Convert.ToSingle(Game.instance.user.Modifier.value["boost.upgrade"]);
						if (boost > 0)
						{
							goldButton.buttonText.fontSharedMaterial = boostedMat;
						}
						else
						{
							goldButton.buttonText.fontSharedMaterial = unboostedMat;
						}

						// For example, a next-level cost of 1000 with boost 0.25 gives floor(1000
						// × 0.75) = 750. OnModuleGold charges the same formula.
						long cost = Convert.ToInt64(Mathf.Floor(nextmd.cost * (1f - boost)));
						goldButton.text = Utils.abreviateNumber(cost);
						gemsButton.text = Utils.FormatNumber(Module.GetUpgradeGemCost(nextmd));
						contextNextLevelText.text = Game.instance.text.GetText("on_next_level");
						tilesControl.nextSize = new Vector2i(nextmd.width, nextmd.height);

						switch (spec.speciality)
						{
							case ModuleSpecialityData.Speciality.Discipline:
								{
									FieldInfo nextSpecialityField = nextmd.GetType().GetField(spec.specialityUid);
									FieldInfo specialityField = moduleData.GetType().GetField(spec.specialityUid);
									// Shows the next level's gain in the reflected discipline
									// field. For example, values of 12 then 15 show "+3".
									contextNextText.text = "+" + (((int)nextSpecialityField.GetValue(nextmd) - (int)specialityField.GetValue(moduleData)).ToString());
								}
								break;
							case ModuleSpecialityData.Speciality.Resource:
								contextNextText.text = "+" + (nextmd.capacity - moduleData.capacity).ToString() + ",  +" + (nextmd.resStorage - moduleData.resStorage).ToString();
								break;
							case ModuleSpecialityData.Speciality.EnergyCapacity:
								contextNextText.text = "+" + (nextmd.energyCapacity - moduleData.energyCapacity).ToString();
								break;
							case ModuleSpecialityData.Speciality.EnergyBonus:
								contextNextText.text = "+" + (nextmd.energyBonus - moduleData.energyBonus).ToString();
								break;
							case ModuleSpecialityData.Speciality.Fusion:
								contextNextText.text = "+" + (nextmd.fusionMax - moduleData.fusionMax).ToString();
								break;
							case ModuleSpecialityData.Speciality.Storage:
								contextNextText.text = "+" + (nextmd.storage - moduleData.storage).ToString();
								break;
						}
						// Gold upgrade requires four things: no upgrade in progress, the user's
						// level meeting the next level's requirement, and enough gold for the
						// discounted cost.
						goldButton.interactable = maxLevelNotReached && _upgradingSlot == null && nextmd.levelRequirement <= Game.instance.user.Level && (long)Game.instance.user.Gold >= cost;
						// The gem button ignores the gem balance here; OnModuleGems checks it on
						// click and offers the missing-gems popup.
						gemsButton.interactable = maxLevelNotReached && _upgradingSlot == null && nextmd.levelRequirement <= Game.instance.user.Level;
					}
				}
				else
				{
					// Appeal modules can be bought only with gems, so the gold button stays
					// hidden.
					if (spec.speciality == ModuleSpecialityData.Speciality.Appeal)
					{
						gemsButton.gameObject.SetActive(true);
						gemsButton.text = Utils.FormatNumber(Module.GetPurchaseGemCost(moduleData));
					}
					else
					{
						goldButton.gameObject.SetActive(true);
						gemsButton.gameObject.SetActive(true);
						goldButton.text = Utils.FormatNumber(moduleData.cost);
						gemsButton.text = Utils.FormatNumber(Module.GetPurchaseGemCost(moduleData));
						goldButton.interactable = Game.instance.user.Gold >= moduleData.cost;
					}
				}

				// The free-gems flag overrides the earlier button states. Gold is disabled, gems
				// are enabled whatever the level or slot checks said, and the gem icon is hidden.
				gemsIcon.SetActive(!Game.instance.user.ForceModuleFreeGems);

				if (Game.instance.user.ForceModuleFreeGems)
				{
					goldButton.interactable = false;
					gemsButton.interactable = true;
					gemsButton.text = Game.instance.data.GetText("free");
				}

				tilesControl.SpawnTiles();
			}
		}

		/// <summary>
		/// Upgrades an owned module with gold in the first free crafting slot, or starts placing a
		/// catalog module.
		/// </summary>
		private void OnModuleGold()
		{
			Slot freeSlot = Game.instance.user.FindFreeSlot();

			// An owned module with no free slot falls through to the "no crafting slot" message.
			if (module != null && freeSlot != null)
			{   // upgrade module
				// The server command is sent first. The slot, gold and view are then updated
				// locally without waiting for a reply.
				_command.Send("command", "CraftUpgradeModule", "moduleId", module.Id, "slot", freeSlot.Index);
				ModuleData upgrademd = Game.instance.data.FindModule(module.Data.family, module.Level + 1);
				long time = Convert.ToInt64(upgrademd.time * 1000);
				// The upgrade runs for the next level's time, converted from seconds to
				// milliseconds.
				freeSlot.BeginCrafting("module", module.Id, 0, time, time, true);
				long cost = Convert.ToInt64(Mathf.Floor(upgrademd.cost * (1f - Convert.ToSingle(Game.instance.user.Modifier.value["boost.upgrade"]))));
				// Deducts the same discounted cost that OnUpdateUI showed on the button.
				Game.instance.user.Gold.Set((long)Game.instance.user.Gold - cost);
				OnExit();
			}
			else if (module == null && moduleData != null)
			{   // new module purchase
				// Modules needing a discipline can be placed only if some employee's worker has
				// that discipline above zero. Otherwise a popup explains the gap, and its Confirm
				// still proceeds to placement.
				if (moduleData.DisciplineQuantity > 0)
				{
					bool exists = false;
					foreach (Employee e in Game.instance.user.Employees)
					{
						if (e.Worker != null && e.Worker.GetDiscipline(moduleData.DisciplineUid) > 0)
						{
							exists = true;
							CloseView();
							break;
						}
					}
					if (!exists)
					{
						_missingDisciplinePopupControl = Clone<MissingDisciplinePopupControl>(missingDisciplinePopupPrefab);
						_missingDisciplinePopupControl.Init(moduleData.family, (MissingDisciplinePopupControl.DialogResult result) =>
						{
							switch (result)
							{
								case MissingDisciplinePopupControl.DialogResult.Confirm:
									CloseView();
									break;
							}
						});
						WindowManager.instance.SetPopupWindow(_missingDisciplinePopupControl, false);
					}
				}
				else
				{
					CloseView();
				}
			}
			else
			{
				// Also reached when neither module nor moduleData resolves.
				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("no_crafting_slot"), InfoPanel.MessageType.Error);
			}
		}

		/// <summary>
		/// Closes this panel and the module list if it is open, then begins placing moduleData in
		/// the workshop shop view. The false flag marks the gold path; the gem path passes true.
		/// </summary>
		private void CloseView()
		{
			OnExit();
			ViewModules view = Game.instance.views.GetView<ViewModules>();
			if (view != null)
			{
				view.ViewClose();
			}
			Game.instance.views.GetLayout<LayoutWorkshop>().ViewShop.PlaceNewModule(moduleData, false);
		}

		/// <summary>
		/// Handles only Confirm; any other result leaves everything as it was.
		/// </summary>
		private void BuyWithGems(ConfirmGemsPurchaseControl.DialogResult result)
		{
			switch (result)
			{
				case ConfirmGemsPurchaseControl.DialogResult.Confirm:
					{
						// Owned module, not upgrading: an instant upgrade runs only if the
						// module's grown footprint fits. Otherwise the panel closes, the footprint
						// is shown and a warning is pushed.
						if (module != null && _upgradingSlot == null)
						{
							ViewShop shopView = Game.instance.views.GetLayout<LayoutWorkshop>().ViewShop;
							GameModule gmodule = shopView.FindGameModule(module.Id);
							// test for upgrade collision
							if (!gmodule.CanUpgrade())
							{
								OnExit();
								gmodule.ShowUpgradeFootPrint();
								Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_upgrade_no_space"), InfoPanel.MessageType.Error);
							}
							else
							{
								gmodule.ExecuteInstantUpgrade();
								OnExit();
							}
						}
						else if (module != null && _upgradingSlot != null)
						{
							// Owned module, already upgrading: the slot is finished for its
							// instant gem cost. The isWaitingForServer check stops a second
							// FinishSlotCraft from being sent while one is pending.
							if (!_upgradingSlot.isWaitingForServer)
							{
								_command.Send("command", "FinishSlotCraft", "slot", _upgradingSlot.Index, "gemsPrediction", _upgradingSlot.instantGemCost);
								// Gems are deducted locally by the predicted cost, which is also
								// sent to the server.
								Game.instance.user.Gems.Set((long)Game.instance.user.Gems - _upgradingSlot.instantGemCost);
								_upgradingSlot.FinishCrafting();
								OnExit();
							}
						}
						else if (module == null && moduleData != null)
						{
							// Catalog module bought with gems: same closing sequence as CloseView,
							// but placement is started with true.
							OnExit();
							ViewModules viewsrc = Game.instance.views.GetView<ViewModules>();
							if (viewsrc != null)
							{
								viewsrc.ViewClose();
							}
							Game.instance.views.GetLayout<LayoutWorkshop>().ViewShop.PlaceNewModule(moduleData, true);
						}
						break;
					}
			}
		}

		/// <summary>
		/// Decides whether a gem purchase or upgrade can go ahead. It then confirms first, skips
		/// confirmation when gems are free, or opens the missing-gems popup.
		/// </summary>
		private void OnModuleGems()
		{
			// For an owned module, the index is its 1-based level, which selects the next level's
			// entry, matching the price shown on the button.
			long cost =
				module == null
				? Module.GetPurchaseGemCost(moduleData)
				: Module.GetUpgradeGemCost(Game.instance.data.Modules[module.Family][(int)module.Level])
				;

			// The free-gems flag bypasses the balance check entirely.
			if (((long)Game.instance.user.Gems >= cost) || Game.instance.user.ForceModuleFreeGems)
			{
				if (Game.instance.user.ForceModuleFreeGems)
				{
					// Free gems skip the confirmation dialog and go straight to the Confirm
					// branch.
					BuyWithGems(ConfirmGemsPurchaseControl.DialogResult.Confirm);
					Game.instance.soundManager.PlaySound(eSoundId.eSFX_CollectGems);
				}
				else
				{
					confirmControl.gameObject.SetActive(true);
					confirmControl.Init((ConfirmGemsPurchaseControl.DialogResult result) =>
					{
						BuyWithGems(result);
					});
				}
			}
			else
			{
				// A new popup instance is cloned from the prefab on each shortfall.
				_missingGemsControl = Clone<MissingGemsControl>(missingGemsPrefab);
				WindowManager.instance.SetPopupWindow(_missingGemsControl, true);
			}
		}

		/// <summary>
		/// Does nothing when no view is attached; the control's own teardown then happens through
		/// OnDestroy.
		/// </summary>
		private void OnExit()
		{
			if (view != null)
			{
				view.ViewClose();
			}
		}
	}
}
