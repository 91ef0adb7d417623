/*
 * Shows one trade listing in a popup and lets the player settle it with gold or gems. Assigning
 * data subscribes the popup to GetTradeItemEvent. OnUpdateUI fills the labels and enables the
 * buttons according to tradeMode. A button click runs client-side storage and balance checks, then
 * sends a command: TradePurchase in Offer mode or TradeFulfill in Request mode. When the command's
 * response arrives, or a TradeAlreadyGoneEvent fires, RefreshItem asks the server for the listing
 * again. OnGetItem then merges the reply into the trade data, notifies the owner and redraws.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine; 
using UnityEngine.UI;

namespace Bellanor {

  public class TradeConfirmation : ObjectControl {
    /// <summary>
    /// Receives the raw dictionary from each GetTradeItemEvent after it has been merged into the
    /// trade data, so the owner can update its own copy.
    /// </summary>
    public Action<Dictionary<string,object>> onTradeItemDataChange { get; set; }
    public Action onExit { get; set; }
    /// <summary>
    /// Offer sends TradePurchase and Request sends TradeFulfill. MyStuff matches none of the mode
    /// branches in OnUpdateUI, OnGems or OnGold.
    /// </summary>
    public TradeControl.Mode tradeMode { get; set; }
    // UI ------------------------------------------------------
    public ButtonController exitButton;
    public ButtonController gemsButton;
    public ButtonController goldButton;
    public RectTransform gemsMinLevelContent;
    public TextMeshProUGUI gemsMinLevel;
    public TextMeshProUGUI inBetweenText;
    public TextMeshProUGUI topText;
    public TextMeshProUGUI itemName;
    public RectTransform itemContent;
    public ItemControl itemPrefab;
    /// <summary>
    /// Cloned from itemPrefab on the first UpdateUI that has data, then reused for every later
    /// redraw.
    /// </summary>
    ItemControl itemControl;
    public TextMeshProUGUI itemLevel;
    public TextMeshProUGUI itemPrice;
    public TextMeshProUGUI tradeQuantityLeft;
    public TextMeshProUGUI inventoryQuantity;
    public ImageLoader itemType;
    public Material[] qualitiesMaterials;
    public Material defaultMat;
    public Material redMat;
    public ConfirmPopupControl confirmPrefab;

    public ConfirmGemsPurchaseControl confirmControl;
    public MissingGemsControl missingGemsPrefab;
    MissingGemsControl _missingGemsControl;

    /// <summary>
    /// Set only in OnUpdateUI; OnGems and OnGold read it, so they rely on a redraw with data having
    /// happened first.
    /// </summary>
    ItemData _iData;

    /// <summary>
    /// One command object serves both purchase and fulfill. OnServerResponse is attached before
    /// each Send and detaches itself when the reply arrives.
    /// </summary>
    ServerCommand _command = new ServerCommand();

    TradeItemData tData { get { return data as TradeItemData; } }

    /// <summary>
    /// Moves the GetTradeItemEvent subscription along with the data. The handler is removed while
    /// the old value is still set and added after the new one is stored, so assigning null leaves
    /// the popup unsubscribed.
    /// </summary>
    public override object data {
      get { return base.data; }
      set {
        if (data != null) Game.instance.serverEventDispatcher.RemoveListener<GetTradeItemEvent>(OnGetItem);
        base.data = value;
        if (data != null) Game.instance.serverEventDispatcher.AddListener<GetTradeItemEvent>(OnGetItem, NetworkEventDispatcher.Priority.Normal);
      }
    }

    protected override void Start() {
      base.Start();
      exitButton.onClick.AddListener(OnExit);
      gemsButton.onClick.AddListener(OnGems);
      goldButton.onClick.AddListener(OnGold);

      Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
      
      // Registered here and removed in OnDestroy, so this listener lasts as long as the popup,
      // independent of data.
      Game.instance.serverEventDispatcher.AddListener<TradeAlreadyGoneEvent>(OnTradeAlreadyGone, NetworkEventDispatcher.Priority.Normal);
    }
                            

    protected override void OnDestroy() {
      base.OnDestroy();
      exitButton.onClick.RemoveListener(OnExit);
      gemsButton.onClick.RemoveListener(OnGems);
      goldButton.onClick.RemoveListener(OnGold);

      // Fires onExit on destruction as well, so the owner hears about the close even without the
      // exit button.
      Utils.Fire(onExit);

      Game.instance.serverEventDispatcher.RemoveListener<GetTradeItemEvent>(OnGetItem);
      
      Game.instance.serverEventDispatcher.RemoveListener<TradeAlreadyGoneEvent>(OnTradeAlreadyGone);
    }

    private void OnTradeAlreadyGone(object sender, NetworkEventDispatcher.EventArgs args) {
      // Any TradeAlreadyGoneEvent triggers a fresh GetTradeItem request for this listing, so the
      // popup shows its current state.
      RefreshItem();
    }

    protected override void OnUpdateUI() {
      // Request gives the key trade_request_confirmation_title; every other mode gives
      // trade_offer_confirmation_title.
      string action = tradeMode == TradeControl.Mode.Request ? "request" : "offer";
      topText.text = Game.instance.text.GetText("trade_"+action+"_confirmation_title");
      inBetweenText.text = Game.instance.text.GetText("or");

      if (tData != null) {
        _iData = Game.instance.data.FindItem(tData.ItemUid);        
        if (itemControl == null) {
          itemControl = Clone<ItemControl>(itemPrefab, true);
          itemControl.SetParent(itemContent);
        }
        itemControl.quality = Convert.ToInt32(tData.Quality);
        itemControl.data = Game.instance.data.FindItem(tData.ItemUid);
        itemLevel.text = _iData.level.ToString();
        itemPrice.text = InventoryItem.FindItemPriceByQuality(_iData, tData.Quality).abreviateNumber(1).ToString();
        itemType.LoadAsync("itemtype_"+_iData.type);
        
        //Quality name
        itemName.text = string.Format("{0} {1}", tData.Quality > 0 ? Game.instance.data.GetText("item_quality_" + tData.Quality) : string.Empty, _iData.name).FormatTitle();
        // Quality also indexes qualitiesMaterials, so that array needs an entry for every quality
        // value the server sends. Quality 0 gets no name prefix in the line above.
        itemName.fontSharedMaterial = qualitiesMaterials[tData.Quality];
        tradeQuantityLeft.text = "x" + tData.Count;
        goldButton.text = tData.Gold > 0 ? tData.Gold.abreviateNumber(1) : string.Empty;
        gemsButton.text = tData.Gems > 0 ? tData.Gems.abreviateNumber(1) : string.Empty;

        // A null proxy means the player holds none of this item at this quality. The count then
        // shows 0 in red and, in Request mode, both buttons stay disabled.
        InventoryItemProxy iip = Game.instance.user.FindInventoryItemProxy(tData.ItemUid, tData.Quality);
        if (iip != null) {
          inventoryQuantity.text = string.Format("{0}", iip.Quantity);
          inventoryQuantity.fontSharedMaterial = defaultMat;
        } else {
          inventoryQuantity.text = "0";
          inventoryQuantity.fontSharedMaterial = redMat;
        }

        if (tradeMode == TradeControl.Mode.Offer) {
          // Gold needs a nonzero price the player can afford: a price of 500 with 300 gold held
          // disables it. Gems need only a nonzero price, because OnGems checks the balance and
          // opens the missing-gems popup instead.
          goldButton.interactable = Game.instance.user.Gold >= tData.Gold && tData.Gold != 0;
          gemsButton.interactable = tData.Gems != 0;
        
          // Players below the gem-trading minimum level who have never bought gems lose the gems
          // button and are shown the required level.
          if (Game.instance.user.Level < Game.instance.data.constants.tradeGemsMinLevel && !Game.instance.user.HasBoughtGems) {
            gemsButton.interactable = false;
            gemsMinLevelContent.gameObject.SetActive(true);
            gemsMinLevel.text = Game.instance.data.constants.tradeGemsMinLevel + "";
          }
        } else if (tradeMode == TradeControl.Mode.Request) {
          goldButton.interactable = iip != null && tData.Gold > 0;
          gemsButton.interactable = iip != null && tData.Gems > 0;
        }
        
      } else {
        // Without trade data, every label is cleared, the icon loads the invisible key and both
        // buttons are disabled.
        itemLevel.text = string.Empty;
        itemPrice.text = string.Empty;
        itemType.LoadAsync("invisible");
        itemName.text = string.Empty;
        tradeQuantityLeft.text = string.Empty;
        inventoryQuantity.text = string.Empty;
        goldButton.text = string.Empty;
        gemsButton.text = string.Empty;
        gemsMinLevel.text = string.Empty;
        goldButton.interactable = false;
        gemsButton.interactable = false;
      }
    }

    private void OnGems() {
      if (tradeMode == TradeControl.Mode.Offer) {
        InventoryItem iitem = Game.instance.user.FindInventoryItemByUid(_iData.uid);

        long maxRemainingStorage = Game.instance.user.StorageCapacity;
        long remainingStorage = maxRemainingStorage - Game.instance.user.InventoryCount;
        long cost = tData.Gems;

        // The purchase passes if the inventory has free room. Otherwise, an si item passes while
        // none is held or its held quantity is below StorageCapacity, and a ch item always passes.
        // For example, with capacity 50, inventory count 50 and an si item held 20 times,
        // remainingStorage is 0, but 20 < 50 lets it continue.
        if (remainingStorage > 0 || (_iData.type == "si" && (iitem == null || iitem.Q < maxRemainingStorage) || _iData.type == "ch")) {
          if (Game.instance.user.Gems >= cost) {
            // Show pop-up.
            confirmControl.gameObject.SetActive(true);
            // The callback runs when the dialog closes. Only Confirm disables the buttons and
            // sends the purchase, so a refusal leaves this popup usable.
            confirmControl.Init(result => {
              if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm) {
                Analytics.LogEvent($"Gems:Purchase:Trade:{cost}");
                Analytics.LogEvent($"Gems:ConfirmFlow:ConfirmPopup:Confirmed:Trade:{cost}");
                goldButton.interactable = false;
                gemsButton.interactable = false;
                TradePurchase(true);
              } else {
                Analytics.LogEvent($"Gems:ConfirmFlow:ConfirmPopup:Refused:Trade:{cost}");
              }
            });
          } else {
            Analytics.LogEvent($"Gems:ConfirmFlow:MissingGemsPopup:Trade");
            _missingGemsControl = Clone<MissingGemsControl>(missingGemsPrefab, false);
            WindowManager.instance.SetPopupWindow(_missingGemsControl);
          }         
        } else if (_iData.type == "si") {
          Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_trade_si_full"), InfoPanel.MessageType.Error);
        } else {
          Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_inventory_full"), InfoPanel.MessageType.Error);
        }

      } else if (tradeMode == TradeControl.Mode.Request) {
        // Request mode skips the storage and balance checks. The buttons are disabled before
        // TradeFulfill runs and only a later UpdateUI re-enables them.
        Analytics.LogEvent($"Gems:RequestFulfilled:Trade:{tData.Gems}");
        goldButton.interactable = false;
        gemsButton.interactable = false;
        TradeFulfill(true);
        Game.instance.soundManager.PlaySound(eSoundId.eSFX_CollectGems);
      }
    }

    private void OnGold() {

      if (tradeMode == TradeControl.Mode.Offer) {
        InventoryItem iitem = Game.instance.user.FindInventoryItemByUid(_iData.uid);

        long maxRemainingStorage = Game.instance.user.StorageCapacity;
        long remainingStorage = maxRemainingStorage - Game.instance.user.InventoryCount;

        // Unlike the gems path, free room alone does not let an si item pass here. It passes only
        // when none is held or fewer than StorageCapacity are held.
        if ((_iData.type != "si" && remainingStorage > 0) || (_iData.type == "si" && (iitem == null || iitem.Q < maxRemainingStorage) || _iData.type == "ch")) {
          // A gold purchase is sent at once, with no confirmation dialog and no balance check
          // beyond the button's interactable state.
          TradePurchase(false);
          goldButton.interactable = false;
          gemsButton.interactable = false;
          Game.instance.soundManager.PlaySound(eSoundId.eSFX_CollectCoins);
        } else if (_iData.type == "si") {
          Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_trade_si_full"), InfoPanel.MessageType.Error);
        } else {
          Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_inventory_full"), InfoPanel.MessageType.Error);
        }

      } else if (tradeMode == TradeControl.Mode.Request) {
        TradeFulfill(false);
        goldButton.interactable = false;
        gemsButton.interactable = false;
        Game.instance.soundManager.PlaySound(eSoundId.eSFX_CollectCoins);
      }
    }

    private void TradePurchase(bool useGems) {
      // Attaching before Send ensures the reply triggers a refresh. The static flag records that
      // the last trade action was a purchase. Cost is the gem price or the gold price, chosen by
      // useGems.
      _command.onServerResponseEvent += OnServerResponse;
      
      TradeAlreadyGoneEvent.isLastActionPurchase = true;
      
      _command.Send(
        "command", "TradePurchase", 
        "itemUid", tData.ItemUid, 
        "itemQuality", tData.Quality, 
        "useGems", useGems,
        "cost", useGems ? tData.Gems : tData.Gold
      );
    }

    private void TradeFulfill(bool useGems) {
      // Sends nothing when no proxy exists for the item at the requested quality. When the held
      // quality is higher than requested, a confirm popup naming that quality appears first and
      // the command is sent only on Confirm. Both paths report the held quality as
      // usedItemQuality.
      InventoryItemProxy iip = Game.instance.user.FindInventoryItemProxy(tData.ItemUid, tData.Quality);
      if (iip != null) {

        if (iip.Quality > tData.Quality) {
          ConfirmPopupControl control = Clone<ConfirmPopupControl>(confirmPrefab, false);
          control.qualityExceedText.text = Game.instance.text.GetText("using_higher_quality_fulfill");
          control.quality.text = Game.instance.text.GetText("item_quality_" + iip.Quality).FormatTitle();
          control.quality.fontSharedMaterial = control.qualityMaterials[iip.Quality];
          control.Init(
            Game.instance.text.GetText("using_higher_quality_top"), 
            string.Empty,
            Game.instance.text.GetText("fulfill"),
            result => {
              if (result == ConfirmPopupControl.DialogResult.Confirm) {
                if (useGems) {
                  Game.instance.soundManager.PlaySound(eSoundId.eSFX_CollectGems);
                } else {
                  Game.instance.soundManager.PlaySound(eSoundId.eSFX_CollectCoins);
                }
                _command.onServerResponseEvent += OnServerResponse;
                
                TradeAlreadyGoneEvent.isLastActionPurchase = false;
                
                _command.Send(
                  "command", "TradeFulfill", 
                  "itemUid", tData.ItemUid, 
                  "itemQuality", tData.Quality, 
                  "useGems", useGems,
                  "cost", useGems ? tData.Gems : tData.Gold,
                  "usedItemQuality", iip.Quality
                );
              }
          });
          WindowManager.instance.SetPopupWindow(control);
        } else {
          _command.onServerResponseEvent += OnServerResponse;
          
          TradeAlreadyGoneEvent.isLastActionPurchase = false;
          
          _command.Send(
            "command", "TradeFulfill", 
            "itemUid", tData.ItemUid, 
            "itemQuality", tData.Quality, 
            "useGems", useGems,
            "cost", useGems ? tData.Gems : tData.Gold,
            "usedItemQuality", iip.Quality
          ); 
        }        
      }
    }

    private void OnServerResponse() {
      // Detaching first makes each attachment serve exactly one response, so repeated sends do not
      // stack refreshes.
      _command.onServerResponseEvent -= OnServerResponse;
      RefreshItem();
    }

    private void RefreshItem() {           
      // tradeType is the mode name in lower case, for example Mode.Request gives request. The
      // reply arrives as GetTradeItemEvent and is handled by OnGetItem.
      Game.instance.ServerSend(
        "command", "GetTradeItem", 
        "itemUid", tData.ItemUid, 
        "itemQuality", tData.Quality,
        "tradeType", tradeMode.ToString().ToLower()
      );          
    }
    
    private void OnExit() {
      Utils.Fire(onExit);
      // Clearing onExit means the Utils.Fire(onExit) call in OnDestroy receives null instead of
      // the same handlers a second time.
      onExit = null;
      WindowManager.instance.RemovePopupWindow();
    }

    /// <summary>
    /// Runs only while data is set. The dictionary is merged into the existing TradeItemData in
    /// place and passed on; UpdateUI then re-evaluates labels and button states.
    /// </summary>
    private void OnGetItem(object sender, NetworkEventDispatcher.EventArgs args) {
      GetTradeItemEvent evt = args.evt as GetTradeItemEvent;
      Dictionary<string, object> obj = evt.item;
      tData.UpdateFrom(obj);
      Utils.Fire(onTradeItemDataChange, obj);
      UpdateUI();
    }
  }

}
