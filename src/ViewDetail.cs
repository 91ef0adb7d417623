using System.Collections;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// Detail screen of one thing: an item, a hero, a worker, a module, a city building, a
	/// shopkeeper (profile) or the next shop level. The creator sets exactly one of them (plus its
	/// options) between ViewCreate and ViewShow; the matching detail control is cloned on show.
	/// The detail controls close the view from their OnDestroy after setting hasBeenDestroyed, so
	/// the window is then already gone and is not removed a second time.
	/// </summary>
	public class ViewDetail : View {
		public DetailItemControl itemPrefab;
		public DetailHeroControl heroPrefab;
		public DetailWorkerControl workerPrefab;
		public DetailModuleControl modulePrefab;
		public DetailBuildingControl buildingPrefab;
		public DetailShopkeeperControl shopkeeperPrefab;

		private Control _control;
		private AlertPopupControl _shopLevelPopup;

		/// <summary>
		/// An InventoryItemProxy, InventoryItem, ItemData or TradeItemData.
		/// </summary>
		public object item { get; set; }

		public Customer hero { get; set; }

		/// <summary>
		/// With hero: the PvP abilities tab is shown instead of the equipment tab.
		/// </summary>
		public bool openOnPvPAbilitiesTab { get; set; }

		public Worker worker { get; set; }

		/// <summary>
		/// A Module (owned) or a ModuleData (shop entry).
		/// </summary>
		public object module { get; set; }

		public ImprovementData building { get; set; }
		public bool isMaxed { get; set; }

		/// <summary>
		/// A CityMember or WorldMember (another player's profile), or the local User or its
		/// Shopkeeper (the player's own profile).
		/// </summary>
		public object shopkeeper { get; set; }
		public bool isPassByShopkeeper { get; set; }

		/// <summary>
		/// The ShopLevelData of the next shop expansion.
		/// </summary>
		public object shopLevel { get; set; }

		/// <summary>
		/// Shown as a popup over the current screen instead of full screen.
		/// </summary>
		public bool isPopup { get; set; }

		/// <summary>
		/// Set by the detail control when it is being destroyed: its window is gone already.
		/// </summary>
		public bool hasBeenDestroyed { get; set; }

		protected override void OnViewShow() {
			if (item != null) {
				DetailItemControl control = Control.Clone<DetailItemControl>(itemPrefab, false);
				control.view = this;
				control.data = item;
				SetWindow(control);
			} else if (hero != null) {
				DetailHeroControl control = Control.Clone<DetailHeroControl>(heroPrefab, false);
				control.view = this;
				control.data = hero;
				SetWindow(control);
				if (openOnPvPAbilitiesTab) {
					StartCoroutine(OpenPvPAbilitiesTab(control));
				}
			} else if (worker != null) {
				DetailWorkerControl control = Control.Clone<DetailWorkerControl>(workerPrefab, false);
				control.view = this;
				control.data = worker;
				SetWindow(control);
			} else if (module != null) {
				DetailModuleControl control = Control.Clone<DetailModuleControl>(modulePrefab, false);
				control.view = this;
				control.data = module;
				SetWindow(control);
			} else if (building != null) {
				DetailBuildingControl control = Control.Clone<DetailBuildingControl>(buildingPrefab, false);
				control.view = this;
				control.isMaxed = isMaxed;
				control.data = building;
				SetWindow(control);
			} else if (shopkeeper != null) {
				DetailShopkeeperControl control = Control.Clone<DetailShopkeeperControl>(shopkeeperPrefab, false);
				control.view = this;
				// Another player's profile is a member; the local User or its Shopkeeper is the
				// player's own profile (no member).
				CityMember member = shopkeeper as CityMember;
				control.cMember = member;
				SetWindow(control);
			} else if (shopLevel is ShopLevelData) {
				ShowShopLevel(shopLevel as ShopLevelData);
			} else {
				Debug.LogError("ViewDetail: nothing to show");
				ViewClose();
			}
		}

		protected override void OnViewShutdown() {
			if (_shopLevelPopup != null) {
				// The popup closed itself (button or exit) when it is already gone.
				AlertPopupControl popup = _shopLevelPopup;
				_shopLevelPopup = null;
				if (popup != null && WindowManager.instance.stacksManager.popupStack.current == popup) {
					WindowManager.instance.RemovePopupWindow(popup);
				}
			}

			if (_control != null && !hasBeenDestroyed) {
				hasBeenDestroyed = true;
				if (isPopup) {
					WindowManager.instance.RemovePopupWindow(_control);
				} else {
					WindowManager.instance.RemoveCurrentFullScreenWindow();
				}
			}
			_control = null;
		}

		private void SetWindow(Control control) {
			_control = control;
			if (isPopup) {
				WindowManager.instance.SetPopupWindow(control);
			} else {
				WindowManager.instance.SetFullScreenWindow(control);
			}
		}

		/// <summary>
		/// The hero control toggles its equipment tab in its Start; the abilities tab is switched
		/// on once that has run.
		/// </summary>
		private IEnumerator OpenPvPAbilitiesTab(DetailHeroControl control) {
			yield return null;
			if (control != null && control.powersButton != null) {
				control.equipmentsButton.isToggled = false;
				control.powersButton.isToggled = true;
				// As a tap on the tab does: the control shows the panel of the tab toggled.
				Utils.Fire(control.powersButton.onToggled);
			}
		}

		/// <summary>
		/// The next shop level: its cost and capacities, and the expansion (UpgradeShop) paid with
		/// gold. Closing the popup closes the view.
		/// </summary>
		private void ShowShopLevel(ShopLevelData data) {
			AlertPopupControl.Config config = new AlertPopupControl.Config();
			config.isFullscreen = false;
			config.title = Game.instance.text.GetText("shop_expansion", true);
			config.body = string.Format("{0}: {1}\n{2}: {3}",
				Game.instance.text.GetText("maximum_visitors", true), data.maximumVisitors,
				Game.instance.text.GetText("maximum_furniture", true), data.maximumFurniture);
			config.topImage = "upgrade_shop";
			config.closeOnAction = true;
			config.onExit = ClosePopupView;

			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = AlertPopupControl.Button.Mode.Gold;
			config.button1.goldCost = data.cost;
			config.button1.text = Utils.FormatNumber(data.cost, ',');
			config.button1.title = Game.instance.text.GetText("expand", true);
			config.button1.action += () => {
				new UpgradeShop().Execute();
				ClosePopupView();
			};

			_shopLevelPopup = AlertPopupControl.Show(config);
		}

		private void ClosePopupView() {
			_shopLevelPopup = null;
			ViewClose();
		}
	}
}
