/*
 * Drives one slot of a party-selection panel. The slot shows one of three things: a locked
 * placeholder, an empty add button, or the chosen hero with card art, level, an XP preview, a
 * required quest item and a power score. Its context comes from the QuestInfo held in the
 * inherited data. It runs in adventure mode when adventureData is set and in quest mode when
 * questData is set. Start subscribes to floor, quester-list and leader changes, and each of them
 * calls the inherited UpdateUI. The hero property keeps questInfo.questers in step with the slot,
 * and the card art loads asynchronously through LoadBody and OnLoadBody.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Bellanor;
using System.Reflection;
using System.Linq;
using TMPro;
namespace Bellanor
{
    /// <summary>
    /// One instance exists per party position, picked by questerIndex, and all instances share the
    /// same QuestInfo and its questers list.
    /// </summary>
    public class QuesterControl : ObjectControl
    {
        [Header("Locked")]
        public RectTransform lockedSection;
        /// <summary>
        /// Shows the companion level needed to open the first locked slot. Start clears it, and
        /// UpdateAdventure fills it only when that level is above zero.
        /// </summary>
        public TextMeshProUGUI leaderLevelUnlockText;

        [Header("Hero")]
        public ButtonController heroSelectionButton;
        public ButtonController heroCardButton;
        public TextMeshProUGUI addHeroText;
        public RectTransform heroSection;
        public ButtonController heroRemoveButton;
        public RectTransform heroPrefabHolder;

        [Header("Quest Item")]
        public RectTransform questContent;
        public Button questButton;
        public TextMeshProUGUI questItemName;
        /// <summary>
        /// UpdateQuestItem indexes this array directly with the required rarity, so it needs an
        /// entry for every rarity a quest can require.
        /// </summary>
        public Material[] qualities;
        public RectTransform questItemContent;
        public ItemControl itemPrefab;

        /// <summary>
        /// Created lazily the first time a required item is shown, then reused by later refreshes
        /// instead of being cloned again.
        /// </summary>
        private ItemControl itemControl;
        
        [Header("Name")]
        public TextMeshPro heroName;

        [Header("Level")]
        public Slider heroCurrentLevel;
        public Slider heroNextLevel;
        public TextMeshProUGUI heroMaxLevelText;
        public Image levelProgressFill;
        public TextMeshProUGUI heroLevelText;

        [Header("Status")]
        public RectTransform heroStatusContent;
        public TextMeshProUGUI heroStatusText;
        public ButtonController statusButton;
        public Image itemStatus;
        public Sprite itemBroken;
        public Sprite itemOk;
        public Material boostedScoreMaterial;
        public Material unboostedScoreMaterial;
        public ConfirmPopupControl confirmPopupPrefab;

        /// <summary>
        /// Index 0 is the party leader. In quest mode the index is also appended to "companion" to
        /// find the questData field that holds this slot's hero uid.
        /// </summary>
        public int questerIndex { get; set; }

        /// <summary>
        /// The inherited data is expected to be a QuestInfo. If it is not, the cast yields null and
        /// the accessors below throw on first use.
        /// </summary>
        private QuestInfo questInfo { get { return data as QuestInfo;} }
        private Quest quest { get { return questInfo.quest; } }
        private AdventureData adventureData { get { return questInfo.adventureData; } }
        private QuestData questData { get { return questInfo.questData; } }
        private bool isLeader {get { return questerIndex == 0; }}
        /// <summary>
        /// In adventure mode, the leader's maximumQuestCompanions sets how many slots are open. For
        /// example, with a maximum of 2, slots 1 and 2 are open and slots 3 to 5 are locked. A slot
        /// is also locked while no leader has been chosen.
        /// </summary>
        public bool isLocked {
            get {
                if (isLeader) {
                    return false;
                }
                else if (adventureData != null) {
                    if (questInfo.questers.Count > 0) {
                        return questerIndex > questInfo.questers[0].maximumQuestCompanions;
                    }
                    else {
                        return true;
                    }
                }
                else if (questData != null) {
                    if (questerIndex == 0) {
                        return false;
                    }

                    // Quest mode reads a public field such as companion2 by reflection. The slot
                    // counts as locked when that field does not exist or holds a null or empty
                    // string.
                    FieldInfo field = questData.GetType().GetField("companion" + questerIndex);
                    return field != null ? String.IsNullOrEmpty(field.GetValue(questData) as string) : true; 
                }

                return true;
            }
        }

        /// <summary>
        /// These hold the asynchronous card-art load and, when the art is shown desaturated, the
        /// renderer that carries the desaturation component, so UpdateQuest can remove it later.
        /// </summary>
        LoadingReference _bodyReference;
        MeshRenderer _bodyMeshRenderer;
        bool _saturateBody;
        
        public Customer hero {
            get {
                // In quest mode the hero is resolved lazily from the uid stored in questData, and
                // it is appended to questers on the first successful lookup. Later reads return
                // the cached _hero without touching the list again.
                if (_hero == null && questData != null) {
                    if (questerIndex == 0) {
                        _hero = Game.instance.user.FindCustomerByUid(questData.hero);
                    }
                    else {
                        FieldInfo field = questData.GetType().GetField("companion" + questerIndex);
                        _hero = Game.instance.user.FindCustomerByUid(field != null ? field.GetValue(questData) as string : String.Empty);
                    }
                    if (_hero != null) {
                        questInfo.questers.Add(_hero);
                    }
                }
                return _hero;
            }
            // The comparison calls the getter, so a quest-mode hero not yet resolved is looked up
            // before the change is applied. Going from an empty slot appends the new hero to
            // questers. Clearing a filled slot removes the old hero from questers.
            set {
                if (hero != value) {
                    Customer old = _hero;
                    _hero = value;
                    if (old != null) {
                        questInfo.questers.Remove(old);
                    }
                    else {
                        questInfo.questers.Add(_hero);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false as soon as any entry in quest.Status has alive set to false. It returns
        /// true when there is no quest or no status entries.
        /// </summary>
        bool isPartyAlive
        {
            get{
                if(quest != null){
                    foreach (HeroStatus heroStatus in quest.Status)
                    {
                        if (heroStatus.alive == false)
                            return false;
                    }
                }
                return true;
            }
        }

        Customer _hero;
        bool hasBeenInitialized = false;

        /// <summary>
        /// hasBeenInitialized is set before the first UpdateUI call, so UpdateAdventure may hide
        /// surplus locked slots from this point on. The locked section and texts are reset first so
        /// prefab content does not flash. The quest-item button is wired only in quest mode,
        /// matching the conditional removal in OnDestroy.
        /// </summary>
        protected override void Start () {
            base.Start ();
            hasBeenInitialized = true;
            lockedSection.gameObject.SetActive(false);
            heroName.text               = string.Empty;
            leaderLevelUnlockText.text  = string.Empty;

            questInfo.floor.onChange                += OnAdventureFloorChange;
            questInfo.questers.onChange             += OnQuesterChange;
            questInfo.questers.onChildChange        += OnQuestersChildChange;
            questInfo.onQuestLeaderChange           += OnQuestLeaderChange;
            heroSelectionButton.onClick.AddListener(OnSelectHero);
            heroCardButton.onClick.AddListener(OnDetail);
            heroRemoveButton.onClick.AddListener(OnRemoveHero);
            statusButton.onClick.AddListener(OnDetail);

            if (questData != null) {
                questButton.onClick.AddListener(OnQuestItem);
            }

            UpdateUI();
        }

        /// <summary>
        /// UnloadBody runs first so that a card load still in flight cannot call OnLoadBody and
        /// parent art under a destroyed holder.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            UnloadBody();
            questInfo.floor.onChange                -= OnAdventureFloorChange;
            questInfo.questers.onChange             -= OnQuesterChange;
            questInfo.questers.onChildChange        -= OnQuestersChildChange;
            questInfo.onQuestLeaderChange           -= OnQuestLeaderChange;
            heroSelectionButton.onClick.RemoveListener(OnSelectHero);
            heroRemoveButton.onClick.RemoveListener(OnRemoveHero);
            statusButton.onClick.RemoveListener(OnDetail);

            if (questData != null) {
                questButton.onClick.RemoveListener(OnQuestItem);
            }
        }

        /// <summary>
        /// The object is reactivated first because UpdateAdventure and UpdateQuest may hide it, and
        /// a hidden slot must be able to come back when the party changes. UpdateCommon runs after
        /// the mode-specific update so it sees the hero that update resolved.
        /// </summary>
        protected override void OnUpdateUI() {
            gameObject.SetActive(true);
            if (adventureData != null) {
                UpdateAdventure();
            }
            else if (questData != null) {
                UpdateQuest();
            }
            UpdateCommon();

            // While a forced hero selection is pending, only the slot whose floor reward uid
            // equals ForceSelectQuestReward stays selectable. This path reads adventureData.uid,
            // so it assumes adventure mode.
            if (Game.instance.user.ForceSelectHero != null) {
                AdventureRewardData rewardData = Game.instance.data.FindAdventureRewardData(adventureData.uid, questInfo.floor);
                var arewarduid = rewardData.uid;
                if (arewarduid == Game.instance.user.ForceSelectQuestReward) {
                    heroSelectionButton.interactable = true;   
                }
                else {
                    heroSelectionButton.interactable = false;   
                }
            }
        }

        void OnQuesterChange(object sender, CallbackArg e) {
            UpdateUI();
        }

        void OnQuestersChildChange(object sender, CallbackArg e) {
            UpdateUI();
        }

        void OnAdventureFloorChange(object sender, CallbackArg e) {
            UpdateUI();
        }

        /// <summary>
        /// Heroes already in questers are excluded by uid, so one hero cannot fill two slots. The
        /// subscription made here is removed in OnHeroSelected.
        /// </summary>
        void OnSelectHero() {
            ViewHeroes viewHeroes = Game.instance.views.ViewCreate<ViewHeroes>();
            viewHeroes.onHeroSelected += OnHeroSelected;
            viewHeroes.excludedHeroes = questInfo.questers.Select(x => x.Uid.value).ToList();
            viewHeroes.contextObject = adventureData;
            viewHeroes.ViewShow();
        }

        /// <summary>
        /// The handler unsubscribes before closing the view so that later selections in another
        /// view instance do not reach this slot. Assigning through the property updates questers.
        /// </summary>
        void OnHeroSelected(HeroCardControl.CardInfo cardInfo) {
            Customer hero = cardInfo.data as Customer;
            Game.instance.soundManager.PlaySound(eSoundId.eSFX_TavernHeroSelect);
            ViewHeroes viewHeroes = Game.instance.views.GetView<ViewHeroes>();
            viewHeroes.onHeroSelected -= OnHeroSelected;
            viewHeroes.ViewClose();
            this.hero = hero;
        }

        /// <summary>
        /// In quest mode this button never clears a filled slot. A locked hero gets an error
        /// message, a hero whose next quest time has passed only triggers a refresh, and any other
        /// hero opens the detail view.
        /// </summary>
        void OnRemoveHero() {
            
            if (questData != null) {
                if (hero !=null && hero.isLocked) {
                    Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("hero_not_unlocked"), InfoPanel.MessageType.Error);
                    return;
                }
                if (hero != null && hero.QuestAt >= 0 && (DateTime)hero.LocalNextQuestAt <= DateTime.Now ) {
                    UpdateUI();
                    return;
                }
                if (hero != null) {
                    OnDetail();
                    return;
                }
            }
            
            // Firing the leader change makes every slot subscribed in Start clear its own hero, so
            // removing the leader empties the whole party.
            if (isLeader) {
                Utils.Fire(questInfo.onQuestLeaderChange);
            }
            hero = null;
        }

        void OnDetail() {
            if (hero != null && !hero.isLocked) {
                Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
                ViewDetail viewDetail = Game.instance.views.ViewCreate<ViewDetail>();
                viewDetail.hero = hero;
                viewDetail.ViewShow();
            }
        }

        void OnQuestLeaderChange() {
            hero = null;
        }

        /// <summary>
        /// The required item is the uid and rarity pair from GetRequiredItem. If the hero lacks it,
        /// one matching copy is looked up in the inventory and equipped. When that slot type is
        /// already occupied, it is unequipped first, with a confirmation popup if the equipped gear
        /// there is broken. When no copy is in stock, a not-in-stock warning names the item.
        /// </summary>
        void OnQuestItem() {
             KeyValuePair<string, long> kv = hero.GetRequiredItem(questData);
            if (questData != null && !hero.HasRequiredItem(kv.Key, kv.Value)) {
                if (hero.isLocked) {return;}
                InventoryItemProxy item = Game.instance.user.FindInventoryItemProxy(kv.Key, kv.Value, 1);
                if (item != null && item.Quantity > 0) {
                    // The item's type is reduced to the slot code that UnequipHero expects, for
                    // example any type starting with 'h' maps to "ht".
                    var itemTypeToUnequip = GetUnequipType(item.InventoryItem.itemData.type);

                    if (hero.HasEquipedType(itemTypeToUnequip))
                    {
                        if (hero.HasBrokenEquipmentByType(itemTypeToUnequip)){
                            ConfirmPopupControl control = Control.Clone(confirmPopupPrefab);
                            control.Init(Game.instance.text.GetText("broken_items_top"),
                                Game.instance.text.GetText("broken_item_confirmation_middle"),
                                Game.instance.text.GetText("confirm"),
                            result =>
                            {
                                if (result == ConfirmPopupControl.DialogResult.Confirm)
                                {
                                    // The unequip command is sent before the equip command so the
                                    // slot is free when the new item arrives.
                                    Game.instance.ServerSend("command", "UnequipHero", "hero", hero.Uid, "equip", itemTypeToUnequip);
                                    Game.instance.ServerSend("command", "EquipHero", "hero", hero.Uid, "item", item.Uid, "quality", item.Quality);
                                    Game.instance.soundManager.PlaySound(eSoundId.eSFX_CharacterEquip);
                                }
                            }, null);
                            WindowManager.instance.SetPopupWindow(control);
                        }
                        else{
                            Game.instance.ServerSend("command", "UnequipHero", "hero", hero.Uid, "equip", itemTypeToUnequip);
                            Game.instance.ServerSend("command", "EquipHero", "hero", hero.Uid, "item", item.Uid, "quality", item.Quality);
                            Game.instance.soundManager.PlaySound(eSoundId.eSFX_CharacterEquip);
                        }
                    }
                    else{
                        Game.instance.ServerSend("command", "EquipHero", "hero", hero.Uid, "item", item.Uid, "quality", item.Quality);
                        Game.instance.soundManager.PlaySound(eSoundId.eSFX_CharacterEquip);
                    }
                }
                else {
                // No copy is in stock, so the item name is built from its data and the required
                // rarity for the warning text.
                ItemData itemData = Game.instance.data.FindItem(kv.Key);
                string itemName = InventoryItem.GetItemName(itemData, kv.Value);
                Game.instance.infoPanel.GetComponent<InfoPanel>().PushMessage(string.Format(Game.instance.text.GetText("warning_not_in_stock"), itemName), InfoPanel.MessageType.Error);
                }
            }
        }

        void UpdateAdventure(){
             // Only the first locked slot, at index maximumQuestCompanions + 1, shows the unlock
             // level. For example, a leader allowing 2 companions makes slot 3 show
             // companion3Level, and slots 4 and 5 are hidden once Start has run.
             if (isLocked) {
                if(questInfo.questers.Count > 0 && questInfo.questers[0].maximumQuestCompanions == questerIndex - 1 ){
                    lockedSection.gameObject.SetActive(true);
                    int companionLevel = 0;
                    switch (questerIndex){
                        case 1:
                            companionLevel = Game.instance.data.Constants.companion1Level;
                            break;
                        case 2:
                            companionLevel = Game.instance.data.Constants.companion2Level;
                            break;
                        case 3:
                            companionLevel = Game.instance.data.Constants.companion3Level;
                            break;
                        case 4:
                            companionLevel = Game.instance.data.Constants.companion4Level;
                            break;
                        case 5:
                            companionLevel = Game.instance.data.Constants.companion5Level;
                            // Slot 5 is hidden when its unlock level is above the maximum hero
                            // level, since no leader can reach it.
                            if(companionLevel > Game.instance.data.Constants.maximumHeroLevel){
                                gameObject.SetActive(false);
                            }
                            break;
                    }
                    if(companionLevel > 0){
                        leaderLevelUnlockText.text  = companionLevel.ToString();
                    }
                }
                else if(hasBeenInitialized) {
                    gameObject.SetActive(false);
                }
                heroSection.gameObject.SetActive(false);
                heroSelectionButton.gameObject.SetActive(false);
                heroName.text = string.Empty;
                Utils.DestroyChildren(heroPrefabHolder);
            }
            else {
                lockedSection.gameObject.SetActive(false);
                if (hero != null) {
                    heroSelectionButton.gameObject.SetActive(false);
                    heroSection.gameObject.SetActive(true);
                    // LoadBody returns early when the same asset is already loaded or loading, so
                    // repeated refreshes do not reload the card.
                    LoadBody(hero.data.miniAsset + "Card", false);
                    heroName.text = hero.data.name;
                    heroLevelText.text = hero.Level.ToString();
                    UpdateAdventureXP();
                }
                else {
                    UnloadBody();
                    Utils.DestroyChildren(heroPrefabHolder);
                    heroSelectionButton.gameObject.SetActive(true);
                    addHeroText.text = isLeader ? Game.instance.text.GetText("add_leader") : Game.instance.text.GetText("add_hero");
                    heroSection.gameObject.SetActive(false);
                    heroName.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Two sliders share the same range: one shows current XP and the other previews XP after
        /// this floor's reward. For example, with nextLevelXp 1000, Xp 400 and a reward of 250, the
        /// bars read 400/1000 and 650/1000. At max level the current bar is forced full with the
        /// gray fill.
        /// </summary>
        void UpdateAdventureXP() {
            heroMaxLevelText.gameObject.SetActive(false);
            if (hero != null) {
                if (hero.Level >= hero.maxLevel) {
                    heroMaxLevelText.gameObject.SetActive(true);
                    heroMaxLevelText.text = Game.instance.text.GetText("max_level");
                    levelProgressFill.sprite = Game.instance.assets.GetTexture("meter_gray");
                    heroCurrentLevel.minValue = 0;
                    heroCurrentLevel.maxValue = 1;
                    heroCurrentLevel.value = 1;
                    return;
                }
                heroCurrentLevel.minValue = 0;
                heroCurrentLevel.maxValue = hero.nextLevelXp;
                heroCurrentLevel.value = hero.Xp;
                levelProgressFill.sprite = Game.instance.assets.GetTexture("meter_green_fill");
                
                heroNextLevel.minValue = 0;
                heroNextLevel.maxValue = hero.nextLevelXp;
                long xp = Quest.GetAdventureXp(adventureData, questInfo.floor);
                heroNextLevel.value = hero.Xp + xp;
			}
        }

        /// <summary>
        /// The card art is requested only when the holder is empty and no load exists. It is
        /// desaturated when the hero is locked, cannot quest (QuestAt below zero) or is still
        /// waiting for LocalNextQuestAt. A later refresh removes the desaturation component once
        /// all three conditions clear.
        /// </summary>
        void UpdateQuest(){
            if (hero != null) {
                heroSelectionButton.gameObject.SetActive(false);
                heroSection.gameObject.SetActive(true);
                if (heroPrefabHolder.childCount == 0 && _bodyReference == null) {
                    LoadBody(hero.data.miniAsset + "Card", hero.isLocked || hero.QuestAt < 0 || (DateTime)hero.LocalNextQuestAt > DateTime.Now);
                }else if( _bodyReference != null && _saturateBody && hero.isLocked == false && hero.QuestAt >= 0 && (DateTime)hero.LocalNextQuestAt <= DateTime.Now) {
                    _saturateBody = false;
                    Game.Destroy(_bodyMeshRenderer.GetComponent<SpineSaturateMaterialChanger>());
                }
                heroName.text = hero.data.name;
                heroLevelText.text = hero.Level.ToString();
                UpdateQuestXP();
                UpdateQuestItem();
            }
            else {
                // A quest-mode slot with no hero has nothing to show, so it is hidden entirely
                // rather than offering an add button.
                UnloadBody();
                Utils.DestroyChildren(heroPrefabHolder);
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Works like UpdateAdventureXP, but the preview uses the quest's XP reward, and the fill
        /// sprite is not swapped at max level.
        /// </summary>
        void UpdateQuestXP() {
            heroMaxLevelText.gameObject.SetActive(false);
            if (hero.Level >= hero.maxLevel) {
                heroMaxLevelText.gameObject.SetActive(true);
                heroMaxLevelText.text = Game.instance.text.GetText("max_level");
                heroCurrentLevel.minValue = 0;
                heroCurrentLevel.maxValue = 1;
                heroCurrentLevel.value = 1;
                return;
            }
            heroCurrentLevel.minValue = 0;
            heroCurrentLevel.maxValue = hero.nextLevelXp;
            heroCurrentLevel.value = hero.Xp;
            
            heroNextLevel.minValue = 0;
            heroNextLevel.maxValue = hero.nextLevelXp;
            float xp = Quest.GetQuestXp(questData);
            heroNextLevel.value = hero.Xp + xp;
        }

        void UpdateQuestItem() {
            // Only the item uid and required rarity are used, and an empty uid means the quest
            // requires nothing.
            KeyValuePair<string, long> kv = hero.GetRequiredItem(questData);
            // The key is the required item's uid; its value is the required rarity.
            string itemUid = kv.Key;
            long rarity = kv.Value;
            if (!string.IsNullOrEmpty(itemUid)) {
                if (!hero.HasRequiredItem(itemUid, rarity)) {
                    if (Game.instance.data.Items.ContainsKey(itemUid)) {
                        questContent.gameObject.SetActive(true);
                        InventoryItemProxy item = Game.instance.user.FindInventoryItemProxy(itemUid, rarity, 1);
                        // A full white tint marks an item the player can equip from stock. A
                        // translucent red tint marks one they do not own.
                        if (item != null && item.Quantity > 0) { 
                           questContent.GetComponent<Image>().color = new Color(1f,1f,1f,1f);
                        }
                        else {
                            questContent.GetComponent<Image>().color = new Color(1f, 0.1f, 0.1f, 0.75f);
                        }
                        if (itemControl == null) {
                            itemControl = Control.Clone(itemPrefab);
                            itemControl.SetParent(questItemContent);
                        }
                        itemControl.gameObject.SetActive(true);
                        itemControl.quality = (int) rarity;
                        ItemData itemData = Game.instance.data.FindItem(itemUid);
                        // The quality label is prefixed only when rarity is above zero, so rarity
                        // 0 gives just the item name with a leading space before FormatTitle.
                        questItemName.text = Utils.FormatTitle(String.Format("{0} {1}", rarity > 0 ? Game.instance.text.GetText("item_quality_" + rarity) : string.Empty, itemData.name));
         
                        questItemName.fontSharedMaterial = qualities[rarity];
                        itemControl.data = itemData;
                    }
                }
                else {
                    questContent.gameObject.SetActive(false);
                }
            }
            else {
                questContent.gameObject.SetActive(false);
            }
        }

        void UpdateCommon() {
            // The remove button appears only in adventure mode with a hero, because OnRemoveHero
            // does not clear quest-mode slots.
            heroRemoveButton.gameObject.SetActive(adventureData != null && hero != null);
            heroStatusContent.gameObject.SetActive(hero != null ? true : false);
            if (hero != null) {
                itemStatus.sprite = hero.HasBrokenItems ? itemBroken : itemOk;
                // SingleOrDefault throws if compiledPowers lists the same hero uid more than once.
                Customer.Powers power = questInfo.compiledPowers.heroes.SingleOrDefault(x => x.heroUid == hero.Uid);
                Customer.HeroPowerInfo heroPowers = hero.GetHeroPowerInfo(power);
                // Each other party member adds party_survival to the multiplier. For example, a
                // power of 1000 with party_survival 0.1 and 3 questers gives 1000 × (1 + 0.1 × 2)
                // = 1200. The result is rounded before the cast to long for formatting.
                double boostedPower = heroPowers.power * (1 + power.party_survival * (questInfo.questers.Count - 1));
                boostedPower = Utils.RealRound(boostedPower);
                heroStatusText.text = Utils.FormatNumber((long) boostedPower);
                // The boosted font material signals that some boost contributed to the shown
                // power.
                if (heroPowers.boostPower > 0) {
                    heroStatusText.fontSharedMaterial = boostedScoreMaterial;
                }
                else {
                    heroStatusText.fontSharedMaterial = unboostedScoreMaterial;
                }
            }
        }
        /// <summary>
        /// A request for the asset already referenced is ignored, including its saturate flag,
        /// while a different name unloads the old reference first. The result arrives later in
        /// OnLoadBody, which reads _saturateBody, so the flag is set before the load starts.
        /// </summary>
        void LoadBody(string name, bool saturate) {
            if (_bodyReference != null) {
                if (_bodyReference.name != name) {
                    UnloadBody();
                }
                else {
                    return;
                }
            }
            _saturateBody = saturate;
            _bodyReference = new LoadingReference();
            _bodyReference.OnAsyncResult += OnLoadBody;
            _bodyReference.LoadAsync(name, typeof(GameObject));
        }

        /// <summary>
        /// The handler detaches itself first so each reference instantiates at most once. The
        /// instance is parented without keeping its world position and scaled to 0.8 on x and y,
        /// and the two-argument Vector3 sets z to 0.
        /// </summary>
        void OnLoadBody(LoadResult result) {
            _bodyReference.OnAsyncResult -= OnLoadBody;
            if (result == LoadResult.Success) {
                GameObject bodyObject = _bodyReference.Instanciate<GameObject>();
                if (bodyObject != null) {
                    bodyObject.transform.SetParent(heroPrefabHolder.transform, false);
                    bodyObject.transform.localScale = new Vector3(0.8f, 0.8f);
                    // The desaturation component goes on the first MeshRenderer found under the
                    // instance. That renderer is remembered so UpdateQuest can remove the
                    // component later.
                    if (_saturateBody) {
                        _bodyMeshRenderer = bodyObject.GetComponentInChildren<MeshRenderer>();
                        if (_bodyMeshRenderer != null) {
                            _bodyMeshRenderer.gameObject.AddComponent<SpineSaturateMaterialChanger>();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribing before Unload stops a late load result from instantiating art. Clearing
        /// the reference lets LoadBody and UpdateQuest start a fresh load. Objects already
        /// instantiated under heroPrefabHolder are left in place, and callers remove them with
        /// DestroyChildren.
        /// </summary>
        void UnloadBody() {
            if (_bodyReference != null) {
                _bodyReference.OnAsyncResult -= OnLoadBody;
                _bodyReference.Unload();
                _bodyReference = null;
            }
        }
        
        /// <summary>
        /// Maps the first character of an item type to the equip slot code sent with UnequipHero.
        /// Both 's' and 'u' map to "us", and any other first character returns null. An empty type
        /// string throws on type[0].
        /// </summary>
        string GetUnequipType(string type)
        {
            switch (type[0])
            {
                case 'w':
                    return "wp";
                case 'a':
                    return "bd";
                case 'h':
                    return "ht";
                case 'g':
                    return "gv";
                case 'b':
                    return "bt";
                case 's':
                case 'u':
                    return "us";
                case 'x':
                    return "jw";
            }
            
            return null;
        }
                
    }
}
