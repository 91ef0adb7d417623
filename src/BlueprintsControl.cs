/*
 * Builds the blueprints screen at Start by cloning a half-screen cards list and nesting a
 * blueprint cards control inside its cards panel. A picked card opens a detail view for that
 * card's item. Both exit buttons, and destroying this control, close the blueprints view.
 */
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// The blueprints screen: a cards list holding the blueprint cards (BlueprintsCardsControl).
	/// Picking a card shows the item's detail; the exits close the view.
	/// </summary>
	public class BlueprintsControl : Control {
		public CardsListHalfControl cardsListPrefab;
		public BlueprintsCardsControl blueprintsCardsPrefab;

		private CardsListHalfControl _cardsList;
		private BlueprintsCardsControl _blueprintsCards;

		protected override void Start() {
			base.Start();

			// The cards list is cloned and parented first, because the blueprint cards are placed
			// inside its cardsPanel.
			_cardsList = Clone<CardsListHalfControl>(cardsListPrefab);
			_cardsList.SetParent(this);
			_cardsList.backgroundExitButton.onClick.AddListener(OnExit);
			_cardsList.exitButton.onClick.AddListener(OnExit);
			_cardsList.contextText.text = Game.instance.text.GetText("blueprints", true);

			_blueprintsCards = Clone<BlueprintsCardsControl>(blueprintsCardsPrefab);
			_blueprintsCards.SetParent(_cardsList.cardsPanel);
			_blueprintsCards.onCardSelected += OnCardSelected;
		}

		/// <summary>
		/// The null checks cover a control destroyed before Start ran. Closing the view here means
		/// destroying the control also ends the blueprints view.
		/// </summary>
		protected override void OnDestroy() {
			base.OnDestroy();
			if (_cardsList != null) {
				_cardsList.backgroundExitButton.onClick.RemoveListener(OnExit);
				_cardsList.exitButton.onClick.RemoveListener(OnExit);
			}
			if (_blueprintsCards != null) {
				_blueprintsCards.onCardSelected -= OnCardSelected;
			}
			ViewBlueprints view = Game.instance != null ? Game.instance.views.GetView<ViewBlueprints>() : null;
			if (view != null) {
				view.ViewClose();
			}
		}

		/// <summary>
		/// Cards without item data are ignored. Otherwise a new detail view is created for each
		/// pick, with the card's data as its item.
		/// </summary>
		private void OnCardSelected(InventoryItemCardControl.CardInfo cardInfo) {
			if (cardInfo == null || cardInfo.data == null) {
				return;
			}
			ViewDetail view = Game.instance.views.ViewCreate<ViewDetail>();
			view.item = cardInfo.data;
			view.ViewShow();
		}

		private void OnExit() {
			ViewBlueprints view = Game.instance.views.GetView<ViewBlueprints>();
			if (view != null) {
				view.ViewClose();
			}
		}
	}
}
