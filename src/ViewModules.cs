/*
 * Presents a full-screen module catalogue and acts on card selections. Init clones the module
 * control, subscribes to its card-selected event and installs it as the full-screen window, which
 * shutdown removes. A selected card is routed by its runtime type. A Module waiting in limbo is
 * placed back into the workshop shop. Purchasable module data is bought with gold, or with gems
 * after confirmation. Other module cards and shop levels open a detail view.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewModules : View
	{
		public ModuleControl modulePrefab;
		public PayGoldPopupControl payPopupPrefab;
		public ConfirmGemsPurchaseControl confirmPrefab;
		public MissingGemsControl missingGemsPrefab;

		public RectTransform controlPanel;

		/// <summary>
		/// Created in OnViewInit, and its onModuleCardSelected event feeds OnModuleCardSelected.
		/// </summary>
		private ModuleControl			moduleControl;

		protected override void OnViewInit()
		{
			moduleControl = Control.Clone( modulePrefab );
			moduleControl.onModuleCardSelected += this.OnModuleCardSelected;
			WindowManager.instance.SetFullScreenWindow( moduleControl );
		}
		
		protected override void OnViewShutdown()
		{
			WindowManager.instance.RemoveCurrentFullScreenWindow();
		}

		protected override void OnViewShow()
		{
			
		}
		
		protected override void OnViewHide()
		{
			
		}
		
		/// <summary>
		/// A null card, or a card of any type not matched below, does nothing.
		/// </summary>
		private void OnModuleCardSelected(object iiCardData)
		{
			if(iiCardData == null)
			{
				return;
			}
			
			// pre-configured modules are CardData references that have been preset 
			if(iiCardData is Module && ((iiCardData as Module).inLimbo))
			{
				Module tModule = iiCardData as Module;
				ShopLevelData tShopLevel = Game.instance.data.GetShopLevelData(Game.instance.user.ShopLevel.value);
				int tFurnitureCount = Game.instance.user.ModulesCount;

				// Limbo placement needs a free furniture slot, except for Appeal-speciality
				// modules, which are placed even at the cap. Example: with maximumFurniture 10 and
				// 10 modules, a non-Appeal module gets the shop-full warning but an Appeal one is
				// still placed.
				if (tShopLevel.maximumFurniture > tFurnitureCount ||
				    tModule.speciality.speciality == ModuleSpecialityData.Speciality.Appeal)
				{
					ViewShop tShop = Game.instance.views.GetLayout<LayoutWorkshop>().ViewShop;
					tShop.PlaceModuleFromLimbo(tModule);
					ViewClose();
				}
				else
				{
					Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_shop_full", true), InfoPanel.MessageType.Error);
				}
			}
			else if(iiCardData is Module || iiCardData is ModuleData)
			{
				ShopLevelData tShopLevel = Game.instance.data.GetShopLevelData(Game.instance.user.ShopLevel.value);
				int tFurnitureCount = Game.instance.user.ModulesCount;
				// A card counts as purchasable only if its appealScore is positive; otherwise it
				// falls through to the detail view or the shop-full warning.
				bool tIsAvailable = iiCardData is Module ? (iiCardData as Module).Data.appealScore > 0 : (iiCardData as ModuleData).appealScore > 0;
				ModuleData tModuleData = (iiCardData as ModuleData);

				// Selecting the card clears its recent-unlock marker.
				if (Game.instance.recentUnlockManager.modules.HasUnseen(tModuleData))
				{
					Game.instance.recentUnlockManager.modules.SetSeen(tModuleData);
				}
				
				if (tIsAvailable && tModuleData != null)
				{
					long lPurchaseCostGems = Module.GetPurchaseGemCost(tModuleData);
					long lPurchaseCostGold = tModuleData.costGold;

					// Gold takes priority: if the item has a gold price the user can pay, the view
					// closes and the module is placed with the gem flag false. Example: with
					// costGold 500 and 600 gold, it is placed directly even if a gem price also
					// exists.
					if (lPurchaseCostGold > 0.0f && Game.instance.user.Gold >= lPurchaseCostGold)
					{
						ViewModules viewModules = Game.instance.views.GetView<ViewModules>();
						if(viewModules != null)
							viewModules.ViewClose();
						
						Game.instance.views.GetLayout<LayoutWorkshop>().ViewShop.PlaceNewModule(tModuleData, false);
					}
					else if (lPurchaseCostGems > 0.0f && Game.instance.user.Gems >= lPurchaseCostGems)
					{
						// Gem purchases wait for the dialog, and placement happens only when it
						// returns Confirm, with the gem flag true.
						ConfirmGemsPurchaseControl lConfirm = Control.Clone(confirmPrefab);

						lConfirm.Init((ConfirmGemsPurchaseControl.DialogResult result) =>
						              {
											if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
											{
												ViewModules viewModules = Game.instance.views.GetView<ViewModules>();
												if(viewModules != null)
													viewModules.ViewClose();
												
												Game.instance.views.GetLayout<LayoutWorkshop>().ViewShop.PlaceNewModule(tModuleData, true);
											}
										});

						WindowManager.instance.SetPopupWindow(lConfirm);
					}
					else if(lPurchaseCostGold <= 0)
					{
						WindowManager.instance.SetPopupWindow(Control.Clone(missingGemsPrefab));	
					}
				}
				else if(tShopLevel.maximumFurniture > tFurnitureCount)
				{
					ViewDetail viewDetail = Game.instance.views.ViewCreate<ViewDetail>();
					viewDetail.module = iiCardData;
					viewDetail.ViewShow();
				}
				else
				{
					Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_shop_full", true), InfoPanel.MessageType.Error);
				}
			}
			else if(iiCardData is ShopLevelData)
			{
				// Shop level cards open the detail view with no capacity check.
				ViewDetail viewDetail = Game.instance.views.ViewCreate<ViewDetail>();
				viewDetail.shopLevel = iiCardData;
				viewDetail.ViewShow();
			}
		}
	}
}
