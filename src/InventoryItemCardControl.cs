/*
 * Draws one card in an item list, for whichever inventory screen mode the card was given. Its data
 * is a CardInfo that wraps an InventoryItem, an InventoryItemProxy or a bare ItemData, together
 * with the mode, hero and visitor; the private accessors unwrap that payload for the rest of the
 * code. OnUpdateUI runs five passes in a fixed order. UpdateInfoPanel sets toUnlock and
 * _energyCost, which UpdateItem and UpdateInventory read afterwards. Handlers on the user's
 * inventory count, resources and energy, and on the item's own changes, rerun the info panel and
 * the count pass. Tapping or long-pressing the card selects it and clears the item's new flag.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// Uses data, selected, selectionButton and onLongPress without declaring them, so they come
	/// from CardControl; the overrides below hook into its lifecycle.
	/// </summary>
	public class InventoryItemCardControl : CardControl {
    public ItemControl itemPrefab;
    /// <summary>
    /// Cloned from itemPrefab on the first UpdateItem and reused after that; Shutdown drops the
    /// reference together with the children of itemContent.
    /// </summary>
    private ItemControl itemControl;

    public RectTransform itemContent;
    public Animator itemContentAnimator;
    public TextMeshProUGUI notificationText;
    public ItemChestControl itemChestPrefab;
    /// <summary>
    /// Sits in itemContent next to itemControl; on each UpdateItem at most one of the two gets
    /// data, chosen by whether the item type is "ch".
    /// </summary>
    private ItemChestControl itemChestControl;

    public TextMeshProUGUI unknownText;
    public TextMeshProUGUI inventoryText;
    public Image inventoryImage;
    public TextMeshPro itemName;
    /// <summary>
    /// Shown only in Craft mode, while the user is crafting this item.
    /// </summary>
    public Image currentlyCrafting;

    public RectTransform unlockContent;
    public TextMeshProUGUI unlockProgressText;
    public Slider unlockProgress;

    public InventoryItemSimpleUnlockControl unlockPrefab;
    public RectTransform simpleUnlockContent;
    private InventoryItemSimpleUnlockControl unlockControl;

    public TextMeshProUGUI masteredText;

    public RectTransform resourcesContent;
    public InventoryItemRequirementControl resourcePrefab;

    public RectTransform unavailableContent;
    public TextMeshProUGUI unavailableText;

    public RectTransform chestContent;
    public TextMeshProUGUI chestText;
    public TextMeshProUGUI chestToOpenText;

    public RectTransform questContent;
    public TextMeshProUGUI questSurvivalText;
    public TextMeshProUGUI questBreakText;

    public RectTransform dialogContent;
    public TextMeshProUGUI energyCostText;
    public TextMeshProUGUI goldText;

    public RectTransform tradeContent;
    public TextMeshProUGUI tradeGoldText;

    public ButtonController infoButton;

    public Material saturation;
    /// <summary>
    /// Each card's own copy of the saturation material, made in Start and put on inventoryImage
    /// when a count is zero.
    /// </summary>
    Material _saturation;

		public Image backgroundImage;
    public Color disabledColor;
    public Color transparentDisabledColor;

    public Sprite regularCard;
    public Sprite redCard;
    public Sprite starCard;
    public Sprite woodChestCard;
    public Sprite leatherChestCard;
    public Sprite ironChestCard;
    public Sprite goldChestCard;
    public Sprite magicChestCard;

    /// <summary>
    /// Indexed directly by quality in UpdateItem, so it needs an entry for every quality value in
    /// use; quality 3, for example, needs at least four entries.
    /// </summary>
    public Material[] qualitiesNameMaterials;
    /// <summary>
    /// Four entries are read, indexes 0 to 3, picked by the hero's adequacy band in the Quest
    /// branch of UpdateInfoPanel.
    /// </summary>
    public Material[] breakChanceMaterials;
    public Material normalText;
    public Material negativeText;
    public Material chestTextMaterial;

    /// <summary>
    /// Payload assigned to data. Its inner data is expected to be an InventoryItem, an
    /// InventoryItemProxy or an ItemData; any other type leaves the card with an empty name and a
    /// hidden counter.
    /// </summary>
    public class CardInfo {
      public InventoryControl.Mode mode;
			public object data;
      public Customer hero;
      public Visitor visitor;
      /// <summary>
      /// Set to true by a long press, just before the card becomes selected.
      /// </summary>
      public bool forceAutoCraft;
      /// <summary>
      /// The object the card is shown for, besides hero and visitor (none in the current screens).
      /// </summary>
      public object context;
      /// <summary>
      /// Repair mode: whether the item is picked for repair.
      /// </summary>
      public bool repair;
      /// <summary>
      /// Transmuter mode: the trade the card offers.
      /// </summary>
      public TransmuterCardsControl.TransmuterCard transmuterCard;
      /// <summary>
      /// Transmuter mode: set on the card last picked in the list.
      /// </summary>
      public bool isTransmuterSelected;

      /// <summary>
      /// context, forceAutoCraft and transmuterCard keep their defaults here; the longer
      /// constructor fills them in.
      /// </summary>
      public CardInfo(InventoryControl.Mode mode, object data, Customer hero, Visitor visitor) {
        this.mode = mode;
        this.data = data;
        this.hero = hero;
        this.visitor = visitor;
      }

      public CardInfo(InventoryControl.Mode mode, object data, Customer hero, Visitor visitor, object context, bool forceAutoCraft, TransmuterCardsControl.TransmuterCard transmuterCard)
        : this(mode, data, hero, visitor) {
        this.context = context;
        this.forceAutoCraft = forceAutoCraft;
        this.transmuterCard = transmuterCard;
      }
    }

    /// <summary>
    /// Set only in the Visitor branch of UpdateInfoPanel and read by UpdateInventory to decide
    /// whether the user has enough energy; in other modes it keeps its last value.
    /// </summary>
    private long _energyCost = 0;
    /// <summary>
    /// Reset at the start of every OnUpdateUI. UpdateInfoPanel sets it when a bare ItemData is the
    /// next unlock bonus of a craftable parent item, and UpdateItem then draws that recipe
    /// desaturated.
    /// </summary>
    private bool toUnlock = false;

    /// <summary>
    /// Swaps the per-item and energy subscriptions when the payload changes. Both checks need
    /// inventoryItem and inventoryItemProxy to be non-null, which holds only for an
    /// InventoryItemProxy payload, so a plain InventoryItem card relies on the inventory count and
    /// resource handlers alone.
    /// </summary>
    public override object data {
      get { return base.data; }
      set {
        // Runs before base.data changes, so it reads the old payload and removes exactly the
        // handlers that were added for it.
        if (inventoryItem != null && inventoryItemProxy != null) {
          inventoryItem.callbackContext.onChanges -= OnInventoryChange;
          Game.instance.user.Energy.onChange -= OnEnergyChange;
        }
        // The accessors used in the next check now read the new value.
        base.data = value;
        if (data != null && inventoryItem != null && inventoryItemProxy != null) {
          inventoryItem.callbackContext.onChanges += OnInventoryChange;
          Game.instance.user.Energy.onChange += OnEnergyChange;
        }
      }
    }

    /// <summary>
    /// Resolves a proxy to its underlying InventoryItem. The cast with as assumes data is a
    /// CardInfo: any other non-null object leaves cardInfo null, and the next line dereferences it.
    /// </summary>
    InventoryItem inventoryItem {
      get {
        if (data != null) {
          CardInfo cardInfo = data as CardInfo;

          if (cardInfo.data is InventoryItem) return cardInfo.data as InventoryItem;
          if (cardInfo.data is InventoryItemProxy) return (cardInfo.data as InventoryItemProxy).InventoryItem;
        }
        return null;
      }
    }
    InventoryItemProxy inventoryItemProxy {
      get {
        if (data != null) {
          CardInfo cardInfo = data as CardInfo;

          if (cardInfo.data is InventoryItemProxy) return cardInfo.data as InventoryItemProxy;
        }
        return null;
      }
    }
    /// <summary>
    /// Non-null only for a bare ItemData payload; it is never derived from an inventory item.
    /// </summary>
    ItemData itemData {
      get {
        if (data != null) {
          CardInfo cardInfo = data as CardInfo;

          if (cardInfo.data is ItemData) return cardInfo.data as ItemData;
        }
        return null;
      }
    }

    /// <summary>
    /// Falls back to Craft when there is no payload.
    /// </summary>
    InventoryControl.Mode mode {
      get {
        return data != null ? (data as CardInfo).mode : InventoryControl.Mode.Craft;
      }
    }
    Customer hero {
      get {
        return data != null ? (data as CardInfo).hero : null;
      }
    }
    Visitor visitor {
      get {
        return data != null ? (data as CardInfo).visitor : null;
      }
    }

    protected override void Start() {
      base.Start();

      _saturation = Instantiate(saturation) as Material;
    }
    protected override void OnDestroy() {
      base.OnDestroy();

      _saturation = null;
    }
    protected override void Initialize() {
			base.Initialize();

      // Starts the item animation at a random point in its cycle, so cards in the same list do not
      // move in step.
      itemContentAnimator.Play(0, 0, UnityEngine.Random.Range(0f, 1f));

      onLongPress += OnLongPress;
      selectionButton.onClick.AddListener(OnSelection);
      infoButton.onClick.AddListener(OnInfoClick);

      if (Game.instance.user != null) {
        // These subscriptions match the ones removed in Shutdown. Resources is enumerated at both
        // times, so any resource added in between is not subscribed.
        Game.instance.user.InventoryCount.onChange += OnInventoryCountChange;
        foreach (Resource resource in Game.instance.user.Resources) {
          resource.Stored.onChange += OnResourceChange;
        }
      }
		}
    protected override void Shutdown() {
      base.Shutdown();

      onLongPress -= OnLongPress;
      selectionButton.onClick.RemoveListener(OnSelection);
      infoButton.onClick.RemoveListener(OnInfoClick);

      // Goes through the data setter, so the per-item and energy handlers are removed as well.
      data = null;

      itemControl = null;
      itemChestControl = null;
      // Destroys the cloned item and chest controls; with their references cleared, the next
      // UpdateItem clones fresh ones.
      itemContent.DestroyChildren();

      unlockControl = null;
      simpleUnlockContent.DestroyChildren();

      resourcesContent.DestroyChildren();

      if (Game.instance.user != null) {
        Game.instance.user.InventoryCount.onChange -= OnInventoryCountChange;
        foreach (Resource resource in Game.instance.user.Resources) {
          resource.Stored.onChange -= OnResourceChange;
        }
      }
    }

    /// <summary>
    /// A change in stored resources can change the requirement rows and the missing-discipline
    /// text, so the info panel is redrawn along with the counts.
    /// </summary>
    public void OnResourceChange(object sender, CallbackArg e) {
      UpdateInfoPanel();
      UpdateInventory();
    }

    public void OnInventoryCountChange(object sender, CallbackArg e) {
      UpdateInfoPanel();
      UpdateInventory();
    }

    /// <summary>
    /// Energy matters only for the Visitor affordability check in UpdateInventory.
    /// </summary>
    private void OnEnergyChange(object sender, CallbackArg e) {
      UpdateInventory();
    }

    private void OnInventoryChange(object sender, CallbackArgs e) {
      UpdateInventory();
    }

    private void OnSelection() {
      selected = true;

      // Opening a card marks its item as seen, which removes the "new" notification on the next
      // redraw.
      if (inventoryItem != null && inventoryItem.IsNew) {
        inventoryItem.IsNew = false;
      }
    }
    private void OnLongPress() {
      // Sets the flag on the shared CardInfo before selected changes, so anything reacting to the
      // selection already sees it.
      if (data != null) (data as CardInfo).forceAutoCraft = true;

      OnSelection();
    }
    private void OnInfoClick() {
      if (!Game.instance.user.CanViewItemInfo()) return;

      ViewDetail viewDetail = Game.instance.views.ViewCreate<ViewDetail>();

      // Shows the detail view for the most specific object available: the proxy first, then the
      // inventory item, then the bare ItemData.
      viewDetail.item = inventoryItemProxy != null ? (object)inventoryItemProxy : (inventoryItem != null ? (object)inventoryItem : (object)itemData);

      viewDetail.ViewShow();
    }

    protected override void OnSelectedChange() {
      base.OnSelectedChange();
    }

    /// <summary>
    /// Handles two groups of modes. Inventory and Craft show recipe requirements or the reason the
    /// item is locked; all other modes show quest, visitor or trade figures. Each branch first
    /// hides or resets the panels it manages, so nothing from an earlier payload or mode is left on
    /// screen.
    /// </summary>
    private void UpdateInfoPanel() {
      backgroundImage.color = Color.white;

      if (mode == InventoryControl.Mode.Inventory || mode == InventoryControl.Mode.Craft) {
        // set as selection button
        selectionButton.enabled = mode == InventoryControl.Mode.Inventory;

        currentlyCrafting.gameObject.SetActive(mode == InventoryControl.Mode.Craft && Game.instance.user.isCrafting(inventoryItem));

        bool isNormalItem = inventoryItem != null;

        backgroundImage.material = null;

        questContent.gameObject.SetActive(false);
        dialogContent.gameObject.SetActive(false);
        chestContent.gameObject.SetActive(false);
        unknownText.gameObject.SetActive(false);
        tradeContent.gameObject.SetActive(false);

        unknownText.color = Color.white;

        if (isNormalItem && inventoryItem.CanCraft) {
          infoButton.gameObject.SetActive(inventoryItem.IsNormalItem);

          // Requirement rows are rebuilt from scratch on every pass.
          resourcesContent.DestroyChildren();
          foreach (KeyValuePair<string, long> pair in inventoryItem.Resources) {
            long resourcesToCraftQuantity = 0;
            // A resource's cost is its base amount plus the modifier stored under the same key.
            // For example, a base of 10 with a modifier of -3 shows a row of 7, and a modifier of
            // -10 hides the row.
            if (inventoryItem.ModifiedResources.value.ContainsKey(pair.Key)) resourcesToCraftQuantity += (long)inventoryItem.ModifiedResources.value[pair.Key];

            if (resourcesToCraftQuantity + pair.Value > 0) {
              InventoryItemRequirementControl control = Control.Clone(resourcePrefab);
              control.applyColor = mode == InventoryControl.Mode.Craft;
              control.mode = InventoryItemRequirementControl.Mode.Resource;
              control.resourceDetail = new KeyValuePair<string, long>(pair.Key, resourcesToCraftQuantity + pair.Value);
              control.SetParent(resourcesContent);
              control.UpdateUI();
            }
          }

          // Optional ingredient items, with counts i1c/i2c and qualities i1q/i2q; each count is
          // adjusted by the modifier stored under the ingredient's uid, and the row appears only
          // if the result is above zero.
          if (!string.IsNullOrEmpty(inventoryItem.itemData.item1)) {
            long quantity = 0;
            if (inventoryItem.ModifiedResources.value.ContainsKey(inventoryItem.itemData.item1)) quantity += (long)inventoryItem.ModifiedResources.value[inventoryItem.itemData.item1];
            if (quantity + inventoryItem.itemData.i1c > 0) {
              InventoryItemRequirementControl control = Control.Clone(resourcePrefab);
              control.applyColor = mode == InventoryControl.Mode.Craft;
              control.mode = InventoryItemRequirementControl.Mode.Item;
              control.itemUid = inventoryItem.itemData.item1;
              control.itemQuality = inventoryItem.itemData.i1q;
              control.itemQuantity = quantity + inventoryItem.itemData.i1c;
              control.SetParent(resourcesContent);
              control.UpdateUI();
            }
          }
          if (!string.IsNullOrEmpty(inventoryItem.itemData.item2)) {
            long quantity = 0;
            if (inventoryItem.ModifiedResources.value.ContainsKey(inventoryItem.itemData.item2)) quantity += (long)inventoryItem.ModifiedResources.value[inventoryItem.itemData.item2];
            if (quantity + inventoryItem.itemData.i2c > 0) {
              InventoryItemRequirementControl control = Control.Clone(resourcePrefab);
              control.applyColor = mode == InventoryControl.Mode.Craft;
              control.mode = InventoryItemRequirementControl.Mode.Item;
              control.itemUid = inventoryItem.itemData.item2;
              control.itemQuality = inventoryItem.itemData.i2q;
              control.itemQuantity = quantity + inventoryItem.itemData.i2c;
              control.SetParent(resourcesContent);

              control.UpdateUI();
            }
          }

          List<string> missingDisciplines = inventoryItem.MissingDisciplines;
          // Missing disciplines replace the requirement rows with the unavailable text.
          unavailableContent.gameObject.SetActive(missingDisciplines.Count > 0);
          resourcesContent.gameObject.SetActive(missingDisciplines.Count == 0);
          if (missingDisciplines.Count > 0) {
            unavailableText.text = string.Empty;
            foreach(string discipline in missingDisciplines) {
              bool needWorker = false;
              foreach (KeyValuePair<string, long> pair in inventoryItem.Disciplines) {
                // A worker is needed when the user's modifier for that discipline is zero or less;
                // the indexer expects the discipline key to be present.
                if (pair.Key == discipline && (long)Game.instance.user.Modifier.value[pair.Key] <= 0) {
                  needWorker = true;
                  break;
                }
              }

              // Asks for a worker of that discipline, or names the module that provides it.
              string details = needWorker ? string.Format(Game.instance.data.GetText("missing_worker"), Game.instance.data.GetText(discipline)) : Game.instance.data.FindModuleByDiscipline(discipline).name;
              unavailableText.text += string.Format("{0}\n{1}", Game.instance.data.GetText("need"), details);
              // Leaves the loop after the first missing discipline, so only that one is described.
              break;
            }
          }

          // set as card information (only in craft mode)
          if (mode == InventoryControl.Mode.Craft) {
            // In Craft mode the card can be picked only if the user's current disciplines cover
            // the item's.
            selectionButton.enabled = inventoryItem.HaveDisciplines(Game.instance.user.CurrentDisciplines);
          }
        } else {
          resourcesContent.gameObject.SetActive(false);

          // A bare ItemData is a recipe the user does not own; its parent decides whether an
          // unlock hint is shown or the card is dimmed.
          if (itemData != null) {
            infoButton.gameObject.SetActive(false);

            ItemData item = itemData != null ? itemData : inventoryItem.itemData;
            ItemParentData itemParent = Game.instance.data.FindItemParent(item.uid);
            if (itemParent.type == ItemParentData.Type.InventoryItem) {
              InventoryItem parentInventoryItem = Game.instance.user.FindInventoryItemByUid(itemParent.parent);
              if (parentInventoryItem != null && parentInventoryItem.CanCraft) {
                ItemUnlockData itemUnlockData = parentInventoryItem.currentUnlock;
                // The hint shows how many more crafts of the parent are needed; for example,
                // required 50 with 38 crafted gives 12.
                if (itemUnlockData.bonus == item.uid) {
                  toUnlock = true;

                  unavailableContent.gameObject.SetActive(true);
                  unavailableText.text = string.Format(Game.instance.text.GetText("craft_unlock", true), itemUnlockData.required - parentInventoryItem.Crafted) + "\n" + parentInventoryItem.itemData.name;
                } else {
                  unavailableContent.gameObject.SetActive(false);

                  unknownText.gameObject.SetActive(true);
                  unknownText.color = disabledColor;
                  backgroundImage.color = disabledColor;
                }
              } else {
                unavailableContent.gameObject.SetActive(false);

                unknownText.gameObject.SetActive(true);
                unknownText.color = disabledColor;
                backgroundImage.color = disabledColor;
              }
            } else if (itemParent.type == ItemParentData.Type.Worker) {
              unknownText.gameObject.SetActive(true);

              unavailableContent.gameObject.SetActive(true);

              WorkerData worker = Game.instance.data.FindWorker(itemParent.parent);

              unavailableText.text = string.Format(Game.instance.text.GetText("hire_unlock", true), worker.name);
            } else {
              unavailableContent.gameObject.SetActive(false);

              unknownText.gameObject.SetActive(true);
              unknownText.color = disabledColor;
              backgroundImage.color = disabledColor;
            }
          } else if (inventoryItem != null) {
            unavailableContent.gameObject.SetActive(true);

            infoButton.gameObject.SetActive(inventoryItem.IsNormalItem);

            ItemParentData itemParent = Game.instance.data.FindItemParent(inventoryItem.Uid);
            if (itemParent.type == ItemParentData.Type.Worker) {
              WorkerData worker = Game.instance.data.FindWorker(itemParent.parent);

              unavailableText.text = string.Format(Game.instance.text.GetText("hire_unlock", true), worker.name);
            } else if (inventoryItem.itemData.rare > 0) {
              if (inventoryItem.itemData.level >= 1 && inventoryItem.itemData.level <= 9) {
                unavailableText.text = string.Format(Game.instance.text.GetText("missing_recipe_chest", true), Game.instance.text.GetText("wood_chest", true));
              } else if (inventoryItem.itemData.level >= 10 && inventoryItem.itemData.level <= 15) {
                unavailableText.text = string.Format(Game.instance.text.GetText("missing_recipe_chest", true), Game.instance.text.GetText("leather_chest", true));
              } else if (inventoryItem.itemData.level >= 16 && inventoryItem.itemData.level <= 24) {
                unavailableText.text = string.Format(Game.instance.text.GetText("missing_recipe_chest", true), Game.instance.text.GetText("iron_chest", true));
              } else if (inventoryItem.itemData.level >= 25 && inventoryItem.itemData.level <= 34) {
                unavailableText.text = string.Format(Game.instance.text.GetText("missing_recipe_chest", true), Game.instance.text.GetText("gold_chest", true));
              } else if (inventoryItem.itemData.level >= 35 && inventoryItem.itemData.level <= 40) {
                unavailableText.text = string.Format(Game.instance.text.GetText("missing_recipe_chest", true), Game.instance.text.GetText("magic_chest", true));
              }
            } else {
              unavailableText.text = string.Empty;
            }
          } else {
            infoButton.gameObject.SetActive(false);

            unavailableContent.gameObject.SetActive(false);

            unknownText.gameObject.SetActive(true);
            unknownText.color = disabledColor;
            backgroundImage.color = disabledColor;
          }
        }
      } else {
        // set as selection button
        selectionButton.enabled = true;

        unavailableContent.gameObject.SetActive(false);
        // itemData is read only after the TradeRequest check succeeds, because && stops evaluating
        // at the first false operand.
        infoButton.gameObject.SetActive((inventoryItem != null && inventoryItem.IsNormalItem) ||
                                        (mode == InventoryControl.Mode.TradeRequest && itemData.type != "si" && itemData.type != "ch"));

        unknownText.gameObject.SetActive(false);

        unavailableText.text = string.Empty;

        questContent.gameObject.SetActive(false);
        dialogContent.gameObject.SetActive(false);
        chestContent.gameObject.SetActive(false);
        tradeContent.gameObject.SetActive(false);

        currentlyCrafting.gameObject.SetActive(false);

        if (mode == InventoryControl.Mode.Quest && hero != null) {
          questContent.gameObject.SetActive(true);

          // The quest branch reads the proxy and its inventory item, so it expects an
          // InventoryItemProxy payload.
          questSurvivalText.text = string.Format("+{0}", inventoryItemProxy.Power);

          float adequacy = hero.GetItemAdequacy(inventoryItem.itemData.level, inventoryItem.itemData.type);
          float breakChance = hero.GetItemBreakChance(adequacy, inventoryItemProxy.Quality);
          // Floored at 1 and used only when it is above 10.
          int breakChancePercentage = Mathf.Max(1, Mathf.RoundToInt(breakChance * 100));

          // Chances below the zeroBreakChanceThreshold constant show "0%", and below 0.005 show
          // "~0%". Otherwise the rounded percentage is shown whole if it is above 10, or with one
          // decimal if not: 0.234 gives "23%", 0.087 gives "8.7%", and 0.104 rounds to 10 and so
          // gives "10.4%".
          if (breakChance < Game.instance.data.Constants.zeroBreakChanceThreshold) {
            questBreakText.text = "0%";
          } else if (breakChance < 0.005f) {
            questBreakText.text = "~0%";
          } else {
            questBreakText.text = breakChancePercentage > 10 ? string.Format("{0}%", breakChancePercentage) : string.Format("{0:0.0}%", breakChance * 100);
          }

          // With the threshold at T, adequacy of T or more uses material 0, above 0.75T uses 1,
          // below 0.5T uses 2, and from 0.5T to 0.75T uses 3. For T = 1, an adequacy of 0.8 gives
          // 1, 0.6 gives 3 and 0.4 gives 2.
          if (adequacy >= Game.instance.data.Constants.equipmentAdequacyThreshold) {
            questBreakText.fontSharedMaterial = breakChanceMaterials[0];
          } else if (adequacy > Game.instance.data.Constants.equipmentAdequacyThreshold * 0.75) {
            questBreakText.fontSharedMaterial = breakChanceMaterials[1];
          } else if (adequacy < Game.instance.data.Constants.equipmentAdequacyThreshold * 0.5) {
            questBreakText.fontSharedMaterial = breakChanceMaterials[2];
          } else {
            questBreakText.fontSharedMaterial = breakChanceMaterials[3];
          }
        } else if (mode == InventoryControl.Mode.Visitor && visitor != null) {
          dialogContent.gameObject.SetActive(true);

          // Stored here so UpdateInventory can later compare it with the user's energy.
          _energyCost = visitor.GetSuggestEnergyCost(inventoryItem.itemData);

          energyCostText.text = "-" + _energyCost;
          goldText.text = Utils.abreviateNumber(inventoryItemProxy.Price, 1);
        } else if (mode == InventoryControl.Mode.TradeOffer) {
          // Items of type "ch" and "si" show no trade price.
          if (inventoryItemProxy.ItemData.type != "ch" && inventoryItemProxy.ItemData.type != "si") {
            tradeContent.gameObject.SetActive(true);

            tradeGoldText.text = Utils.abreviateNumber(inventoryItemProxy.Price, 1);
          }
        } else if (mode == InventoryControl.Mode.TradeRequest) {
          if (itemData.type != "ch" && itemData.type != "si") {
            tradeContent.gameObject.SetActive(true);

            tradeGoldText.text = Utils.abreviateNumber(itemData.price, 1);
          }
        }
      }
    }

    /// <summary>
    /// Resets the sprite and materials to their defaults, then styles the counter by payload type.
    /// It runs after UpdateInfoPanel, so the panel changes it makes here take precedence.
    /// </summary>
    private void UpdateInventory() {
      backgroundImage.sprite = regularCard;
      inventoryImage.material = null;
      inventoryText.fontSharedMaterial = normalText;

      CardInfo cardInfo = data as CardInfo;
      if (cardInfo.data is InventoryItem) {
        inventoryImage.gameObject.SetActive(true);
        long quantity = inventoryItem.TotalQuantity();
        inventoryText.text = quantity.ToString();

        if (inventoryItem != null && inventoryItem.IsFavorite) {
          // The star sprite wins over the red one. In Craft mode a zero count still gets the
          // negative text and the desaturated icon, whatever the sprite.
          backgroundImage.sprite = starCard;
        } else if (mode == InventoryControl.Mode.Craft && quantity == 0) {
          backgroundImage.sprite = redCard;
        }

        if (mode == InventoryControl.Mode.Craft && quantity == 0) {
          inventoryText.fontSharedMaterial = negativeText;
          inventoryImage.material = _saturation;
        }
      } else if (cardInfo.data is InventoryItemProxy) {
        inventoryImage.gameObject.SetActive(true);
        if (inventoryItemProxy.InventoryItem.itemData.type != "si") {
          inventoryText.text = inventoryItemProxy.Quantity.ToString();

          // Chests outside TradeOffer get chest styling and their price; items whose uid starts
          // with "key" hide the chest panel but share the chest sprites. A uid not listed keeps
          // the regular card.
          if (inventoryItemProxy.InventoryItem.itemData.type == "ch" && mode != InventoryControl.Mode.TradeOffer) {
            bool isKey = inventoryItemProxy.InventoryItem.itemData.uid.StartsWith("key");

            // Overrides whatever UpdateInfoPanel set earlier in the same OnUpdateUI.
            unavailableContent.gameObject.SetActive(false);
            inventoryText.fontSharedMaterial = chestTextMaterial;
            itemName.fontSharedMaterial = chestTextMaterial;

            chestContent.gameObject.SetActive(!isKey);
            chestText.text = (cardInfo.data as InventoryItemProxy).Price.ToString();
            chestToOpenText.text = Game.instance.text.GetText("to_open", true);

            switch (inventoryItemProxy.InventoryItem.itemData.uid) {
              case "key_chest_wood":
              case "chest_wood": backgroundImage.sprite = woodChestCard; break;
              case "key_chest_leather":
              case "chest_leather": backgroundImage.sprite = leatherChestCard; break;
              case "key_chest_iron":
              case "chest_iron": backgroundImage.sprite = ironChestCard; break;
              case "key_chest_gold":
              case "chest_gold": backgroundImage.sprite = goldChestCard; break;
              case "key_chest_magic":
              case "chest_magic": backgroundImage.sprite = magicChestCard; break;
            }
          } else if (mode == InventoryControl.Mode.Visitor) {
            // This check reruns on every energy change. When the user cannot afford the suggested
            // cost, the card turns red and cannot be selected.
            bool enough = Game.instance.user.Energy >= _energyCost;

            backgroundImage.sprite = enough ? regularCard : redCard;
            selectionButton.enabled = enough;
          }
        } else {
          // Type "si" shows quantity over storage capacity. A count of zero is drawn negative and
          // desaturated; a count at or above capacity, such as 120 / 100, is drawn negative only.
          string quantityFormat = "{0} / {1}";
          long quantity = inventoryItemProxy.Quantity;
          long capacity = Game.instance.user.StorageCapacity;

          if (quantity == 0) {
            inventoryText.fontSharedMaterial = negativeText;
            inventoryImage.material = _saturation;
          } else if (quantity >= capacity) {
            inventoryText.fontSharedMaterial = negativeText;
          }

          inventoryText.text = string.Format(quantityFormat, Utils.FormatNumber(quantity), Utils.FormatNumber(capacity));
        }
      } else {
        // A bare ItemData has no count to show.
        inventoryImage.gameObject.SetActive(false);
        inventoryText.text = string.Empty;
      }
    }

    /// <summary>
    /// Sets the GameObject name from the mode and the item's uid; for example, Craft mode with uid
    /// "sword" gives "InventoryItemCardControl_Craft_sword". It needs inventoryItem to be non-null.
    /// </summary>
    private string GetCardName() {
      return string.Format("InventoryItemCardControl_{0}_{1}", mode.ToString(), inventoryItem.itemData.uid);
    }

    /// <summary>
    /// Makes sure both child controls exist and clears their data, then gives the payload to one of
    /// them: the chest control gets a uid for type "ch", and the item control gets the item
    /// otherwise. It also sets the name text and its quality material.
    /// </summary>
    private void UpdateItem() {
      CardInfo cardInfo = data as CardInfo;

      if (itemControl == null) {
        itemControl = Control.Clone(itemPrefab);
        itemControl.SetParent(itemContent);
      }
      itemControl.mode = ItemControl.Mode.Regular;
      itemControl.style = ItemControl.Style.Regular;

      if (itemChestControl == null) {
        itemChestControl = Control.Clone(itemChestPrefab, false);
        itemChestControl.SetParent(itemContent);
      }

      itemControl.data = null;
      itemChestControl.data = null;

      if (cardInfo.data is InventoryItem) {
        InventoryItem item = cardInfo.data as InventoryItem;
        // A quality prefix is added only when the lowest quality held is above zero.
        string qualityName = item.MinQuality > 0 ? Game.instance.data.GetText("item_quality_" + inventoryItem.MinQuality) + " " : string.Empty;
        if (!string.IsNullOrEmpty(qualityName)) qualityName = string.Format("{0} ", qualityName);
        itemName.text = string.Format("{0}{1}", Utils.FormatTitle(qualityName), Utils.FormatTitle(inventoryItem.itemData.name));

        if (inventoryItem.itemData.type != "ch") {
          itemControl.quality = item.MinQuality > 0 ? Convert.ToInt32(item.MinQuality.value) : 0;
          itemControl.data = item;
        } else {
          itemChestControl.data = inventoryItem.Uid;
        }

        // Only InventoryItem and proxy payloads rename the GameObject.
        name = GetCardName();
      } else if (cardInfo.data is InventoryItemProxy) {
        string qualityName = inventoryItemProxy.Quality > 0 ? Game.instance.data.GetText("item_quality_" + inventoryItemProxy.Quality) + " " : string.Empty;
        if (!string.IsNullOrEmpty(qualityName)) qualityName = string.Format("{0} ", qualityName);
        itemName.text = string.Format("{0}{1}", Utils.FormatTitle(qualityName), Utils.FormatTitle(inventoryItem.itemData.name));

        if (inventoryItem.itemData.type != "ch") {
          itemControl.data = cardInfo.data;
        } else {
          itemChestControl.data = inventoryItem.Uid;
        }

        name = GetCardName();
      } else if (cardInfo.data is ItemData && mode == InventoryControl.Mode.TradeRequest) {
        itemName.text = Utils.FormatTitle(itemData.name);

        if (itemData.type != "ch") {
          itemControl.data = cardInfo.data;
        } else {
          itemChestControl.data = (cardInfo.data as ItemData).uid;
        }
      } else if (cardInfo.data is ItemData && toUnlock) {
        itemName.text = Utils.FormatTitle(itemData.name);
        // Shown as a recipe in the desaturated style, marking it as the next unlock.
        itemControl.mode = ItemControl.Mode.Recipe;
        itemControl.style = ItemControl.Style.Desaturate;
        if (itemData.type != "ch") {
          itemControl.data = cardInfo.data;
        } else {
          itemChestControl.data = (cardInfo.data as ItemData).uid;
        }
      } else {
        itemName.text = string.Empty;
      }

      // A proxy uses its own quality; every other payload uses whatever quality itemControl holds.
      int quality = cardInfo.data is InventoryItemProxy ? (cardInfo.data as InventoryItemProxy).Quality : itemControl.quality;
      itemName.fontSharedMaterial = qualitiesNameMaterials[quality];
    }

    /// <summary>
    /// Hides every unlock widget first. Then, for a craftable item in Inventory or Craft mode whose
    /// type is neither "si" nor "ch", it shows either the mastered label at level 5 or above, or
    /// progress toward the next level.
    /// </summary>
    private void UpdateProgressBar() {
      if (unlockControl == null) {
        unlockControl = Control.Clone(unlockPrefab);
        unlockControl.SetParent(simpleUnlockContent);
      }

      simpleUnlockContent.gameObject.SetActive(false);
      unlockContent.gameObject.SetActive(false);
      masteredText.gameObject.SetActive(false);
      unlockProgress.gameObject.SetActive(false);

      unlockProgressText.text = string.Empty;

      if (mode == InventoryControl.Mode.Inventory || mode == InventoryControl.Mode.Craft) {
        if (inventoryItem != null && inventoryItem.CanCraft && inventoryItem.itemData.type != "si" && inventoryItem.itemData.type != "ch") {
          unlockContent.gameObject.SetActive(true);

          if (inventoryItem.Level >= 5) {
            masteredText.gameObject.SetActive(true);
            masteredText.text = Game.instance.text.GetText("mastered", true);
          } else {
            unlockProgress.gameObject.SetActive(true);

            long level = inventoryItem.Level + 1;

            ItemUnlockData unlock = Game.instance.data.FindItemUnlock(inventoryItem.Uid, level);

            // Progress is measured from the previous level's threshold. For example, at level 2,
            // with unlock 2 requiring 30 crafts, unlock 3 requiring 60 and 42 crafted, the text
            // reads "12/30" and the slider runs from 30 to 60 with a value of 42.
            long previousRequired = level > 1 ? Game.instance.data.FindItemUnlock(inventoryItem.Uid, level - 1).required : 0;

            unlockProgressText.text = string.Format("{0}/{1}", inventoryItem.Crafted - previousRequired, unlock.required - previousRequired);
            unlockProgress.minValue = level == 1 ? 0 : previousRequired;
            unlockProgress.maxValue = unlock.required;
            unlockProgress.value = inventoryItem.Crafted;

            simpleUnlockContent.gameObject.SetActive(true);
            // The simple unlock control shows the reward of the next level.
            unlockControl.data = new InventoryItemUnlockControl.UnlockInfo(inventoryItem.Level + 1, inventoryItem);
          }
        }
			}
    }

    /// <summary>
    /// Shows "New!" on new items in Craft mode. If a user slot already holds the item's uid, the
    /// item's new flag is cleared for good, so the label does not return.
    /// </summary>
    private void UpdateNotification() {
      if (mode == InventoryControl.Mode.Craft && inventoryItem != null && inventoryItem.IsNew) {
        foreach (Slot slot in Game.instance.user.Slots) {
          if (inventoryItem.Uid == slot.Uid) {
            inventoryItem.IsNew = false;
            break;
          }
        }
        if (inventoryItem.IsNew) {
          notificationText.text = string.Format("{0}!", Utils.FormatTitle(Game.instance.text.GetText("new", true)));
        } else {
          notificationText.text = string.Empty;
        }
      } else {
        notificationText.text = string.Empty;
      }
    }

    /// <summary>
    /// The order matters: UpdateInfoPanel must run first, because it sets toUnlock for UpdateItem
    /// and _energyCost for UpdateInventory, and UpdateInventory must run after it to override the
    /// panel state for chests.
    /// </summary>
    protected override void OnUpdateUI() {
      if (data != null) {
        toUnlock = false;

        UpdateInfoPanel();
        UpdateItem();
        UpdateProgressBar();
        UpdateInventory();
        UpdateNotification();
      }
    }
	}
}
