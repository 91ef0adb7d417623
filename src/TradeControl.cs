/*
 * Hosts the trade house screen with three tabs. Start clones the item list and filters for Offer
 * and Request, plus the slot list and trade detail for MyStuff, into the main and context areas.
 * It also wires buttons and events, and the mode setter shows one set of views while hiding the
 * other. Filter refreshes reload the item list, and selecting a slot shows that trade in the
 * detail view. A badge on MyStuff tracks whether any trade has incoming items.
 */
using System.Linq;
using UnityEngine; 
using UnityEngine.UI;
using TMPro;
 
namespace Bellanor {
  public class TradeControl : Control {

    public enum Mode { 
      Offer, 
      Request, 
      MyStuff
    };

    /// <summary>
    /// Starts as Offer, which matches the views Start leaves visible and the toggled offer button.
    /// </summary>
    private Mode _mode = Mode.Offer;
    public Mode mode {
      get {
        return _mode;
      }
      set {
        // Setting the current mode again does nothing: no views are toggled and no list reload
        // happens. Offer and Request share one layout and reload the list after the new mode is
        // stored; MyStuff does not reload it.
        if (_mode != value) {
          _mode = value;
          switch(_mode) {
            case Mode.Offer:
            case Mode.Request:
              tradeItems.gameObject.SetActive(true);
              tradeFilters.gameObject.SetActive(true);
              tradeSlots.gameObject.SetActive(false);
              tradeDetail.gameObject.SetActive(false);
              tradeItems.RefreshItems();
            break;
            case Mode.MyStuff:
              tradeItems.gameObject.SetActive(false);
              tradeFilters.gameObject.SetActive(false);
              tradeSlots.gameObject.SetActive(true);
              tradeDetail.gameObject.SetActive(true);
            break;
          }
        }
      }
    }

    // Control prefabs ---------------------------------------------------------
    public TradeItemsControl tradeItemsPrefab;
    public InventoryFiltersControl tradeFiltersPrefab;
    public TradeDetailControl tradeDetailPrefab;
    public TradingSlotsControl tradeSlotsPrefab;

    // Properties --------------------------------------------------------------
    public TradeItemsControl tradeItems { get; set; }
    public InventoryFiltersControl tradeFilters { get; set; }
    private TradeDetailControl tradeDetail { get; set; }
    private TradingSlotsControl tradeSlots { get; set; }

    // UI Elements -------------------------------------------------------------
    public RectTransform mainContent;
    public RectTransform contextContent;

    public ButtonToggleController offerButton;
    public ButtonToggleController requestButton;
    public ButtonToggleController myStuffButton;

    public Image myStuffNotification;
      
    public TextMeshProUGUI titleText;
    public Button exitButton;

    protected override void Start() {
      base.Start();
      tradeItems = Clone<TradeItemsControl>(tradeItemsPrefab, false);
      tradeItems.SetParent(mainContent);
      // Gives the item list a reference back to this control.
      tradeItems.tradeControl = this;
      
      tradeFilters = Clone<InventoryFiltersControl>(tradeFiltersPrefab, false);
      tradeFilters.SetParent(contextContent);
      tradeFilters.mode = InventoryControl.Mode.Trade;
      tradeFilters.RefreshCallback += OnRefreshCallback;

      tradeSlots = Clone<TradingSlotsControl>(tradeSlotsPrefab, false);
      tradeSlots.SetParent(contextContent);
      tradeSlots.gameObject.SetActive(false);
      tradeSlots.onTradeSelected += OnTradeSelected;

      tradeDetail = Clone<TradeDetailControl>(tradeDetailPrefab, false);
      tradeDetail.SetParent(mainContent);
      tradeDetail.gameObject.SetActive(false);

      Trade trade = Game.instance.user.FindFreeTrade();
      // Shows the first free trade, or Trades[0] when none is free, so Trades must hold at least
      // one trade here.
      tradeDetail.data = trade != null ? trade : Game.instance.user.Trades[0];

      offerButton.onClick.AddListener(OnOffer);
      requestButton.onClick.AddListener(OnRequest);
      myStuffButton.onClick.AddListener(OnMyStuff);
      exitButton.onClick.AddListener(OnCloseClick);

			// Trades belongs to the user rather than this control, so OnDestroy must remove this
			// handler.
			Game.instance.user.Trades.onChildChange += OnTradeChange;

      offerButton.text = Game.instance.text.GetText("trade_offer_title");
      requestButton.text = Game.instance.text.GetText("trade_request_title");
      myStuffButton.text = Game.instance.text.GetText("trade_mystuff_title");
      titleText.text = Game.instance.text.GetText("trade_house");

      offerButton.isToggled = true;

      // The badge shows when at least one trade has Incoming above zero. OnTradeChange recomputes
      // it on every child change of Trades.
      myStuffNotification.gameObject.SetActive(Game.instance.user.Trades.Count(x => x.Incoming > 0) > 0);
    }

    protected override void OnDestroy() {
      base.OnDestroy();
      offerButton.onClick.RemoveListener(OnOffer);
      requestButton.onClick.RemoveListener(OnRequest);
      myStuffButton.onClick.RemoveListener(OnMyStuff);
      exitButton.onClick.RemoveListener(OnCloseClick);
      tradeSlots.onTradeSelected -= OnTradeSelected;
      tradeFilters.RefreshCallback -= OnRefreshCallback;
			Game.instance.user.Trades.onChildChange -= OnTradeChange;
    }        
    
		private void OnTradeChange(object sender, CallbackArg e) {
      myStuffNotification.gameObject.SetActive(Game.instance.user.Trades.Count(x => x.Incoming > 0) > 0);
    }    
    
    private void OnTradeSelected(Trade trade) {
      tradeDetail.data = trade;
    }    

    private void OnRefreshCallback() {
      tradeItems.RefreshItems();
    }

    private void OnCloseClick() {
      WindowManager.instance.RemoveCurrentFullScreenWindow();
    }

    private void OnRequest() {
      mode = Mode.Request;
    }

    private void OnOffer() {
      mode = Mode.Offer;
    }

    private void OnMyStuff() {
      mode = Mode.MyStuff;
      // Opening MyStuff hides the badge until the next trade change recomputes it.
      myStuffNotification.gameObject.SetActive(false);
    }
  }

}
