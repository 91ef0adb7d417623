/*
 * Runs the top HUD: the gold, gems and name texts, a countdown for the time-limited offer with the
 * most time left, and shortcut buttons. Other screens shape the header through counters and flags;
 * every setter calls UpdateMenuMode, which re-derives what is shown. Gold and gems changes are
 * animated through TextTweener, and lock flags let a caller freeze the displayed value until it
 * unlocks. Start subscribes to user data, seeds the tweeners and registers itself as
 * Game.instance.playerHud; OnDestroy detaches the data and button handlers.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class PlayerHudControl : Control
	{
		public TextMeshProUGUI textGold;
		public TextMeshProUGUI textGems;
		public TextMeshProUGUI textLimitedSpecialOffers;
		public TextMeshProUGUI textName;
		public InventoryHudControl inventoryHudControl;

		public EnergyRefillControl energyRefillPrefab;
		public RankingsControl rankingsControlPrefab;

		public Button buttonPlayer;
		public Button buttonCheat;
		public Button buttonGems;
		public Button buttonEnergy;
		public Button buttonSettings;
		public Button buttonRankings;

		public SettingsControl settingsPrefab;

		public TooltipControl tooltipPrefab;
		public RectTransform tooltipPanel;

		/// <summary>
		/// Created in Start from the current values, so the first tween starts from the real
		/// balance rather than zero.
		/// </summary>
		private TextTweener _goldTweener;
		private TextTweener _gemsTweener;

		private bool _hasLimitedOffers = false;
		private StarterPackageData _limitedOffer;

		private bool _isGoldLocked = false;
		/// <summary>
		/// While locked, gold change events are ignored and the text stays frozen. Unlocking
		/// immediately tweens to the current gold, so the display catches up on any change missed
		/// in between.
		/// </summary>
		public bool isGoldLocked
		{ 
			get 
			{
				return _isGoldLocked;
			}
			set
			{
				_isGoldLocked = value;

				if (!_isGoldLocked)
					OnGoldChange(null, null);
			}
		}

		private bool _isGemsLocked = false;
		/// <summary>
		/// Same behaviour as isGoldLocked, but for the gems counter.
		/// </summary>
		public bool isGemsLocked
		{ 
			get 
			{
				return _isGemsLocked;
			}
			set
			{
				_isGemsLocked = value;

				if (!_isGemsLocked)
					OnGemsChange(null, null);
			}
		}

		private int _shortMenu = 0;
		private int _showGemsMode = 0;
		private int _showGoldMode = 0;
		private bool _showGems = false;
		private bool _forceShowInventory = false;
		private bool _forceShowSettingsAndRankings = false;

		/// <summary>
		/// Counter of the screens that want the short header (each open adds one, each close
		/// takes one): while above zero, the shortcut buttons and the inventory are hidden and the
		/// gold and gems counters only show when asked for.
		/// </summary>
		public int shortMenu
		{
			get { return _shortMenu; }
			set { _shortMenu = value; UpdateMenuMode(); }
		}

		/// <summary>
		/// Counter of the screens that want the gems counter in the short header.
		/// </summary>
		public int showGemsMode
		{
			get { return _showGemsMode; }
			set { _showGemsMode = value; UpdateMenuMode(); }
		}

		/// <summary>
		/// Counter of the screens that want the gold counter in the short header.
		/// </summary>
		public int showGoldMode
		{
			get { return _showGoldMode; }
			set { _showGoldMode = value; UpdateMenuMode(); }
		}

		/// <summary>
		/// Shows the gems counter whatever the header mode.
		/// </summary>
		public bool showGems
		{
			get { return _showGems; }
			set { _showGems = value; UpdateMenuMode(); }
		}

		/// <summary>
		/// True in the full header or when something asks for gems. Example: shortMenu=2,
		/// showGemsMode=0, showGems=false gives false; raising showGemsMode to 1 makes it true.
		/// </summary>
		public bool isShowingGems
		{
			get { return _shortMenu <= 0 || _showGemsMode > 0 || _showGems; }
		}

		public bool forceShowInventory
		{
			get { return _forceShowInventory; }
			set { _forceShowInventory = value; UpdateMenuMode(); }
		}

		public bool forceShowSettingsAndRankings
		{
			get { return _forceShowSettingsAndRankings; }
			set { _forceShowSettingsAndRankings = value; UpdateMenuMode(); }
		}

		/// <summary>
		/// Shows or hides the whole header. There is no show animation, so animate changes
		/// nothing: the header switches at once.
		/// </summary>
		public void ShowUI(bool show, bool animate)
		{
			gameObject.SetActive(show);

			if (show)
			{
				UpdateMenuMode();
			}
		}

		/// <summary>
		/// Full mode is shortMenu at or below zero, so a counter pushed negative still counts as
		/// full. Example: shortMenu=1, showGoldMode=1 shows gold, hides the player and energy
		/// buttons, and shows inventory only if forced.
		/// </summary>
		private void UpdateMenuMode()
		{
			bool full = _shortMenu <= 0;

			SetVisible(textGold, full || _showGoldMode > 0);
			SetVisible(textGems, isShowingGems);
			SetVisible(buttonGems, isShowingGems);

			SetVisible(inventoryHudControl, full || _forceShowInventory);
			SetVisible(buttonPlayer, full);
			SetVisible(buttonEnergy, full);
			SetVisible(buttonSettings, full || _forceShowSettingsAndRankings);
			SetVisible(buttonRankings, full || _forceShowSettingsAndRankings);
		}

		/// <summary>
		/// Skips null references and only calls SetActive when the state actually changes.
		/// </summary>
		private static void SetVisible(Component c, bool visible)
		{
			if (c != null && c.gameObject.activeSelf != visible)
			{
				c.gameObject.SetActive(visible);
			}
		}

		protected override void Start()
		{
			base.Start();

			Game.instance.user.Gold.onChange += OnGoldChange;
			Game.instance.user.Gems.onChange += OnGemsChange;
			Game.instance.user.PlayerName.onChange += OnNameUpdate;

			textName.text = Game.instance.user.Name;

			buttonGems.onClick.AddListener(OnButtonGems);
			buttonEnergy.onClick.AddListener (OnButtonEnergy);
			buttonPlayer.onClick.AddListener (OnButtonPlayer);
			// Offer validity depends on user flags, so any flag change recomputes the best offer;
			// the direct call sets it up on load.
			Game.instance.user.Flags.callbackContext.onChanges += UpdateSpecialOffer;
			UpdateSpecialOffer (null, null);

			buttonCheat.onClick.AddListener (OnButtonCheats);
			// The cheat button stays available unless the build is final.
			if(Game.IsFinalVersion())
				buttonCheat.gameObject.SetActive (false);
			
			_goldTweener = new TextTweener(textGold, Game.instance.user.Gold.value);
			_gemsTweener = new TextTweener(textGems, Game.instance.user.Gems.value);
			// Registers this HUD globally so other code can reach the counters and locks.
			Game.instance.playerHud = this;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Game.instance.user.Gold.onChange -= OnGoldChange;
			Game.instance.user.Gems.onChange -= OnGemsChange;
			Game.instance.user.PlayerName.onChange -= OnNameUpdate;
			Game.instance.user.Flags.callbackContext.onChanges -= UpdateSpecialOffer;

			buttonCheat.onClick.RemoveListener (OnButtonCheats);
			buttonGems.onClick.RemoveListener(OnButtonGems);
			buttonEnergy.onClick.RemoveListener (OnButtonEnergy);
			buttonPlayer.onClick.RemoveListener (OnButtonPlayer);
		}

		/// <summary>
		/// The event arguments are ignored: the target is always the current gold value, animated
		/// over 1.0 with ExpoOut easing. The unlock path passes nulls for this reason.
		/// </summary>
		private void OnGoldChange(object sender, CallbackArg arg)
		{
			if (!isGoldLocked)
				_goldTweener.TweenTo(Game.instance.user.Gold.value, 1.0, TweenerEasing.ExpoOut);
		}

		private void OnGemsChange(object sender, CallbackArg arg)
		{
			if (!isGemsLocked)
				_gemsTweener.TweenTo(Game.instance.user.Gems.value, 1.0, TweenerEasing.ExpoOut);
		}

		/// <summary>
		/// Picks the valid time-limited offer with the most time left. _limitedOffer is cleared
		/// at the start, so only offers valid now compete on time left; _hasLimitedOffers becomes
		/// true only when some offer is picked during this pass.
		/// </summary>
		void UpdateSpecialOffer (object sender, CallbackArgs e)
		{
			_hasLimitedOffers = false;
			_limitedOffer = null;
			textLimitedSpecialOffers.text = string.Empty;

			foreach (var x in Game.instance.data.starterPackages.Select(x=>x.Value))
			{
				if (x.expiresType == StarterPackageData.ExpiresType.TimeLimited && x.isValid)
				{
					if (_limitedOffer == null || x.timeLeft > _limitedOffer.timeLeft)
					{
						_limitedOffer = x;
						_hasLimitedOffers = true;
					}
				}
			}
		}

		private void OnNameUpdate(object sender, CallbackArg e)
		{
			textName.text = Game.instance.user.Name;
		}

		/// <summary>
		/// Checks for an open gem packages view first so repeated taps do not stack copies.
		/// </summary>
		private void OnButtonGems()
		{
			if(Game.instance.views.GetView<ViewGemPackages>() == null)
			{
				Analytics.LogEvent("Gems:ViewPackages:HudGemsButtonClick");
				Game.instance.views.ViewCreate<ViewGemPackages>().ViewShow();
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_CardListOpen);
			}
		}

		private void OnButtonEnergy()
		{

			// The dialog opens only when energy is below the energy_capacity modifier and no
			// refill dialog exists, which refCount of zero indicates.
			if ((long)Game.instance.user.Energy < (long)Game.instance.user.Modifier.value["energy_capacity"] &&
				EnergyRefillControl.refCount == 0)
			{
				EnergyRefillControl ctrl = Clone<EnergyRefillControl>(energyRefillPrefab);
				// Only the Refill result is handled here. It flushes a pending dialog's command
				// stack, then sends RefillEnergy with the dialog's gem cost as the expected price.
				// The dialog closes only after the server responds.
				ctrl.callback += delegate (EnergyRefillControl.DialogResult result){
					if(result == EnergyRefillControl.DialogResult.Refill)
					{
						ViewDialog viewDialog = Game.instance.views.GetView<ViewDialog>();

						if(viewDialog != null)
						{
							viewDialog.dialogControl.FlushCommandStack();
						}

						ServerCommand cmd = new ServerCommand();

						cmd.onServerResponseEvent += () =>
						{
							ctrl.Close();
						};

						cmd.Send("command", "RefillEnergy", "gemsPrediction", ctrl.GemsCost);
                    }
				};

				// Opened as a popup with link set to false.
				WindowManager.instance.SetPopupWindow(ctrl, link: false);
			}
		}

		private void OnButtonPlayer()
		{
			// Only opens the player detail view when no window layer is open.
			if (WindowManager.instance.currentLayer == WindowStacksManager.UILayer.None) {
				ViewDetail view = Game.instance.views.ViewCreate<ViewDetail>();
				view.shopkeeper = Game.instance.user.Shopkeeper;
				view.ViewShow();
			}
		}

		public void OnButtonCheats()
		{
			// With cheats allowed, the button opens a single cheats view; without them, it toggles
			// the debug text display instead.
			if (Game.instance.allowCheats) {
				if (Game.instance.views.GetView<ViewCheats> () == null) {
					ViewCheats view = Game.instance.views.ViewCreate<ViewCheats> ();
					view.ViewShow ();
				}
			} else
				Bootstrap.instance.ToggleDebugDisplayString ();
		}

		public void OnButtonViewRanking()
		{
			Game.instance.views.ViewCreate<ViewRanking> ().ViewShow ();
		}

		public void OnSettings()
		{
			// isCurrentlyActive stops a second settings popup from opening over the first.
			if (SettingsControl.isCurrentlyActive == false)
			{
				SettingsControl ctrl = Clone<SettingsControl>(settingsPrefab);
				WindowManager.instance.SetPopupWindow(ctrl);
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
			}
		}

		public void OnRankings()
		{
			if (RankingsControl.isCurrentlyActive == false)
			{
				RankingsControl ctrl = Clone<RankingsControl>(rankingsControlPrefab);
				WindowManager.instance.SetFullScreenWindow(ctrl);
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
			}
		}

		/// <summary>
		/// Each frame rebuilds the offer label with the localized title and the formatted time
		/// left. Once the offer expires, the text is cleared and the flag dropped, so updates stop
		/// until UpdateSpecialOffer finds another offer.
		/// </summary>
		private void Update()
		{
			if(_hasLimitedOffers)
			{
				if(!_limitedOffer.isExpired)
                    textLimitedSpecialOffers.text = $"{Game.instance.text.GetText("gem_package_limited_offers")}\n<size=-1>({string.Format(Game.instance.text.GetText("time_left"), Utils.FormatTimeSpan(_limitedOffer.timeLeft))})";						
				else
				{ 
					textLimitedSpecialOffers.text = string.Empty;
					_hasLimitedOffers = false;
				}
			}
		}
	}
}
