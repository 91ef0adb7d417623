/*
 * Hosts an inventory screen by cloning a cards list frame, an InventoryCardsControl and an
 * InventoryFiltersControl from prefabs in Start and nesting them. Mode, visitor and restriction
 * are copied into the filters at that point, so they and animMode must be set before Start. A
 * filter refresh calls InventoryCardsControl.RefreshItems through RefreshCallback, and card
 * selections are relayed outward through onInventoryItemCardSelected. Changes to the user's
 * inventory refresh the filters at once when this control is inactive in the hierarchy; otherwise
 * the refresh waits for the next OnEnable.
 */
using System;

namespace Bellanor
{
	public class InventoryControl : Control
	{
		public enum Mode
		{
			Inventory,
			Craft,
			Quest,
			TradeOffer,
			TradeRequest,
			Visitor,
			Trade,
			Fusion,
			None,
			Blueprint,
			QuestTrade,
			Repair,
			TradeCity,
			Transmuter,
		}

		public Mode mode { get; set; }
		public Customer hero { get; set; }
		public Visitor visitor { get; set; }
		public string itemRestriction { get; set; }

		public CardsListControl.AnimMode animMode { get; set; }
		
		public CardsListControl cardsListPrefab;
		CardsListControl cardsList;

		public InventoryCardsControl inventoryCardsPrefab;
		public InventoryCardsControl inventoryCards { get; set; }

		public InventoryFiltersControl inventoryFiltersPrefab;
		public InventoryFiltersControl inventoryFilters { get; set; }

		public Action<object> onInventoryItemCardSelected;

		/// <summary>
		/// Set by Inventory_onChildChange and cleared once OnEnabled has run the refresh.
		/// </summary>
		bool willRefreshFilters = false;

		protected override void Awake()
		{
			base.Awake();

		}

		protected override void Start()
		{
			base.Start();

			cardsList = Control.Clone(cardsListPrefab);
			cardsList.SetParent(this);
			cardsList.backgroundExitButton.onClick.AddListener(OnCloseClick);
			cardsList.exitButton.onClick.AddListener(OnCloseClick);

			inventoryCards = Control.Clone(inventoryCardsPrefab);
			inventoryCards.SetParent(cardsList.cardsPanel);
			// Must be set before the cards control reads mode, hero or filters through it.
			inventoryCards.inventoryControl = this;
			inventoryCards.onInventoryItemCardSelected += OnInventoryItemCardSelected;

			inventoryFilters = Control.Clone(inventoryFiltersPrefab);
			inventoryFilters.SetParent(cardsList.contextPanel);
			inventoryFilters.mode = mode;
			inventoryFilters.visitor = visitor;
			inventoryFilters.restriction = itemRestriction;
			inventoryFilters.RefreshCallback += OnRefreshCallback;

			cardsList.view = Game.instance.views.GetView<ViewInventory>();
			cardsList.mode = animMode;

			Game.instance.user.Inventory.onChildChange += Inventory_onChildChange;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Closes the inventory view when this control goes away, if the view still exists.
			View view = Game.instance.views.GetView<ViewInventory>();
			if (view != null)
			{
				view.ViewClose();
			}

			cardsList.backgroundExitButton.onClick.RemoveListener(OnCloseClick);
			cardsList.exitButton.onClick.RemoveListener(OnCloseClick);

			inventoryCards.onInventoryItemCardSelected -= OnInventoryItemCardSelected;
			inventoryFilters.RefreshCallback -= OnRefreshCallback;

			// Unsubscribes from the user's inventory so changes no longer reach this destroyed
			// control.
			Game.instance.user.Inventory.onChildChange -= Inventory_onChildChange;
		}

		void Inventory_onChildChange(object sender, CallbackArg e)
		{
			if (!gameObject.activeInHierarchy)
			{
				inventoryFilters.RefreshFilters();
			}
			else
			{
				willRefreshFilters = true;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			OnEnabled();
		}

		/// <summary>
		/// Called from Unity's OnEnable callback to run any pending deferred refresh.
		/// </summary>
		void OnEnabled()
		{
			if (willRefreshFilters)
			{
				inventoryFilters.RefreshFilters();
				willRefreshFilters = false;
			}
		}

		void OnCloseClick()
		{
			// Unlike OnDestroy, this assumes the ViewInventory view exists.
			Game.instance.views.GetView<ViewInventory>().ViewClose();
		}

		void OnInventoryItemCardSelected(object iiCardData)
		{
			if (onInventoryItemCardSelected != null)
			{
				onInventoryItemCardSelected.Fire(iiCardData);
			}
		}

        void OnRefreshCallback()
		{
			inventoryCards.RefreshItems();
		}
	}
}
