/*
 * Controls a shopkeeper from the city who passes by the shop; clicking opens the detail view in
 * pass-by mode for its cityMember. After the AI's assets load, the parts containers of the front
 * and back animations are looked up and given the shopkeeper. Later color changes are forwarded to
 * both containers.
 */
using UnityEngine;

namespace Bellanor
{
	public class PassByShopKeeperAI : BaseAI
	{
		public CityMember cityMember;

		ShopkeeperPartsContainer _frontPartsContainer;
		ShopkeeperPartsContainer _backPartsContainer;

		void Awake()
		{
			_hasXpControl = false;
			_resetAnim = false;
		}

		protected override void OnStart()
		{

		}

		protected override eFloorId GetDefaultFloor()
		{
			return eFloorId.eShop;
		}

		protected override void OnInputMouseUpAsButton()
		{
			if (!CanClick()) {
				return;
			}

			Debug.Assert(cityMember != null);

			ViewDetail viewDetail = Game.instance.views.ViewCreate<ViewDetail>();
			viewDetail.isPassByShopkeeper = true;
			viewDetail.shopkeeper = cityMember;
			viewDetail.ViewShow();
		}

		protected override void OnColorChange(Color c)
		{
			// The containers stay null until PostAiAssetsLoaded runs, so color changes before then
			// are skipped.
			if (_frontPartsContainer != null) {
				_frontPartsContainer.SetColor(c);
			}
			if (_backPartsContainer != null) {
				_backPartsContainer.SetColor(c);
			}
		}

		protected override void PostAiAssetsLoaded()
		{
			_frontPartsContainer = _frontAnimation.GetComponent<ShopkeeperPartsContainer>();
			_backPartsContainer = _backAnimation.GetComponent<ShopkeeperPartsContainer>();
			_frontPartsContainer.shopKeeper = cityMember.shopkeeper;
			_backPartsContainer.shopKeeper = cityMember.shopkeeper;
		}
	}

}
