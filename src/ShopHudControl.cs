/*
 * Runs the shop HUD. Start clones the crafting-slot, module-options and resource-quantity panels
 * under this control. It subscribes to user tutorial, level, gold, invest, quest and invitation
 * changes, level loads and module selection. OnDestroy destroys those clones and removes the same
 * handlers. Tavern, city and city-unlock-investment buttons are recomputed from user state
 * whenever those events fire. Selecting a game module swaps the crafting slots for the module
 * options panel, and deselecting swaps them back.
 */
using System;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Bellanor
{
	public class ShopHudControl : Control
	{
		public RectTransform TavernContent;
		public ButtonController TavernButton;
		public RectTransform CityContent;
		public ButtonController CityButton;
		public Image CityButtonBackground;
		public CraftingSlotsControl craftingSlotsControlPrefabs;
		CraftingSlotsControl craftingSlotsControl;
		public ModuleOptionsControl moduleOptionsControlPrefab;
		ModuleOptionsControl moduleOptionsControl;
		public Image tavernNotification;
		public Image cityNotification;
		public ResourcesQuantityControl resourcesQuantityPrefab;
		ResourcesQuantityControl resourcesQuantityControl;
		/// <summary>
		/// One command object reused for every invest click.
		/// </summary>
		ServerCommand _serverCmd = new ServerCommand();
		public ButtonController TutInvestButton;
		public Image TutBackground;
		public TextMeshProUGUI topLabel;
		public TextMeshProUGUI btnLabel;
		public TextMeshProUGUI progressLabel;
		public FusionControl fusionPrefab;
		public ButtonController fusionBtn;

		protected override void Start()
		{
			base.Start();

			TavernButton.onClick.AddListener(OnTavern);
			CityButton.onClick.AddListener(OnCity);
			// The clones are created before any event handler is added, so the module selection
			// handlers always have panels to toggle.
			craftingSlotsControl = craftingSlotsControlPrefabs.Clone<CraftingSlotsControl>();
			craftingSlotsControl.SetParent(this);
			moduleOptionsControl = moduleOptionsControlPrefab.Clone<ModuleOptionsControl>();
			moduleOptionsControl.gameObject.SetActive(false);
			moduleOptionsControl.SetParent(this);

			resourcesQuantityControl = resourcesQuantityPrefab.Clone<ResourcesQuantityControl>();
			resourcesQuantityControl.SetParent(this);

			UpdateVisibleButtons();
			Game.instance.user.Tutorials.Flag1.onChange += OnUpdateUi;
			Game.instance.user.Level.onChange += OnUpdateUi;
			Game.instance.user.Gold.onChange += OnUpdateUi;
			Game.instance.user.TutorialInvest.onChange += OnUpdateUi;
			Game.instance.user.Quests.onChildChange += OnQuestsChanges;
			Game.instance.user.invitations.onChange += OnInvitationsChange;
			LoadingManager.instance.OnCurrentLoadedLevelChanged += UpdateVisibleButtons;
			GameModule.OnModuleSelected += OnModuleSelected;
			GameModule.OnModuleDeselected += OnModuleDeselected;

			UpdateTavernNotification();
			UpdateCityNotification();
			// Shown only when the user's fusion_max modifier is above zero; this file checks it
			// only here in Start.
			fusionBtn.gameObject.SetActive((long)Game.instance.user.Modifier.value["fusion_max"] > 0);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			TavernButton.onClick.RemoveListener(OnTavern);
			CityButton.onClick.RemoveListener(OnCity);
			craftingSlotsControl.Destroy();
			moduleOptionsControl.Destroy();
			resourcesQuantityControl.Destroy();

			Game.instance.user.Tutorials.Flag1.onChange -= OnUpdateUi;
			Game.instance.user.Level.onChange -= OnUpdateUi;
			Game.instance.user.Gold.onChange -= OnUpdateUi;
			Game.instance.user.TutorialInvest.onChange -= OnUpdateUi;
			Game.instance.user.Quests.onChildChange -= OnQuestsChanges;
			Game.instance.user.invitations.onChange -= OnInvitationsChange;
			GameModule.OnModuleSelected -= OnModuleSelected;
			GameModule.OnModuleDeselected -= OnModuleDeselected;
			LoadingManager.instance.OnCurrentLoadedLevelChanged -= UpdateVisibleButtons;
		}

		void OnUpdateUi(object sender, CallbackArg e)
		{
			UpdateVisibleButtons();
		}

		/// <summary>
		/// Refreshes both notification badges each time the HUD is re-enabled.
		/// </summary>
		protected override void OnEnable()
		{
			UpdateTavernNotification();
			UpdateCityNotification();
		}

		void UpdateVisibleButtons()
		{
			// There are three outcomes. If the city is not reachable, all city content is hidden.
			// If it is reachable but not unlocked, the invest tutorial is shown. If it is
			// unlocked, the city button is shown.
			TavernButton.interactable = Game.instance.user.CanGoInTavern();
			if (Game.instance.user.CanGoInCity()) {
				CityContent.gameObject.SetActive (true);
				if (!Game.instance.user.UnlockedCity ()) {
					CityButton.gameObject.SetActive (false);
					CityButtonBackground.gameObject.SetActive (false);
					TutInvestButton.gameObject.SetActive (true);
					TutBackground.gameObject.SetActive (true);
					// This runs on every gold, level and invest change, so removing before adding
					// keeps exactly one click listener.
					TutInvestButton.onClick.RemoveListener (OnTutInvestClick);
					TutInvestButton.onClick.AddListener (OnTutInvestClick);
					topLabel.text = Game.instance.text.GetText ("tutorial_invest_label");
					btnLabel.text = Utils.FormatNumber (Game.instance.data.Constants.cityUnlockInvestStep, ',');
					// Progress reads invested/total, for example "300/1000". The button is
					// clickable only while gold covers at least one investment step.
					progressLabel.text = string.Format ("{0}/{1}", Game.instance.user.TutorialInvest, Game.instance.data.Constants.cityUnlockInvestTotal);
					TutInvestButton.interactable = (Game.instance.user.Gold >= Game.instance.data.Constants.cityUnlockInvestStep);
				} else {
					CityButton.gameObject.SetActive (true);
					CityButtonBackground.gameObject.SetActive (true);
					CityButton.interactable = true;
					TutInvestButton.gameObject.SetActive (false);
					TutBackground.gameObject.SetActive (false);
					// Once the city is unlocked the tutorial listener is dropped, so a hidden
					// invest button cannot send commands.
					TutInvestButton.onClick.RemoveListener (OnTutInvestClick);
				}

			} else {
				CityContent.gameObject.SetActive (false);
			}
		}

		void OnQuestsChanges(object sender, CallbackArg e)
		{
			UpdateTavernNotification();
		}

		void UpdateTavernNotification()
		{
			// The tavern badge shows when at least one quest has the state "done".
			tavernNotification.gameObject.SetActive(Game.instance.user.Quests.Where(x => x.State == "done").Count() > 0);
		}

		void OnInvitationsChange(object sender, CallbackArg e)
		{
			UpdateCityNotification();
		}

		void UpdateCityNotification()
		{
			// The city badge shows whenever the invitation list is non-empty.
			cityNotification.gameObject.SetActive(Game.instance.user.invitations.Count > 0);
		}

		void OnTavern()
		{
			// Clicks are ignored while the tavern is locked or the views are not idle.
			if (Game.instance.user.CanGoInTavern() && Game.instance.views.IsIdle())
			{
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_GoTavern);
				Game.instance.gameMachine.TransitionTo<StateTavern>();
			}
		}

		void OnCity()
		{
			if (Game.instance.user.CanGoInCity() && Game.instance.views.IsIdle())
			{
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_GoCity);
				Game.instance.gameMachine.TransitionTo<StateCity>();
			}
		}

		void OnTutInvestClick()
		{
			// Only sends the command; this HUD redraws through the TutorialInvest and Gold change
			// handlers.
			_serverCmd.Send("command", "TutorialInvest");
		}

		/// <summary>
		/// Each call clones a new fusion window and hands it to the window manager as full screen.
		/// </summary>
		public void OnFusion()
		{
			FusionControl fusion = fusionPrefab.Clone<FusionControl>();
			WindowManager.instance.SetFullScreenWindow(fusion);
		}

		void OnModuleSelected(GameModule gameModule)
		{
			// The data is assigned before the panel is activated, so it opens already holding the
			// selected module.
			moduleOptionsControl.data = gameModule;
			moduleOptionsControl.gameObject.SetActive(true);
			craftingSlotsControl.gameObject.SetActive(false);
		}

		void OnModuleDeselected(GameModule gameModule)
		{
			moduleOptionsControl.data = null;
			moduleOptionsControl.gameObject.SetActive(false);
			craftingSlotsControl.gameObject.SetActive(true);
		}
	}
}
