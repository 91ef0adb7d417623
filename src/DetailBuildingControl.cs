/*
 * Runs a building detail screen for one improvement. The screen shows the building's level and
 * investment progress, its boosts and boost timer, the unlocks gained so far and at the next
 * level, and the city's top investors, and it lets the player invest gold or gems. Start
 * subscribes to city, boost and server events and to button listeners, and OnDestroy removes the
 * same set. OnUpdateUI rebuilds each section in a fixed order, because the investment slider reads
 * the progress bar values that UpdateImprovement sets. The isMaxed flag chooses between a
 * next-level view and a current-level view throughout the unlock, boost, progress and slider code.
 * Arrows cycle through a list built from the city's next and current improvements, investments go
 * out as server commands, and gem spending waits for a confirmation dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Opencoding.Console;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    /// <summary>
    /// The data is the ImprovementData being shown; view is the parent view that this control
    /// closes on exit and when it is destroyed.
    /// </summary>
    public class DetailBuildingControl : ObjectControl
    {
        [Header("Control")]
        public ButtonController exitButton;

        [Space(10)]
        [Header("Misc")]
        public TextMeshProUGUI topTitle;
        public TextMeshProUGUI buildingLevel;
        public TextMeshProUGUI buildingNextLevel;
        public Slider buildingProgress;
        public TextMeshProUGUI progressText;
        public TextMeshProUGUI nextLevelText;

        /// <summary>
        /// Created in Start and used only by TriggerPay to send CityInvestment commands.
        /// </summary>
        private ServerCommand _command;

        [Space(10)]
        [Header("Buttons")]
        public ButtonToggleController buildingBoostsButton;
        public ButtonToggleController buildingNextLevelButton;
        public ButtonToggleController buildingTopInvestorsButton;
        public ButtonToggleController investGemsButton;
        public ButtonToggleController investGoldButton;
        public ButtonController investmentButton;

        public Image investGoldImage;
        public Image investGemsImage;

        [Space(10)]
        [Header("Panels")]
        public RectTransform investmentPanel;
        public RectTransform individualBoostContent;
        public DetailBuildingIndividualBoostControl individualBoostPrefab;

        public RectTransform unlockPanel;
        public RectTransform unlockContent;
        public GridLayoutGroup unlockLayout;
        public Scrollbar unlockScroll;
        public DetailBuildingUnlockControl unlockPrefab;

        public RectTransform investorsPanel;
        public RectTransform investorsContent;
        public GridLayoutGroup investorsLayout;
        public Scrollbar investorsScroll;
        public DetailBuildingInvestorControl investorPrefab;

        [Space(10)]
        [Header("Investment")]
        public Slider investmentSlider;
        public TextMeshProUGUI investmentSliderText;
        public TextMeshProUGUI investmentTipText;

        [Space(10)]
        [Header("Building")]
        public Image buildingBackground;
        public ImageLoader buildingImage;

        public TextMeshProUGUI buildingActiveText;
        public RectTransform buildingTimerContent;
        public TextMeshProUGUI buildingTimerText;

        [Header("Boosts")]
        public RectTransform collectiveBoostContent;
        public DetailBuildingCollectiveBoostControl collectiveBoostPrefab;

		[Space(10)]
		public RectTransform investPanel;

        public Material desaturate;
        /// <summary>
        /// A per-screen copy of the desaturate material, created on the first OnUpdateUI and
        /// dropped in OnDestroy.
        /// </summary>
        private Material _desaturate;

		[Space(10)]
		public ConfirmGemsPurchaseControl confirmControl;
		public MissingGemsControl missingGemsPrefab;

		/// <summary>
		/// Holds the last missing-gems popup cloned by TriggerPay.
		/// </summary>
		private MissingGemsControl _missingGemsControl;

		[Header("Navigation")]
		public ButtonController nextBuilding;
		public ButtonController prevBuilding;

		[Space(10)]
		public Material unactiveBuilding;
		public Material activeBuilding;

		#region private


		/// <summary>
		/// The city boost for the shown family while its countdown runs; Update clears it once the
		/// remaining time reaches zero.
		/// </summary>
		private CityBoost _cityBoost;

		/// <summary>
		/// The currency mode for the slider text, the pay button and the request: true means gold
		/// and false means gems. It stays set across UpdateInvestment calls, so a refresh keeps the
		/// chosen mode.
		/// </summary>
		private bool _isGold = true;

		/// <summary>
		/// The ring that next and previous navigation walks, with one entry per family; a family's
		/// next-level improvement is preferred over its current one.
		/// </summary>
		private List<ImprovementData> buildingsData = new List<ImprovementData>();

		/// <summary>
		/// Unlocks merged from every lower level of the shown family, keyed by unlock type;
		/// UpdateUnlocksData clears and refills it before each unlock rebuild.
		/// </summary>
		private Dictionary<ImprovementUnlockData.Type, List<ImprovementUnlockData>> _unlocks = new Dictionary<ImprovementUnlockData.Type, List<ImprovementUnlockData>>();

		/// <summary>
		/// True when the shown improvement's uid is not in the city's next improvements. The screen
		/// then shows the level it has reached, with a full bar and current boosts, instead of
		/// progress toward it.
		/// </summary>
		public bool isMaxed { get; set; }

		public ViewDetail view { get; set; }

		private ImprovementData improvementData
		{
			get
			{
				return data as ImprovementData;
			}
		}

		/// <summary>
		/// The level before the shown one in the same family, or null for a first level. Its amount
		/// is the cumulative total at which the shown level's progress starts.
		/// </summary>
		private ImprovementData previousImprovementData
		{
			get
			{
				return Game.instance.user.City.GetPreviousImprovementData(improvementData);
			}
		}

		/// <summary>
		/// Gold invested toward the shown level alone. With a previous level and a recorded
		/// investment it is the family total minus the previous amount; with no previous level it
		/// is the whole total; with no recorded investment it is 0. Example: previous amount 1000
		/// and family total 1400 give 400.
		/// </summary>
		private long currentInvestment
		{
			get
			{
				var previousData = Game.instance.user.City.GetPreviousImprovementData(improvementData);

				return previousData != null && Game.instance.user.City.investments.ContainInvestment(improvementData.family) ? Game.instance.user.City.investments.GetInvestment(improvementData.family) - previousData.amount : Game.instance.user.City.investments.ContainInvestment(improvementData.family) ? Game.instance.user.City.investments.GetInvestment(improvementData.family) : 0;
			}
		}

		/// <summary>
		/// The cumulative amount reached at the previous level, or 0 for a first level;
		/// UpdateImprovement subtracts it from amount to get this level's span.
		/// </summary>
		private long previousInvestment
		{
			get
			{
				var previousData = Game.instance.user.City.GetPreviousImprovementData(improvementData);

				return previousData != null ? previousData.amount : 0;
			}
		}

		#endregion

		#region OBJECTCONTROL IMP

		/// <summary>
		/// Creates the command sender, subscribes every listener, and builds the navigation list
		/// before any arrow can be used. It then sets the gold and boosts toggles as defaults and
		/// applies panel visibility for those defaults.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			_command = new ServerCommand();

			// Top-investor replies come through the server dispatcher, not through a return value;
			// UpdateTopInvestors only sends the request.
			Game.instance.serverEventDispatcher.AddListener<GetTopInvestors>(OnGetTopInvestors, NetworkEventDispatcher.Priority.Normal);

			// Both modifier changes and city changes go to OnCityChange, so either one refreshes
			// progress or moves the screen to the family's next level.
			Game.instance.user.Modifier.onChange += OnCityChange;

			Game.instance.user.City.onChange += OnCityChange;
			Game.instance.user.City.boosts.onChange += OnBoostsChange;
			Game.instance.user.City.boosts.onChildChange += OnBoostsChange;

			exitButton.onClick.AddListener(OnExit);

			investmentButton.onClick.AddListener(TriggerPay);

			investGoldButton.onClick.AddListener(TriggerGold);
			investGemsButton.onClick.AddListener(TriggerGems);

			investmentSlider.onValueChanged.AddListener(UpdateSlider);

			buildingNextLevelButton.onToggled += UpdateVisibility;
			buildingBoostsButton.onToggled += UpdateVisibility;
			buildingTopInvestorsButton.onToggled += UpdateVisibility;

			nextBuilding.onClick.AddListener(NextBuilding);
		    prevBuilding.onClick.AddListener(PreviousBuilding);

		    // The arrows are shown only when ForceBuildingClick is null.
		    nextBuilding.gameObject.SetActive(Game.instance.user.ForceBuildingClick == null);
            prevBuilding.gameObject.SetActive(Game.instance.user.ForceBuildingClick == null);

			UpdateBuildingsData();

			Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen, null, eSoundId.eInvalidSoundId);

			// These defaults are set before UpdateVisibility so the first layout shows the boosts
			// tab in gold mode.
			investGoldButton.isToggled = true;
			buildingBoostsButton.isToggled = true;

			UpdateVisibility();
		}

		/// <summary>
		/// Unsubscribes the same handlers that Start added, one for one. Any handler added to Start
		/// needs a matching removal here, or the shared city objects keep calling a destroyed
		/// control.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			_desaturate = null;

			Game.instance.serverEventDispatcher.RemoveListener<GetTopInvestors>(OnGetTopInvestors);

			Game.instance.user.Modifier.onChange -= OnCityChange;

			Game.instance.user.City.onChange -= OnCityChange;
			Game.instance.user.City.boosts.onChange -= OnBoostsChange;
			Game.instance.user.City.boosts.onChildChange -= OnBoostsChange;

			exitButton.onClick.RemoveListener(OnExit);

			investmentButton.onClick.RemoveListener(TriggerPay);

			investGoldButton.onClick.RemoveListener(TriggerGold);
			investGemsButton.onClick.RemoveListener(TriggerGems);

			investmentSlider.onValueChanged.RemoveListener(UpdateSlider);

			buildingNextLevelButton.onToggled -= UpdateVisibility;
			buildingBoostsButton.onToggled -= UpdateVisibility;
			buildingTopInvestorsButton.onToggled -= UpdateVisibility;

			// destroy parent view if not already being destroyed
			if (this.view != null)
			{
				// The flag is set before ViewClose, so the view is already marked as destroyed
				// when its close logic runs.
				view.hasBeenDestroyed = true;
				view.ViewClose();
			}
		}

		/// <summary>
		/// Counts down the active boost every frame from localCompleteAt against the local clock.
		/// At or below zero it shows "0s", drops the cached boost and calls UpdateBoosts, which
		/// reads the boost state again from the city.
		/// </summary>
		private void Update()
		{
			if (_cityBoost != null)
			{
				var timeLeft = _cityBoost.localCompleteAt.Get() - DateTime.Now;

				var timeLeftMilliseconds = timeLeft.TotalMilliseconds;

				buildingTimerText.text = timeLeftMilliseconds > 0 ? Utils.FormatTimeSpan(timeLeft) : "0s";
				// Forces the text mesh to rebuild, so the new timer string appears in the same
				// frame.
				buildingTimerText.ForceMeshUpdate();

				if (timeLeftMilliseconds <= 0)
				{
					_cityBoost = null;

					UpdateBoosts();
				}
			}
		}

		/// <summary>
		/// Rebuilds the whole screen from data: it works out isMaxed, fills the tab labels, then
		/// runs the unlock, boost, improvement and investment updates, and applies panel visibility
		/// last.
		/// </summary>
		protected override void OnUpdateUI()
		{
			if (_desaturate == null)
			{
				_desaturate = Instantiate(desaturate) as Material;
			}

			// Not being in nextImprovementsUid means no further level of this building is open for
			// funding, so the screen treats it as maxed.
			if (Game.instance.user.City.nextImprovementsUid.Contains(improvementData.uid))
			{
				isMaxed = false;
			}
			else
			{
				isMaxed = true;
			}

			if (improvementData == null)
			{
				OnExit();
			}

			// Each single space becomes three in the tab labels, for example "Top Investors"
			// becomes "Top   Investors".
			buildingBoostsButton.text = Game.instance.text.GetText("building_boosts").Replace(" ", "   ");
			buildingNextLevelButton.text = Game.instance.text.GetText("building_next_level").Replace(" ", "   ");
			buildingTopInvestorsButton.text = Game.instance.text.GetText("building_top_investor").Replace(" ", "   ");

			investmentButton.text = Game.instance.text.GetText("invest");
			investmentTipText.text = Game.instance.text.GetText("building_tip");

			// UpdateInvestment must run after UpdateImprovement, because the slider bounds come
			// from the progress bar's maxValue and value that UpdateImprovement has just set.
			UpdateUnlocks();
			UpdateBoosts();
			UpdateImprovement();
			UpdateInvestment();

			UpdateVisibility();
		}

		/// <summary>
		/// Builds one card per unlock. Unlocks merged from lower levels get a card each; when the
		/// shown level also grants the same type and id, the card is highlighted and shows the
		/// change. Unlocks that appear only at the shown level become new highlighted cards. Cards
		/// are added in the order new, changed, then unchanged.
		/// </summary>
		private void UpdateUnlocks()
		{
			UpdateUnlocksData();

			// The unlocks granted by the shown level itself. Each one matched below is removed, so
			// after the first loop only unlocks never seen at a lower level remain.
			var unlocks = Game.instance.data.FindImprovementUnlocks(improvementData).ToList();

			Utils.DestroyChildren(unlockContent, true);

			var newUnlocks = new List<DetailBuildingUnlockControl>();
			var newNextUnlocks = new List<DetailBuildingUnlockControl>();
			var oldUnlocks = new List<DetailBuildingUnlockControl>();

			foreach (var typeUnlocks in _unlocks.Values)
			{
				foreach (var unlock in typeUnlocks)
				{
					// Matches on both type and unlock id; SingleOrDefault throws if the shown
					// level lists the same pair twice.
					var newUnlock = unlocks.SingleOrDefault(x => x.type == unlock.type && x.unlock == unlock.unlock);
					var unlockControl = Clone(unlockPrefab, false);

					switch (unlock.type)
					{
						// Resource amounts from levels are summed, so the next level adds
						// newUnlock.max. Example: 20 accumulated and 5 new show "20" and "+5" when
						// not maxed, or "25" when maxed.
						case ImprovementUnlockData.Type.Resource:
							var resourceName = Game.instance.data.GetText(unlock.unlock);

							unlockControl.unlockName.text = resourceName;
							unlockControl.image.LoadAsync(unlock.unlock);
							unlockControl.currentLevel.text = Utils.FormatNumber(unlock.max);
							unlockControl.description.text = Game.instance.text.GetText("improvement_unlock_rate");

							if (newUnlock != null)
							{
								if (!isMaxed)
								{
									unlockControl.nextLevel.text = string.Format("+{0}", Utils.FormatNumber(newUnlock.max));
								}
								else
								{
									unlockControl.currentLevel.text = Utils.FormatNumber(unlock.max + newUnlock.max);
								}
							}

							break;
						// A worker max replaces the earlier value instead of adding to it, so the
						// change shown is new minus old. Example: 10 before and 15 now show "+5",
						// or 15 when maxed.
						case ImprovementUnlockData.Type.Worker:
							var worker = Game.instance.user.FindWorkerByUid(unlock.unlock);

							unlockControl.unlockName.text = worker.data.name;
							unlockControl.image.LoadAsync(worker.headTextureName);
							unlockControl.currentLevel.text = Utils.FormatNumber(unlock.max);
							unlockControl.description.text = Game.instance.text.GetText("improvement_unlock_max_level");

							if (newUnlock != null)
							{
								if (!isMaxed)
								{
									unlockControl.nextLevel.text = string.Format("+{0}", Utils.FormatNumber(newUnlock.max - unlock.max));
								}
								else
								{
									unlockControl.currentLevel.text = Utils.FormatNumber(newUnlock.max);
								}
							}

							break;
						case ImprovementUnlockData.Type.Hero:

							// Town hall improvements hide hero cards, and continue skips the
							// highlight and list placement below, so the card never joins the
							// three ordered lists.
							if (improvementData.uid.StartsWith("townhall"))
							{
								unlockControl.gameObject.SetActive(false);
								continue;
							}

							var hero = Game.instance.user.FindCustomerByUid(unlock.unlock);

							unlockControl.unlockName.text = hero.data.name;
							unlockControl.image.LoadAsync(hero.headTextureName);
							unlockControl.currentLevel.text = Utils.FormatNumber(unlock.max);
							unlockControl.description.text = Game.instance.text.GetText("improvement_unlock_max_level");

							if (newUnlock != null)
							{
								if (!isMaxed)
								{
									unlockControl.nextLevel.text = string.Format("+{0}", Utils.FormatNumber(newUnlock.max - unlock.max));
								}
								else
								{
									unlockControl.currentLevel.text = Utils.FormatNumber(newUnlock.max);
								}
							}

							break;
						// Adventure unlocks also replace their max, so the change is a difference
						// just like the worker case.
						case ImprovementUnlockData.Type.Adventure:
							var adventure = Game.instance.data.FindAdventure(unlock.unlock);
							unlockControl.unlockName.text = Utils.FormatTitle(adventure.name);
							unlockControl.image.LoadAsync(adventure.uid);
							unlockControl.currentLevel.text = Utils.FormatNumber(unlock.max);
							unlockControl.description.text = Game.instance.text.GetText("improvement_new_floors");

							if (newUnlock != null)
							{
								if (!isMaxed)
								{
									unlockControl.nextLevel.text = string.Format("+{0}", Utils.FormatNumber(newUnlock.max - unlock.max));
								}
								else
								{
									unlockControl.currentLevel.text = Utils.FormatNumber(newUnlock.max);
								}
							}

							break;
						// Population is summed across levels like resources, so the next-level
						// text is the newly granted amount itself.
						case ImprovementUnlockData.Type.Population:
							unlockControl.unlockName.text = Game.instance.text.GetText("improvement_population");
							unlockControl.image.LoadAsync("icon_city_population");
							unlockControl.currentLevel.text = Utils.FormatNumber(unlock.max);
							unlockControl.description.text = Game.instance.text.GetText("improvement_new_population");

							if (newUnlock != null)
							{
								if (!isMaxed)
								{
									unlockControl.nextLevel.text = string.Format("+{0}", Utils.FormatNumber(newUnlock.max));
								}
								else
								{
									unlockControl.currentLevel.text = Utils.FormatNumber(unlock.max + newUnlock.max);
								}
							}

							break;
						// The name comes from the first entry in that family's improvement list.
						// When not maxed, the current value is blanked and only the added amount
						// is shown.
						case ImprovementUnlockData.Type.Building:
							var improvement = Game.instance.data.ImprovementFamilies[unlock.unlock][0];

							unlockControl.unlockName.text = improvement.name;
							unlockControl.image.LoadAsync("icon_building_" + unlock.unlock);
							unlockControl.currentLevel.text = Utils.FormatNumber(unlock.max);
							unlockControl.description.text = Game.instance.text.GetText("improvement_new_building_level");

							if (newUnlock != null)
							{
								if (!isMaxed)
								{
									unlockControl.currentLevel.text = string.Empty;
									unlockControl.nextLevel.text += string.Format("+{0}", Utils.FormatNumber(newUnlock.max));
								}
								else
								{
									unlockControl.currentLevel.text = Utils.FormatNumber(unlock.max + newUnlock.max);
								}
							}

							break;
					}

					// A matched unlock is highlighted and removed from the next-level list, so the
					// loop below only creates cards for unlocks that are new.
					if (newUnlock != null)
					{
						unlockControl.backgroundImage.color = unlockControl.newUnlockColor;

						newNextUnlocks.Add(unlockControl);

						unlocks.Remove(newUnlock);
					}
					else
					{
						oldUnlocks.Add(unlockControl);
					}
				}
			}

			// Each remaining unlock is new at this level; every such card is highlighted and its
			// level text reads as a fresh unlock.
			foreach (var unlock in unlocks)
			{
				var unlockControl = Clone(unlockPrefab, false);
				newUnlocks.Add(unlockControl);
				unlockControl.backgroundImage.color = unlockControl.newUnlockColor;

				unlockControl.currentLevel.text = Game.instance.text.GetText("improvement_unlock");

				switch (unlock.type)
				{
					case ImprovementUnlockData.Type.Resource:
						var resourceName = Game.instance.data.GetText(unlock.unlock);

						unlockControl.unlockName.text = resourceName;
						unlockControl.image.LoadAsync(unlock.unlock);
						unlockControl.description.text = Game.instance.text.GetText("improvement_new_resource");
						break;
					case ImprovementUnlockData.Type.Worker:
						var worker = Game.instance.user.FindWorkerByUid(unlock.unlock);

						unlockControl.unlockName.text = Utils.FormatTitle(worker.data.name);
						unlockControl.image.LoadAsync(worker.headTextureName);
						unlockControl.description.text = Game.instance.text.GetText("improvement_new_worker");
						break;
					case ImprovementUnlockData.Type.Hero:
						var hero = Game.instance.user.FindCustomerByUid(unlock.unlock);

						unlockControl.unlockName.text = Utils.FormatTitle(hero.data.name);
						unlockControl.image.LoadAsync(hero.headTextureName);
						unlockControl.description.text = Game.instance.text.GetText("improvement_new_hero");

						break;
					case ImprovementUnlockData.Type.Adventure:

						var adventure = Game.instance.data.FindAdventure(unlock.unlock);

						unlockControl.unlockName.text = Utils.FormatTitle(adventure.name);
						unlockControl.image.LoadAsync(adventure.uid);
						unlockControl.description.text = Game.instance.text.GetText("improvement_new_adventure");
						break;
					case ImprovementUnlockData.Type.Population:
						unlockControl.unlockName.text = Game.instance.text.GetText("improvement_population");
						unlockControl.image.LoadAsync("icon_city_population");
						unlockControl.description.text = Game.instance.text.GetText("improvement_new_population");
						break;
					case ImprovementUnlockData.Type.Building:
						var improvement = Game.instance.data.ImprovementFamilies[unlock.unlock][0];

						unlockControl.unlockName.text = improvement.name;
						unlockControl.image.LoadAsync("icon_building_" + unlock.unlock);
						// When the unlocked building would be at its first step, the card is shown
						// as a level gain of unlock.max; otherwise it is labelled as a new
						// building.
						if (Game.instance.user.City.IsImprovementFirstStep(improvement))
						{
							unlockControl.currentLevel.text = string.Empty;
							unlockControl.description.text = Game.instance.text.GetText("improvement_new_building_level");
							unlockControl.nextLevel.text = string.Format("+{0}", Utils.FormatNumber(unlock.max));
						}
						else
						{
							unlockControl.description.text = Game.instance.text.GetText("improvement_new_building");
						}

						break;
				}
			}

			// With more than four cards the grid aligns to the top and scrolls to the top. With
			// fewer, it is centred, but only when it is not already centred. Centring shifts the
			// content down by half the height gap, for example a control 800 high and content 300
			// high give a y offset of -250.
			if (newUnlocks.Count + newNextUnlocks.Count + oldUnlocks.Count > 4)
			{
				unlockLayout.childAlignment = TextAnchor.UpperCenter;

				unlockContent.anchoredPosition = Vector2.zero;
				unlockContent.pivot = new Vector2(0, 1);
				unlockScroll.value = 1;
			}
			else if (unlockLayout.childAlignment != TextAnchor.MiddleCenter)
			{
				unlockLayout.childAlignment = TextAnchor.MiddleCenter;

				unlockContent.anchoredPosition = new Vector2(0, -((rectTransform.rect.height - unlockContent.rect.height) / 2));
				unlockContent.pivot = new Vector2(0, 0.5f);
				unlockScroll.value = 0.5f;
			}

			// The order of parenting sets the display order: new unlocks first, then increased
			// ones, then unchanged ones.
			foreach (var unlockControl in newUnlocks)
			{
				unlockControl.SetParent(unlockContent);
			}

			foreach (var unlockControl in newNextUnlocks)
			{
				unlockControl.SetParent(unlockContent);
			}

			foreach (var unlockControl in oldUnlocks)
			{
				unlockControl.SetParent(unlockContent);
			}
		}

		/// <summary>
		/// Reads the family's city boost for the active or inactive look and the timer. It then
		/// clears both boost lists and refills them from the chosen level's individual and
		/// collective boosts.
		/// </summary>
		private void UpdateBoosts()
		{
			// City boost uids are matched against the improvement family; SingleOrDefault throws
			// if the city holds two boosts for one family.
			_cityBoost = Game.instance.user.City.boosts.SingleOrDefault(x => x.uid == improvementData.family);

			if (_cityBoost != null && _cityBoost.isActive)
			{
				buildingTimerContent.gameObject.SetActive(true);
				buildingBackground.material = activeBuilding;
				buildingActiveText.text = Game.instance.text.GetText("building_active");
			}
			else
			{
				buildingBackground.material = unactiveBuilding;
				buildingTimerContent.gameObject.SetActive(false);
				buildingActiveText.text = Game.instance.text.GetText("building_inactive");
			}

			Utils.DestroyChildren(individualBoostContent, true);
			Utils.DestroyChildren(collectiveBoostContent, true);

			// Once maxed, the shown level's own boosts are listed. Otherwise the previous level's
			// boosts, the ones currently held, are listed, and a first level lists nothing.
			var boostsSource = isMaxed ? improvementData : previousImprovementData;

			if (boostsSource != null)
			{
				// Go through all individual boosts
				if (boostsSource.individuals.Count > 0)
				{
					for (var i = 0; i < boostsSource.individuals.Count; i++)
					{
						var individual = boostsSource.individuals[i];

						var individualBoostControl = Clone(individualBoostPrefab, false);
						individualBoostControl.SetParent(individualBoostContent);

						switch (individual.individualBoostType)
						{
							case BoostData.IndividualBoostType.CustomerXp:
								individualBoostControl.title.text = Game.instance.text.GetText("boost_xp_title");
								individualBoostControl.description.text = Game.instance.text.GetText("boost_xp_description");
								// The text after the first '.' in modifies is used as the customer
								// uid to find the portrait.
								individualBoostControl.image.LoadAsync(Game.instance.user.FindCustomerByUid(individual.modifies.Split('.')[1]).headTextureName);
								individualBoostControl.boost.text = string.Format("+{0}", Utils.FormatNumber(individual.val));
								break;
							case BoostData.IndividualBoostType.PlayerXp:
								individualBoostControl.title.text = Game.instance.text.GetText("boost_xp_title");
								individualBoostControl.description.text = Game.instance.text.GetText("boost_xp_description");
								individualBoostControl.image.LoadAsync("level_player");
								individualBoostControl.boost.text = string.Format("+{0}", Utils.FormatNumber(individual.val));
								break;
							case BoostData.IndividualBoostType.QuestTime:
								individualBoostControl.title.text = Game.instance.text.GetText("boost_time_title");
								individualBoostControl.description.text = Game.instance.text.GetText("boost_time_description");
								individualBoostControl.image.LoadAsync("icon_adventure");

								// val is negated to build the span, so a negative value such as
								// -300 becomes a 300-second span shown with a leading minus.
								var timeSpan = TimeSpan.FromSeconds(-individual.val);
								individualBoostControl.boost.text = string.Format("-{0}", Utils.FormatTimeSpan(timeSpan));
								break;
							case BoostData.IndividualBoostType.ResourceQuantity:
								individualBoostControl.title.text = Game.instance.text.GetText("boost_resource_title");
								individualBoostControl.description.text = Game.instance.text.GetText("boost_resource_description");
								individualBoostControl.image.LoadAsync(individual.modifies);
								individualBoostControl.boost.text = string.Format("+{0}", Utils.FormatNumber(individual.val));
								break;
							case BoostData.IndividualBoostType.WorkerXp:
								individualBoostControl.title.text = Game.instance.text.GetText("boost_xp_title");
								individualBoostControl.description.text = Game.instance.text.GetText("boost_xp_description");
								individualBoostControl.image.LoadAsync(Game.instance.user.FindWorkerByUid(individual.modifies.Split('.')[1]).headTextureName);
								individualBoostControl.boost.text = string.Format("+{0}", Utils.FormatNumber(individual.val));
								break;
							case BoostData.IndividualBoostType.Energy:
								individualBoostControl.title.text = Game.instance.text.GetText("boost_energy_title");
								individualBoostControl.description.text = Game.instance.text.GetText("boost_energy_description");
								individualBoostControl.image.LoadAsync("icon_energy");
								// val is a fraction scaled to a percentage, so 0.1 is shown as
								// 10%.
								individualBoostControl.boost.text = string.Format("{0}%", individual.val * 100);
								break;
                            case BoostData.IndividualBoostType.Upgrade:
                                individualBoostControl.title.text = Game.instance.text.GetText("boost_upgrade_title");
                                individualBoostControl.description.text = Game.instance.text.GetText("boost_time_description");
                                individualBoostControl.image.LoadAsync("icon_upgrade");

                                var timeSpan1 = TimeSpan.FromSeconds(-individual.val);
                                individualBoostControl.boost.text = string.Format("-{0}", Utils.FormatTimeSpan(timeSpan1));
                                break;
                        }
					}
				}

				// Go through all collective boosts
				if (boostsSource.collectives.Count > 0)
				{
					for (var i = 0; i < boostsSource.collectives.Count; i++)
					{
						var collective = boostsSource.collectives[i];
					    // DisciplineCapacity boosts are skipped before a card is cloned, so they
					    // leave no empty card.
					    if (collective.collectiveBoostType == BoostData.CollectiveBoostType.DisciplineCapacity)
					    {
					        continue;
					    }

						var collectiveBoostControl = Clone(collectiveBoostPrefab, false);
						collectiveBoostControl.SetParent(collectiveBoostContent);

						switch (collective.collectiveBoostType)
						{
							case BoostData.CollectiveBoostType.CustomerPower:
								var customer = Game.instance.user.FindCustomerByUid(collective.modifies.Split('.')[1]);

								collectiveBoostControl.image.LoadAsync(customer.headTextureName);
								collectiveBoostControl.title.text = Game.instance.text.GetText("boost_power_title");
								collectiveBoostControl.boost.text = string.Format("+{0}%", Utils.FormatNumber(collective.val * 100));
								collectiveBoostControl.description.text = Game.instance.text.GetText("boost_power_description");
								break;
							case BoostData.CollectiveBoostType.Discipline:

								collectiveBoostControl.image.LoadAsync(collective.modifies);
								collectiveBoostControl.title.text = Game.instance.text.GetText("boost_discipline_title");
								collectiveBoostControl.boost.text = string.Format("+{0}", Utils.FormatNumber(collective.val));
								collectiveBoostControl.description.text = Game.instance.text.GetText("boost_discipline_description");
								break;
							case BoostData.CollectiveBoostType.PlayerXp:
								collectiveBoostControl.image.LoadAsync("level_player");
								collectiveBoostControl.title.text = Game.instance.text.GetText("boost_xp_title");
								collectiveBoostControl.boost.text = string.Format("+{0}", Utils.FormatNumber(collective.val));
								collectiveBoostControl.description.text = Game.instance.text.GetText("boost_xp_collective_description");
								break;
							case BoostData.CollectiveBoostType.QuestTime:
								collectiveBoostControl.image.LoadAsync("icon_adventure");
								collectiveBoostControl.title.text = Game.instance.text.GetText("boost_time_title");
								// val is a time multiplier, and the shown reduction is its
								// distance from 1; for example 0.9 shows as 10%.
								collectiveBoostControl.boost.text = string.Format("{0}%", Mathf.Abs(collective.val - 1) * 100);
								collectiveBoostControl.description.text = Game.instance.text.GetText("boost_time_collective_description");
								break;
							case BoostData.CollectiveBoostType.ResourceRate:
								// The part of modifies before the first '_' is used as the
								// resource image key.
								var resource = collective.modifies.Split('_')[0];

								collectiveBoostControl.image.LoadAsync(resource);
								collectiveBoostControl.title.text = Game.instance.text.GetText("boost_per_hour_title");
								collectiveBoostControl.boost.text = string.Format("+{0}", Utils.FormatNumber(collective.val));
								collectiveBoostControl.description.text = Game.instance.text.GetText("boost_per_hour_description");
								break;
							case BoostData.CollectiveBoostType.WorkerXp:
								// Here the worker uid is the text before the first '_', unlike the
								// individual boost, which splits on '.'.
								var worker = Game.instance.user.FindWorkerByUid(collective.modifies.Split('_')[0]);

								collectiveBoostControl.image.LoadAsync(worker.headTextureName);
								collectiveBoostControl.title.text = Game.instance.text.GetText("boost_xp_title");
								collectiveBoostControl.boost.text = string.Format("+{0}", Utils.FormatNumber(collective.val));
								collectiveBoostControl.description.text = Game.instance.text.GetText("boost_xp_collective_description");
								break;
							case BoostData.CollectiveBoostType.Upgrade:
								collectiveBoostControl.image.LoadAsync("icon_upgrade");
								collectiveBoostControl.title.text = Game.instance.text.GetText("boost_upgrade_title");
								collectiveBoostControl.boost.text = string.Format("{0}%", collective.val * 100);
								collectiveBoostControl.description.text = Game.instance.text.GetText("boost_upgrade_description");
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the list and disables both arrows until the reply arrives, which stops the screen
		/// from switching buildings while a request is pending. It then asks the server for this
		/// family's top investors.
		/// </summary>
		private void UpdateTopInvestors()
		{
			Utils.DestroyChildren(investorsContent, true);

			nextBuilding.interactable = false;
			prevBuilding.interactable = false;

			Game.instance.ServerSend("command", "GetTopInvestors", "family", improvementData.family);
		}

		/// <summary>
		/// Handles the GetTopInvestors reply: it turns navigation back on, whatever the payload,
		/// and then lists the investors if any were returned.
		/// </summary>
		private void OnGetTopInvestors(object eventHandler, NetworkEventDispatcher.EventArgs args)
		{
			nextBuilding.interactable = true;
			prevBuilding.interactable = true;

			var investors = (args.evt as GetTopInvestors).topInvestors;

			if (investors != null)
			{
				var rank = 1;

				// More than five investors means a scrolling list, aligned to the top; otherwise
				// the list is centred the same way as the unlock grid.
				if (investors.Count > 5)
				{
					investorsLayout.childAlignment = TextAnchor.UpperCenter;

					investorsContent.anchoredPosition = Vector2.zero;
					investorsContent.pivot = new Vector2(0, 1);
					investorsScroll.value = 1;
				}
				else if (investorsLayout.childAlignment != TextAnchor.MiddleCenter)
				{
					investorsLayout.childAlignment = TextAnchor.MiddleCenter;

					investorsContent.anchoredPosition = new Vector2(0, -((rectTransform.rect.height - investorsContent.rect.height) / 2));
					investorsContent.pivot = new Vector2(0, 0.5f);
					investorsScroll.value = 0.5f;
				}

				// Each investor is a dictionary with "id" and "a" keys; ranks count from 1 in the
				// order the server sent them. A name is filled in only for current city members,
				// and the mayor's name uses the cityMayor font material.
				foreach (Dictionary<string, object> investor in investors)
				{
					var investorControl = Clone(investorPrefab, false);

					investorControl.SetParent(investorsContent);

					var cityMember = Game.instance.user.City.members.SingleOrDefault(x => x.id == investor["id"] as string);

					if (cityMember != null)
					{
						investorControl.username.text = cityMember.name;
						investorControl.username.fontSharedMaterial = cityMember.id == Game.instance.user.City.mayorId ? investorControl.cityMayor : investorControl.cityMember;
					}

					// The cast unboxes, so "a" must hold a boxed long; any other boxed numeric
					// type throws InvalidCastException.
					investorControl.amount.text = Utils.abreviateNumber((long)investor["a"]);
					investorControl.rank.text = string.Format("{0}. ", Utils.FormatNumber(rank));
					rank++;
				}
			}
		}

		/// <summary>
		/// Fills the title, image, level labels and progress bar. Later steps in OnUpdateUI read
		/// buildingProgress's maxValue and value, so the bar must be set here first.
		/// </summary>
		private void UpdateImprovement()
		{
			var imp = improvementData;

			if (imp != null)
			{
				var name = Game.instance.data.FindImprovementName(imp);

				topTitle.text = Utils.FormatTitle(name);

				buildingImage.LoadAsync("building_" + imp.family);

				if (!isMaxed)
				{
					// When not maxed, the shown data is the level being funded, so the labels read
					// level-1 to level. Example: amount 2500, previous 1000 and family total 1400
					// give a bar of 400 out of 1500, shown as "400 / 1,500".
					buildingLevel.text = (imp.level - 1).ToString();
					buildingNextLevel.text = imp.level.ToString();

					buildingProgress.minValue = 0;
					buildingProgress.maxValue = imp.amount - previousInvestment;

					buildingProgress.value = currentInvestment;

					nextLevelText.text = string.Format("{0}", Game.instance.text.GetText("next_level"));
					progressText.text = string.Format("{0} <color=#DDDDDD>/ {1}", Utils.FormatNumber(buildingProgress.value), Utils.FormatNumber(buildingProgress.maxValue));
				}
				else
				{
					buildingLevel.text = imp.level.ToString();
					buildingNextLevel.text = Game.instance.text.GetText("building_level_capped");

					buildingProgress.minValue = 0;
					// When maxed, the bar is set full over this level's own span, or over the
					// whole amount for a first level.
					buildingProgress.maxValue = previousImprovementData != null ? imp.amount - previousImprovementData.amount : imp.amount;
					buildingProgress.value = buildingProgress.maxValue;

					nextLevelText.text = string.Empty;
					progressText.text = string.Empty;

					// Check the next improvement uid
					var nextImpId = imp.uid.Substring(0, imp.uid.Length - 2) + string.Format("{0:D2}", imp.level + 1);

					if (Game.instance.data.Improvements.ContainsKey(nextImpId))
					{
						var nextImp = Game.instance.data.Improvements[nextImpId];
						// A non-null next step means another improvement must reach a given level
						// first. The next-level label is then blanked, and that improvement's name
						// and level are shown as the blocker.
						var nextStepToUnlock = Game.instance.user.City.GetNextStepToUnlock(nextImp);

						if (nextStepToUnlock != null)
						{
							buildingNextLevel.text = string.Empty;
							nextLevelText.text = Game.instance.text.GetText("building_level_blocked") + string.Format("\n<size=-5>{0}", string.Format(Game.instance.text.GetText("building_parent"),
								Game.instance.data.FindImprovementName(nextStepToUnlock), nextStepToUnlock.level));
						}
					}
				}

				buildingLevel.ForceMeshUpdate();
				nextLevelText.ForceMeshUpdate();
				progressText.ForceMeshUpdate();
			}
		}

		/// <summary>
		/// Hides the gem confirmation and sets each panel to match its tab. While the investors tab
		/// is on, every call sends a fresh top-investor request.
		/// </summary>
		private void UpdateVisibility()
		{
			confirmControl.gameObject.SetActive(false);

			// The investment panel needs the boosts tab and a previous level that has at least one
			// individual boost.
			investmentPanel.gameObject.SetActive
			(
				buildingBoostsButton.isToggled && 
				previousImprovementData != null &&
				previousImprovementData.individuals.Count > 0
			);

			unlockPanel.gameObject.SetActive(buildingNextLevelButton.isToggled);
			investorsPanel.gameObject.SetActive(buildingTopInvestorsButton.isToggled);

			if (buildingTopInvestorsButton.isToggled)
			{
				UpdateTopInvestors();
			}
		}

		/// <summary>
		/// Turns the controls back on and sets the slider bounds from the progress bar. The step is
		/// maxValue times minimumInvestment, rounded; for example 1500 × 0.1 gives 150. When not
		/// maxed the step is cut to what remains, so value 1400 gives 100, and the slider max is
		/// the remaining amount but never below the step.
		/// </summary>
		private void UpdateInvestment()
		{
			if (improvementData != null)
			{
				investGoldButton.interactable = true;
				investGemsButton.interactable = true;

				investmentButton.interactable = true;
				investmentSlider.interactable = true;

				var increment = Mathf.Round(buildingProgress.maxValue * Game.instance.data.Constants.minimumInvestment);

				if (!isMaxed)
				{
					increment = buildingProgress.value + increment > buildingProgress.maxValue ? buildingProgress.maxValue - buildingProgress.value : increment;
				}

				investmentSlider.minValue = increment;

				investmentSlider.maxValue = !isMaxed ? Mathf.Max(investmentSlider.minValue, (float)(buildingProgress.maxValue - buildingProgress.value)) : buildingProgress.maxValue;

				// The value 1 rounds and clamps up to minValue, so each rebuild resets the slider
				// to one step.
				UpdateSlider(1);

				// The toggle and the currency icon follow _isGold, so TriggerGold and TriggerGems
				// only need to set the flag and call this.
				investGoldButton.isToggled = _isGold;
				investGemsButton.isToggled = !_isGold;

				investGoldImage.gameObject.SetActive(_isGold);
				investGemsImage.gameObject.SetActive(!_isGold);
			}
		}

		/// <summary>
		/// The slider handler. It rounds the value with Utils.MRound against the step and clamps it
		/// to the slider bounds. If adding one more minimum would reach the max, it jumps to the
		/// max; for example, with min 150 and max 1500, 1400 becomes 1500. A zero max leaves
		/// everything unchanged.
		/// </summary>
		private void UpdateSlider(float f)
		{
			var increment = (long)Mathf.Round(buildingProgress.maxValue * Game.instance.data.Constants.minimumInvestment);
			if (investmentSlider.maxValue != 0)
			{
				var remainder = Mathf.Max(investmentSlider.minValue, Mathf.Min(investmentSlider.maxValue, Utils.MRound(f, increment)));
				if ((remainder + investmentSlider.minValue) >= investmentSlider.maxValue)
				{
					investmentSlider.value = investmentSlider.maxValue;
				}
				else
				{
					investmentSlider.value = remainder;
				}
				
				UpdateSliderState();
			}
		}

		/// <summary>
		/// In gold mode the pay button needs enough gold for the slider value. In gem mode it stays
		/// on and TriggerPay checks the gem cost. The label shows the gold amount, or its gem price
		/// from City.GemsCostForGoldInvestment.
		/// </summary>
		private void UpdateSliderState()
		{
			investmentButton.interactable = _isGold ? Game.instance.user.Gold >= investmentSlider.value : true;
			investmentSliderText.text = _isGold ? Utils.FormatNumber(investmentSlider.value) : Utils.FormatNumber(City.GemsCostForGoldInvestment(Convert.ToInt64(investmentSlider.value)));
		}
		#endregion

		#region OTHER
		/// <summary>
		/// Merges the unlocks of every lower level in the family into _unlocks. Population and
		/// resource maxes are summed, for example 5 and 3 give 8. Other types keep the value from
		/// the last level in family order. Entries are new ImprovementUnlockData objects, so the
		/// summing does not touch the game data.
		/// </summary>
		private void UpdateUnlocksData()
		{
			_unlocks.Clear();

			foreach (var improvement in Game.instance.data.ImprovementFamilies[improvementData.family].Where(x => x.level < improvementData.level))
			{
				foreach (var unlock in Game.instance.data.FindImprovementUnlocks(improvement))
				{
					if (_unlocks.ContainsKey(unlock.type))
					{
						// SingleOrDefault throws if two stored entries of one type share an unlock
						// id.
						var storedData = _unlocks[unlock.type].SingleOrDefault(x => x.unlock == unlock.unlock);

						if (storedData != null)
						{
							if (storedData.type == ImprovementUnlockData.Type.Population || storedData.type == ImprovementUnlockData.Type.Resource)
							{
								storedData.max += unlock.max;
							}
							else
							{
								storedData.max = unlock.max;
							}
						}
						else
						{
							_unlocks[unlock.type].Add(new ImprovementUnlockData(unlock.type, unlock.unlock, unlock.max));
						}
					}
					else
					{
						_unlocks.Add(unlock.type, new List<ImprovementUnlockData>() { new ImprovementUnlockData(unlock.type, unlock.unlock, unlock.max) });
					}
				}
			}
		}
		#endregion

		#region TRIGGERS
		/// <summary>
		/// Acts only while the gold toggle reads as off: it switches to gold, rebuilds the slider
		/// bounds and text, and clears the gems toggle.
		/// </summary>
		private void TriggerGold()
		{
			if (!investGoldButton.isToggled)
			{
				_isGold = true;
				UpdateInvestment();
				investGemsButton.isToggled = false;
			}
		}

		/// <summary>
		/// Mirrors TriggerGold for gems: it clears _isGold and rebuilds, so the label turns to a
		/// gem price and the pay button stays on.
		/// </summary>
		private void TriggerGems()
		{
			if (!investGemsButton.isToggled)
			{
                _isGold = false;
                UpdateInvestment();
                investGoldButton.isToggled = false;
			}
		}

		/// <summary>
		/// Gold mode sends the investment straight away with useGems false. Gem mode prices the
		/// slider amount in gems. If the player has enough, a confirmation dialog opens and sends
		/// only on Confirm; if not, the missing-gems popup is shown.
		/// </summary>
		private void TriggerPay()
		{
            if (_isGold)
            {
                Analytics.LogEvent(string.Format("Building:{0}:Investment:Gold:{1}", (Game.instance.data.FindImprovementName(improvementData)), investmentSlider.value));

                _command.Send("command", "CityInvestment", "improvement", improvementData.uid, "amount", Convert.ToInt64(investmentSlider.value), "useGems", false, "gemsPrediction", 0);

                Game.instance.soundManager.PlaySound(eSoundId.eSFX_CollectCoins, null, eSoundId.eInvalidSoundId);
            }
            else
            {
                var cost = City.GemsCostForGoldInvestment(Convert.ToInt64(investmentSlider.value));
                if (Game.instance.user.Gems >= cost)
                {
	                confirmControl.gameObject.SetActive(true);
	                confirmControl.Init
	                (
		                result =>
		                {
			                if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
			                {
				                Analytics.LogEvent(string.Format("Building:{0}:Investment:Gems:{1}", (improvementData.uid), cost));
				                Analytics.LogEvent(string.Format("Gems:Purchase:BuildingInvestment:{0}:{1}:{2}", Game.instance.data.FindImprovementName(improvementData), improvementData.uid, cost));
                                Analytics.LogEvent(string.Format("Gems:ConfirmFlow:ConfirmPopup:Confirmed:BuildingInvest:{0}", cost));

                                // The amount and gem prediction are read from the slider again
                                // when Confirm is pressed, not taken from the cost computed when
                                // the dialog opened.
                                _command.Send("command", "CityInvestment", "improvement", improvementData.uid, "amount", Convert.ToInt64(investmentSlider.value), "useGems", true, "gemsPrediction", City.GemsCostForGoldInvestment(Convert.ToInt64(investmentSlider.value)));
			                }
			                else
			                {
                                Analytics.LogEvent(string.Format("Gems:ConfirmFlow:ConfirmPopup:Refused:BuildingInvestment:{0}", cost));
			                }
		                }
	                );
                }
                else
                {
                    Analytics.LogEvent("Gems:ConfirmFlow:MissingGemsPopup:BuildingInvest");

	                _missingGemsControl = Clone(missingGemsPrefab, false);
	                WindowManager.instance.SetPopupWindow(_missingGemsControl);
                }
            }
		}

		/// <summary>
		/// Moves to the next family in the ring and wraps from the last to the first. When the
		/// shown improvement is not in the list, it starts at the first; First throws if the list
		/// is empty. Any open gem confirmation is closed.
		/// </summary>
		private void NextBuilding()
		{
			var index = buildingsData.IndexOf(improvementData);

			if (index == -1)
			{
				data = buildingsData.First();
			}
			else
			{
				// If this is the last one, fetch the first one...
				data = (index == buildingsData.Count - 1) ? buildingsData.First() : buildingsData.ElementAt(index + 1);
			}

			confirmControl.gameObject.SetActive(false);
		}

		/// <summary>
		/// Moves to the previous family and wraps from the first to the last, with the same start
		/// rule and dialog close as NextBuilding.
		/// </summary>
		private void PreviousBuilding()
		{
			var index = buildingsData.IndexOf(improvementData);

			if (index == -1)
			{
				data = buildingsData.First();
			}
			else
			{
				// If this is the first one, fetch the last one...
				data = (index == 0) ? buildingsData.Last() : buildingsData.ElementAt(index - 1);
			}

			confirmControl.gameObject.SetActive(false);
		}

		/// <summary>
		/// Next-level improvements go in first, then each current improvement whose family is not
		/// already present, so each family appears once. Each uid must exist in Improvements, or
		/// the indexer throws.
		/// </summary>
		private void UpdateBuildingsData()
		{
			buildingsData.Clear();

			foreach (var next in Game.instance.user.City.nextImprovementsUid)
			{
				buildingsData.Add(Game.instance.data.Improvements[next]);
			}

			foreach (var current in Game.instance.user.City.currentImprovementsUid)
			{
				var currentImprovement = Game.instance.data.Improvements[current];

				if (buildingsData.SingleOrDefault(x => x.family == currentImprovement.family) == null)
				{
					buildingsData.Add(currentImprovement);
				}
			}
		}

		/// <summary>
		/// Closing goes through the parent view; with no view set, nothing happens.
		/// </summary>
		private void OnExit()
		{
			if(view != null)
			{
				view.ViewClose();
			}
		}
		#endregion

		#region CALLBACKS
		/// <summary>
		/// When the shown level is still open, the slider resets to one step and the list, progress
		/// and boosts are refreshed. Otherwise the screen moves to the family's next improvement if
		/// there is one, does a full refresh if not maxed, or refreshes only the boosts.
		/// </summary>
		private void OnCityChange(object sender, EventArgs e)
		{
			if (Game.instance.user.City.nextImprovementsUid.Contains(improvementData.uid))
			{
				investmentSlider.maxValue = buildingProgress.maxValue - buildingProgress.value;
				investmentSlider.value = (long)Mathf.Round(buildingProgress.maxValue * Game.instance.data.Constants.minimumInvestment);

				UpdateBuildingsData();
				UpdateImprovement();
				UpdateBoosts();
			}
			else
			{
				var improvementNext = Game.instance.user.City.GetNextFamilyImprovementData(improvementData.family);

				if (improvementNext != null)
				{
					data = improvementNext;
				}
				else if (!isMaxed)
				{
					UpdateUI();
				}
				else
				{
					UpdateBoosts();
				}
			}
		}

		/// <summary>
		/// Any change to the boost collection or to one of its boosts redraws the boost section and
		/// timer.
		/// </summary>
		private void OnBoostsChange(object sender, CallbackArg e)
		{
			UpdateBoosts();
		}

		#endregion
		/// <summary>
		/// Public with no listener added here, so it can be bound from the slider's UI events.
		/// </summary>
		public void PlaySoundOnSliderClick()
		{
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick, null, eSoundId.eInvalidSoundId);
		}
	}
}
