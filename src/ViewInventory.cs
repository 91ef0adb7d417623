/*
 * Runs the inventory screen. OnViewInit builds one InventoryControl and shows it full screen. On
 * each show, the control's mode is picked from isFusion and from the runtime type of
 * contextObject: Slot gives Craft, Customer gives Quest, Visitor gives Visitor, and the strings
 * "request" and "offer" give the trade modes. Card taps return through
 * OnInventoryItemCardSelected, which crafts, opens a detail view or a chest, or hands the pick to
 * onInventoryItemProxySelected or onItemDataSelected, depending on the mode. Crafting sends the
 * command and then updates local state at once: the slot starts crafting and resources and
 * component stock are deducted before any reply. Favorite and disable toggles share one
 * ServerCommand, and each subscribes a one-shot response handler that re-enables the caller's
 * button.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor {
  public class ViewInventory : View {
    /// <summary>
    /// Cloned by CraftItem each time the item's highest component quality is above zero;
    /// confirmControl keeps the most recent clone.
    /// </summary>
    public ConfirmPopupControl confirmPrefab = null;
    private ConfirmPopupControl confirmControl = null;

    /// <summary>
    /// Cloned and shown full screen when a tapped craftable item lacks its requirements for one
    /// unit, or when the card asks for a forced auto craft.
    /// </summary>
    public MissingComponentsControl missingComponentsPrefab = null;

    /// <summary>
    /// When true, Fusion mode is chosen in OnViewShow whatever contextObject holds.
    /// </summary>
    public bool isFusion = false;

    // City vs City contribution (CvcContributeItemControl): the plain inventory, limited to
    // itemRestriction, whose taps go to onInventoryItemProxySelected; with updateCardAfterSelection
    // the cards are rebuilt after each pick so the picked item's lowered Quantity shows.
    public bool isCityVsCity = false;
    public bool updateCardAfterSelection = false;

    public InventoryControl inventoryControlPrefab = null;
    private InventoryControl inventoryControl = null;

    /// <summary>
    /// Must be set before ViewShow, since it picks the mode. It is read through the slot, hero,
    /// visitor and trade accessors below, each of which is null unless the object has that type.
    /// </summary>
    public object contextObject {
      get;
      set;
    }

    /// <summary>
    /// Copied to the control only in Quest mode and in City vs City Inventory mode.
    /// </summary>
    public string itemRestriction {
      get;
      set;
    }

    private Slot slot {
      get {
        if (contextObject is Slot)
          return contextObject as Slot;
        return null;
      }
    }

    private Customer hero {
      get {
        if (contextObject is Customer)
          return contextObject as Customer;
        return null;
      }
    }

    private Visitor visitor {
      get {
        if (contextObject is Visitor)
          return contextObject as Visitor;
        return null;
      }
    }

    /// <summary>
    /// Only "request" and "offer" select a mode; any other string matches no branch in OnViewShow.
    /// </summary>
    private string trade {
      get {
        if (contextObject is string)
          return contextObject as string;
        return null;
      }
    }

    /// <summary>
    /// One command object shared by FavoriteItem and DisableItem. It is created in OnViewInit, so
    /// those calls need an inited view.
    /// </summary>
    private ServerCommand _command = null;
    public System.Action<InventoryItemProxy> onInventoryItemProxySelected = null;
    public System.Action<ItemData> onItemDataSelected = null;

    /// <summary>
    /// Subscribes once per view lifetime; OnViewShutdown removes the handler and the full-screen
    /// window.
    /// </summary>
    protected override void OnViewInit() {
      inventoryControl = Control.Clone<InventoryControl>(inventoryControlPrefab, false);
      inventoryControl.onInventoryItemCardSelected += OnInventoryItemCardSelected;

      WindowManager.instance.SetFullScreenWindow(inventoryControl, false);

      _command = new ServerCommand();
    }

    protected override void OnViewShutdown() {
      inventoryControl.onInventoryItemCardSelected -= OnInventoryItemCardSelected;

      WindowManager.instance.RemoveCurrentFullScreenWindow();
    }

    /// <summary>
    /// The checks run in order and mode is never reset first. So isFusion overrides any context, a
    /// null context means plain Inventory, and a context that matches nothing keeps whatever mode
    /// the control already had.
    /// </summary>
    protected override void OnViewShow() {
      if (isFusion)
        inventoryControl.mode = InventoryControl.Mode.Fusion;
      else if (contextObject == null) {
        inventoryControl.mode = InventoryControl.Mode.Inventory;
        // The plain, non City vs City inventory leaves the control's own restriction untouched.
        if (isCityVsCity)
          inventoryControl.itemRestriction = itemRestriction;
      }
      else if (slot != null)
        inventoryControl.mode = InventoryControl.Mode.Craft;
      else if (hero != null) {
        inventoryControl.mode = InventoryControl.Mode.Quest;
        inventoryControl.hero = hero;
        inventoryControl.itemRestriction = itemRestriction;
      } else if (visitor != null) {
        inventoryControl.mode = InventoryControl.Mode.Visitor;
        inventoryControl.visitor = visitor;
      }
      else if (trade == "request") {
        inventoryControl.mode = InventoryControl.Mode.TradeRequest;
      }
      else if (trade == "offer") {
        inventoryControl.mode = InventoryControl.Mode.TradeOffer;
      }
    }

    protected override void OnViewHide() {
    }

    /// <summary>
    /// Returns without effect unless the item is given, CanCraft is true and the context is a Slot.
    /// If any component quality is above zero, the craft is sent only after the player confirms;
    /// cancelling drops it. Otherwise the craft is sent at once.
    /// </summary>
    public void CraftItem(InventoryItem ii, bool useGems=false, bool useAuto=false) {
      if (ii == null)
        return;
      if (!ii.CanCraft || slot == null)
        return;

      int currentHighestQuality = ii.GetHighestComponentsQuality();
      if (currentHighestQuality > 0) {
        confirmControl = Control.Clone<ConfirmPopupControl>(confirmPrefab, false);
        confirmControl.qualityExceedText.text = Game.instance.text.GetText("using_higher_quality_craft");
        confirmControl.quality.text = Utils.FormatTitle(Game.instance.text.GetText("item_quality_" + currentHighestQuality));
        // The same quality number builds the text key and indexes qualityMaterials, so
        // qualityMaterials needs an entry for every quality GetHighestComponentsQuality can
        // return.
        confirmControl.quality.fontSharedMaterial = confirmControl.qualityMaterials[currentHighestQuality];
        confirmControl.Init(Game.instance.text.GetText("using_higher_quality_top"), string.Empty, Game.instance.text.GetText("craft"), delegate(ConfirmPopupControl.DialogResult result) {
          if (result == ConfirmPopupControl.DialogResult.Confirm) {
            SendCraftItem(ii, useGems, useAuto);
          }
        }, null, null);

        WindowManager.instance.SetPopupWindow(confirmControl, true, false);
      } else
        SendCraftItem(ii, useGems, useAuto);
    }

    private void SendCraftItem(InventoryItem ii, bool useGems=false, bool useAuto=false) {
      // With multicraft on, the craft goes to the first free slot rather than the slot the view
      // was opened for. The info message prefixes the item name with its minimum quality only when
      // MinQuality is above 0.
      Slot currentSlot = slot;
      if (Game.instance.settingsManager.multicraftEnabled) {
        currentSlot = Game.instance.user.FindFreeSlot();
        string qualityPrefix = ii.MinQuality > 0 ? Game.instance.data.GetText("item_quality_" + ii.MinQuality) + " " : string.Empty;
        string currentItem = Utils.FormatTitle(qualityPrefix) + Utils.FormatTitle(ii.itemData.name);
        Game.instance.infoPanel.PushMessage(string.Format(Game.instance.text.GetText("crafting_started"), currentItem), InfoPanel.MessageType.Info);
      }
      // update the last craft (locally predictive)
      ii.LastCraft.TrySetValue((DateTime.UtcNow - Utils.EpochTime).TotalMilliseconds);
      Game.instance.ServerSend("command", "CraftItem", "object", ii.Uid, "slot", currentSlot.Index, "useAuto", useAuto, "useGems", useGems);
      var craftingTime = Convert.ToInt64(ii.craftingTime);
      // The slot starts crafting locally right after the send, without waiting for a reply. The
      // last time arguments are craftingTime and craftingTime / 1000, for example 90000 and 90
      // (integer division).
      currentSlot.BeginCrafting("item", ii.Uid, 0, craftingTime, craftingTime / 1000, true);
      if (useAuto) {
        currentSlot.UsingAuto.Set(true);
        if (useGems) {
          // A paid one-time auto craft is charged locally, ahead of the server's answer.
          Game.instance.user.Gems.Set(Game.instance.user.Gems - Game.instance.data.Constants.autoCraftPriceOnce);
        }
      }

      // Deducts requirements for one unit; with auto, non-"si" component items are expanded
      // recursively.
      PredictCraftRequirements(ii, 1, useAuto);

      // The view stays open only while multicraft is on and another slot is still free, so a
      // further craft can be queued.
      if (!Game.instance.settingsManager.multicraftEnabled || Game.instance.user.FindFreeSlot() == null) {
        ViewClose();
      }
    }

    /// <summary>
    /// Subtracts quantity × (base amount + any ModifiedResources penalty) from each stored
    /// resource. For example, base 5, penalty 2 and quantity 3 take 21. The resource changes are
    /// wrapped in BeginUpdate and EndUpdate on the resources context.
    /// </summary>
    private void PredictCraftRequirements(InventoryItem ii, long quantity, bool useAuto) {
      // we unpack resources from backpack collection directly
      Game.instance.user.Resources.context.BeginUpdate();
      foreach (var ir in ii.Resources) {
        var resource = Game.instance.user.FindResourceByUid(ir.Key);
        long penalty = 0;
        if (ii.ModifiedResources.value.ContainsKey(ir.Key)) {
          penalty += (long)ii.ModifiedResources.value[ir.Key];
        }
        resource.Stored.Set(resource.Stored - (ir.Value + penalty) * quantity);
      }
      Game.instance.user.Resources.context.EndUpdate();

      if (useAuto == true) { // if use auto, it will predict and update the items as they get crafted instead
        if (!string.IsNullOrEmpty(ii.itemData.item1)) {
          ItemData itemData = Game.instance.data.FindItem(ii.itemData.item1); // could be solid item!
          // A non-"si" component is itself a craftable inventory item, so its own requirements are
          // deducted recursively, multiplied by i1c. An "si" component is drawn from stock by
          // quality instead.
          if (itemData.type != "si") {
            var item1 = Game.instance.user.FindInventoryItemByUid(ii.itemData.item1);
            PredictCraftRequirements(item1, ii.itemData.i1c, useAuto);
          } else {
            PredictCraftItemRequirement(ii, ii.itemData.item1, ii.itemData.i1c, ii.itemData.i1q);
          }
        }
        if (!string.IsNullOrEmpty(ii.itemData.item2)) {
          ItemData itemData = Game.instance.data.FindItem(ii.itemData.item2); // could be solid item!
          if (itemData.type != "si") {
            var item2 = Game.instance.user.FindInventoryItemByUid(ii.itemData.item2);
            PredictCraftRequirements(item2, ii.itemData.i2c, useAuto);
          } else {
            PredictCraftItemRequirement(ii, ii.itemData.item2, ii.itemData.i2c, ii.itemData.i2q);
          }
        }
      } else {
        // Without auto, each component is drawn straight from stock and is never expanded.
        if (!string.IsNullOrEmpty(ii.itemData.item1)) {
          PredictCraftItemRequirement(ii, ii.itemData.item1, ii.itemData.i1c, ii.itemData.i1q);
        }
        if (!string.IsNullOrEmpty(ii.itemData.item2)) {
          PredictCraftItemRequirement(ii, ii.itemData.item2, ii.itemData.i2c, ii.itemData.i2q);
        }
      }
    }

    /// <summary>
    /// Adds the item's penalty for reqUid to the needed count. It then walks qualities upward from
    /// reqQuality to QUALITY5, draining each stack until nothing is needed. Example: need 5 from
    /// quality 1, with 2 held at q1 and 4 at q2; q1 drops to 0, 3 remain, and q2 drops to 1. Any
    /// need left after QUALITY5 is not recorded anywhere.
    /// </summary>
    private void PredictCraftItemRequirement(InventoryItem ii, string reqUid, long reqQuantity, long reqQuality) {
      long penalty = 0;
      if (ii.ModifiedResources.value.ContainsKey(reqUid)) {
        penalty += (long)ii.ModifiedResources.value[reqUid];
      }
      reqQuantity += penalty;

      for (; reqQuantity > 0 && reqQuality <= InventoryItem.QUALITY5; reqQuality++) {
        var iip = Game.instance.user.FindInventoryItemProxyByUid(reqUid, reqQuality);
        if (iip != null && iip.Quantity > 0) {
          if (iip.Quantity >= reqQuantity) {
            iip.InventoryItem.AddQuantityForQuality(-reqQuantity, reqQuality);
            reqQuantity = 0;
          } else {
            reqQuantity -= iip.Quantity;
            iip.InventoryItem.AddQuantityForQuality(-iip.Quantity, reqQuality);
          }
          // Any "si" stack drawn from also gets its LastCraft set to now.
          if (iip.InventoryItem.itemData.type == "si") {
            iip.InventoryItem.LastCraft.Set(Utils.MsSinceEpoch());
          }
        }
      }
    }

    /// <summary>
    /// Flips IsFavorite locally before the server call and shows the message for the new state. A
    /// button still waiting on an earlier request is re-enabled first, so only the latest caller
    /// waits for the reply.
    /// </summary>
    public void FavoriteItem(InventoryItem ii, System.Action reEnableButton) {
      if (ii != null) {
        bool favorite = !ii.IsFavorite.value;
        if (!ii.IsFavorite.value) {
          Game.instance.infoPanel.PushMessage(string.Format(Game.instance.text.GetText("info_item_favorite"), ii.itemData.name), InfoPanel.MessageType.Info);
        } else {
          Game.instance.infoPanel.PushMessage(string.Format(Game.instance.text.GetText("info_item_unfavorite"), ii.itemData.name), InfoPanel.MessageType.Info);
        }
        if (_reEnableFavBtn != null) {
          _reEnableFavBtn();
          _reEnableFavBtn = null;
        }
        _reEnableFavBtn = reEnableButton;
        ii.IsFavorite.Set(favorite);
        // Subscribed for each send; OnFavoriteItem removes it on the first response.
        _command.onServerResponseEvent += OnFavoriteItem;
        _command.Send("command", "FavoriteItem", "itemUid", ii.Uid, "favorite", favorite);
      }
    }

    private System.Action _reEnableFavBtn = null;
    /// <summary>
    /// Re-enables the waiting button, unsubscribes, and refreshes the cards so the new favorite
    /// state is visible.
    /// </summary>
    private void OnFavoriteItem() {
      if (_reEnableFavBtn != null) {
        _reEnableFavBtn();
        _reEnableFavBtn = null;
      }
      _command.onServerResponseEvent -= OnFavoriteItem;
      inventoryControl.inventoryCards.RefreshItems();
    }

    /// <summary>
    /// The message is chosen from the state before the toggle. ToggleQuality then flips it, and the
    /// new IsQualityDisabled value is sent with the proxy's quality.
    /// </summary>
    public void DisableItem(InventoryItemProxy iip, System.Action reEnableButton) {
      if (iip != null) {
        if (iip.IsQualityDisabled){
          Game.instance.infoPanel.PushMessage(string.Format(Game.instance.text.GetText("info_item_undisable"), iip.InventoryItem.itemData.name), InfoPanel.MessageType.Info);
        } else {
          Game.instance.infoPanel.PushMessage(string.Format(Game.instance.text.GetText("info_item_disable"), iip.InventoryItem.itemData.name), InfoPanel.MessageType.Info);
        }
        if (_reEnableDisBtn != null) {
          _reEnableDisBtn();
          _reEnableDisBtn = null;
        }
        _reEnableDisBtn = reEnableButton;
        iip.ToggleQuality();
        _command.onServerResponseEvent += OnDisableItem;
        _command.Send("command", "DisableItem", "itemUid", iip.Uid, "disable", iip.IsQualityDisabled, "quality", iip.Quality);
      }
    }

    private System.Action _reEnableDisBtn = null;
    /// <summary>
    /// Same one-shot pattern as OnFavoriteItem, but no card refresh follows.
    /// </summary>
    private void OnDisableItem() {
      if (_reEnableDisBtn != null) {
        _reEnableDisBtn();
        _reEnableDisBtn = null;
      }
      _command.onServerResponseEvent -= OnDisableItem;
    }

    /// <summary>
    /// The branches are tested in order on mode and card data type, and the first match wins. So
    /// City vs City Inventory taps never reach the detail or chest branch.
    /// </summary>
    private void OnInventoryItemCardSelected(object iiCardData) {
      if (iiCardData == null)
        return;

      var controlData = iiCardData as InventoryItemCardControl.CardInfo;
      if (inventoryControl.mode == InventoryControl.Mode.Craft && controlData.data is InventoryItem) {
        var ii = controlData.data as InventoryItem;
        // While the user has a forced item, only that item's card responds in Craft mode.
        if (Game.instance.user.ForceSelectItem != null && ii.Uid != Game.instance.user.ForceSelectItem) {
          return;
        }
        // With requirements for one unit met and no forced auto craft, the item crafts using the
        // slot's auto flag. Otherwise a craftable item opens the missing components screen and
        // clears forceAutoCraft.
        if (ii.HaveRequirements(1) && !controlData.forceAutoCraft) {
          CraftItem(ii, false, slot.UsingAuto);
        } else if (ii.CanCraft == true) {
          controlData.forceAutoCraft = false;
          var missingComponentsControl = Control.Clone<MissingComponentsControl>(missingComponentsPrefab, false);
          missingComponentsControl.inventoryItem = ii;
          missingComponentsControl.slot = slot;
          WindowManager.instance.SetFullScreenWindow(missingComponentsControl, false);
        }
      } else if (inventoryControl.mode == InventoryControl.Mode.Visitor && controlData.data is InventoryItemProxy) {
        Utils.Fire(onInventoryItemProxySelected, controlData.data as InventoryItemProxy);
      } else if (isCityVsCity && inventoryControl.mode == InventoryControl.Mode.Inventory && controlData.data is InventoryItemProxy) {
        Utils.Fire(onInventoryItemProxySelected, controlData.data as InventoryItemProxy);
        if (updateCardAfterSelection)
          inventoryControl.inventoryCards.RefreshItems();
      } else if (inventoryControl.mode == InventoryControl.Mode.Inventory && controlData.data is InventoryItemProxy) {
        if (Game.instance.user.CanViewItemInfo()) {
          var iip = controlData.data as InventoryItemProxy;
          if (iip.InventoryItem.IsNormalItem) {
            var detailView = Game.instance.views.ViewCreate<ViewDetail>();
            detailView.item = iip;
            detailView.ViewShow();
          }
          else if (iip.InventoryItem.itemData.type == "ch" && iip.Quantity > 0) {
            // For a uid starting with "key", the chest proxy is looked up at quality 0 using the
            // part of the tapped proxy's Uid after the first '_'. If that chest is absent or has
            // zero quantity, a message shows and nothing opens.
            if (iip.InventoryItem.itemData.uid.StartsWith("key")) {
              // this chest can be opened by a key
              iip = Game.instance.user.FindInventoryItemProxyByUid(iip.Uid.Substring(iip.Uid.IndexOf('_') + 1), 0);
              if (iip == null || iip.Quantity == 0) {
                Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("key_missing_chest"), InfoPanel.MessageType.Info);
                return;
              }
            }
            // Stored on Game before the view closes and the state machine moves to StateChest.
            Game.instance.currentChestOpening = iip;
            // start opening chest for a specific key
            ViewClose();
            Analytics.LogEvent(string.Format("Chest:ViewOpen:InventoryCardSelection"));
            Game.instance.gameMachine.TransitionTo<StateChest>();
          }
        }
      } else if (inventoryControl.mode == InventoryControl.Mode.Quest && controlData.data is InventoryItemProxy) {
        Utils.Fire(onInventoryItemProxySelected, controlData.data as InventoryItemProxy);
      } else if (inventoryControl.mode == InventoryControl.Mode.TradeOffer && controlData.data is InventoryItemProxy) {
        Utils.Fire(onInventoryItemProxySelected, controlData.data as InventoryItemProxy);
      } else if (inventoryControl.mode == InventoryControl.Mode.TradeRequest && controlData.data is ItemData) {
        Utils.Fire(onItemDataSelected, controlData.data as ItemData);
      } else if (inventoryControl.mode == InventoryControl.Mode.Fusion && controlData.data is InventoryItemProxy) {
        Utils.Fire(onInventoryItemProxySelected, controlData.data as InventoryItemProxy);
      }
    }
  }
}
