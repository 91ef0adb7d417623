/*
 * Holds one player's state as a network object and derives gameplay answers from it. Fields marked
 * with an alias attribute hold resources, collections and sub-objects. Init hooks change handlers
 * on PredictedCount, Inventory and Modules, builds the inventory proxies, computes InventoryCount
 * and ModulesCount, starts slots, fusions, the module-upgrade slot, the roulette, the city and
 * several game managers, and subscribes to consumed purchases; Shutdown undoes those subscriptions
 * and shutdowns. After Init, inventory edits resync the proxy list and index and recount storage,
 * and module edits refresh the cached module count. The many Can... methods gate features by
 * comparing Level with tutorial data, tutorial flags, skip state and the Force flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bellanor
{
    [NetworkObjectMetaData]
    public class User : NetworkObject
    {
        /// <summary>
        /// One proxy per (inventory item, quality) pair; it holds the same objects as
        /// InventoryProxyIndex, and SynchronizeInventoryProxy adds to both together so the two stay
        /// in step.
        /// </summary>
        public List<InventoryItemProxy> InventoryProxy = new List<InventoryItemProxy>();
        /// <summary>
        /// Keyed by (item uid, quality) so FindInventoryItemProxyByUid and FindInventoryItemProxy
        /// can look proxies up directly instead of scanning InventoryProxy.
        /// </summary>
        public Dictionary<KeyValuePair<string, long>, InventoryItemProxy> InventoryProxyIndex = new Dictionary<KeyValuePair<string, long>, InventoryItemProxy>();

        /// <summary>
        /// Slot-kind names compared in GetNextAutoSlotPrice; the fusion kind is compared there as
        /// the literal "fusions".
        /// </summary>
        public static readonly string UNLOCK_SLOT_CRAFT = "slots";
        public static readonly string UNLOCK_SLOT_EMPLOYEE = "employees";
        public static readonly string UNLOCK_SLOT_QUEST = "quests";
        public static readonly string UNLOCK_SLOT_TRADE = "trades";

        /// <summary>
        /// Local clock reading taken at the end of Init; TimePlayed measures the current session
        /// from it.
        /// </summary>
        DateTime _loginLocalTime;
        /// <summary>
        /// Init asserts this is false and sets it; Shutdown does nothing unless it is true, so a
        /// second Shutdown has no effect.
        /// </summary>
        bool _initialized;

        // common
        public City City;

        [NetworkObjectAttributeAlias("id")]
        public string Id;

        [NetworkObjectAttributeAlias("name")]
        public string Name;

        [NetworkObjectAttributeAlias("playername")]
        public Field<string> PlayerName;

        [NetworkObjectAttributeAlias("facebookId")]
        public string FacebookId;

        [NetworkObjectAttributeAlias("secondsSinceCreation")]
        public FieldTime Created;

        public string SecretKey;

        //resources
        [NetworkObjectAttributeAlias("gold")]
        public Field<long> Gold;

        [NetworkObjectAttributeAlias("gems")]
        public Field<long> Gems;

        [NetworkObjectAttributeAlias("level")]
        public Field<long> Level;

        [NetworkObjectAttributeAlias("xp")]
        public Field<long> Xp;

        [NetworkObjectAttributeAlias("tutInv")]
        public Field<long> TutorialInvest;

        [NetworkObjectAttributeAlias("sLevel")]
        public Field<long> ShopLevel;

        [NetworkObjectAttributeAlias("bGems")]
        public Field<bool> HasBoughtGems;

        // inventory (gems and gold now stored in resources)
        [NetworkObjectAttributeAlias("modifier")]
        public Field<Dictionary<string, object>> Modifier; // modifier to player's attr (discipline)

        // items
        [NetworkObjectAttributeAlias("inventory")]
        public FieldList<InventoryItem> Inventory;

        // slots
        [NetworkObjectAttributeAlias("slots")]
        public FieldList<Slot> Slots;

        // Customers
        [NetworkObjectAttributeAlias("customers")]
        public FieldList<Customer> Customers;

        // Visitors
        [NetworkObjectAttributeAlias("visitors")]
        public FieldList<Visitor> Visitors;

        // Resources
        [NetworkObjectAttributeAlias("resources")]
        public FieldList<Resource> Resources;

        // Modules
        [NetworkObjectAttributeAlias("modules")]
        public FieldList<Module> Modules;

        // Workers
        [NetworkObjectAttributeAlias("workers")]
        public FieldList<Worker> Workers;

        // Employees
        [NetworkObjectAttributeAlias("employees")]
        public FieldList<Employee> Employees;

        // Quests
        [NetworkObjectAttributeAlias("quests")]
        public FieldList<Quest> Quests;

        // Trades
        [NetworkObjectAttributeAlias("trades")]
        public FieldList<Trade> Trades;

        // Achievements
        [NetworkObjectAttributeAlias("achievements")]
        public FieldList<Achievement> Achievements;

        // tavern Patron
        [NetworkObjectAttributeAlias("tavernPatrons")]
        public FieldList<TavernPatron> tavernPatrons;

        // Roulette
        [NetworkObjectAttributeAlias("roulette")]
        public Roulette Roulette;

        // Flags
        [NetworkObjectAttributeAlias("flags")]
        public Flags Flags;

        // Tutorials
        [NetworkObjectAttributeAlias("tutorials")]
        public Tutorials Tutorials;

        // Shopkeeper
        [NetworkObjectAttributeAlias("shopkeeper")]
        public Shopkeeper Shopkeeper;

        // Achievements Counter
        [NetworkObjectAttributeAlias("achStats")]
        public AchievementStats AchievementStats;

        // Temporary Powers
        [NetworkObjectAttributeAlias("tempPwrs")]
        public TemporaryPowers TemporaryPowers;

        // Energy
        [NetworkObjectAttributeAlias("energy")]
        public Field<long> Energy;

        [NetworkObjectAttributeAlias("vote")]
        public Field<string> vote;

        [NetworkObjectAttributeAlias("invitations")]
        public FieldList<string> invitations;

        // how many gems you get per day
        [NetworkObjectAttributeAlias("dGems")]
        public Field<long> dailyGems;

        // when does the gem you can buy every day for free refresh
        [NetworkObjectAttributeAlias("dGemsCompletedIn")]
        public FieldTime dailyGemsLocalCompletedAt;

        // when can you click the "join city" button and go to another city
        [NetworkObjectAttributeAlias("canJoinCityIn")]
        public FieldTime canJoinCityLocalAt;

        // Charms
        [NetworkObjectAttributeAlias("charms")]
        public FieldList<Charm> charms;

        // Fusion slots
        [NetworkObjectAttributeAlias("fusions")]
        public FieldList<Slot> Fusions;

        // Module upgrade slot
        [NetworkObjectAttributeAlias("moduleUpgrade")]
        public Slot ModuleUpgrade;

        // Adventures progress
        [NetworkObjectAttributeAlias("advStatus")]
        public FieldList<AdventureStatus> AdventureStatuses;

        // Saved hero teams
        [NetworkObjectAttributeAlias("savedTeams")]
        public FieldList<Team> SavedTeams;

        [NetworkObjectAttributeAlias("settings")]
        public Settings Settings;

        [NetworkObjectAttributeAlias("shopCust")]
        public ShopCustomizations ShopCustomizations;

        [NetworkObjectAttributeAlias("promotions")]
        public Promotions Promotions;

        [NetworkObjectAttributeAlias("whatsNew")]
        public FieldList<Promotion> WhatsNew;

        [NetworkObjectAttributeAlias("liveOps")]
        public LiveOps LiveOps;

        [NetworkObjectAttributeAlias("bulk")]
        public Bulk Bulk;

        [NetworkObjectAttributeAlias("dailyGoal")]
        public DailyGoal dailyGoal;

        [NetworkObjectAttributeAlias("subscription")]
        public Subscription subscription;

        // PvP
        [NetworkObjectAttributeAlias("pvpTeam")]
        public FieldList<PvPTeamMember> PvPTeam;

        /// <summary>
        /// GetPvpRankByElo turns an elo value such as this one into an index into the configured
        /// rank thresholds.
        /// </summary>
        [NetworkObjectAttributeAlias("pvpElo")]
        public Field<long> PvPElo;

        [NetworkObjectAttributeAlias("pvpSeason")]
        public Field<long> PvPSeason;

        [NetworkObjectAttributeAlias("pvpPrevClaimed")]
        public Field<long> PvpPreviousSeasonPrizesClaimed;

        [NetworkObjectAttributeAlias("pvpStreak")]
        public Field<long> PvPStreak;

        [NetworkObjectAttributeAlias("pvpLives")]
        public Field<long> PvPLives;

        [NetworkObjectAttributeAlias("pvpRuns")]
        public Field<long> PvPRuns;

        [NetworkObjectAttributeAlias("pvpBag")]
        public Field<long> PvPBag;

        [NetworkObjectAttributeAlias("pvpBagsWon")]
        public Field<long> PvPBagsWon;

        [NetworkObjectAttributeAlias("pvpBagsToWin")]
        public Field<long> PvPBagsToWin;

        [NetworkObjectAttributeAlias("pvpSearch")]
        public Field<long> PvPSearch;

        // when the next free ranked run is available
        [NetworkObjectAttributeAlias("pvpStartIn")]
        public FieldTime PvPStartAt;

        [NetworkObjectAttributeAlias("pvpTarget")]
        public PvPTarget PvPTarget;

        [NetworkObjectAttributeAlias("pvpTargetCasual")]
        public PvPTarget PvPTargetCasual;

        // last honor change not yet shown to the player
        public PvpEloChangeEvent PvPUnseenChanges;

        // rank read from the leaderboard
        public int currentPvPRank;

        // Transmuter
        [NetworkObjectAttributeAlias("tExItem")]
        public Field<string> transmuterExchangeItem;

        [NetworkObjectAttributeAlias("tDaily")]
        public Field<long> transmuterDailyTransCount;

        [NetworkObjectAttributeAlias("tSubFree")]
        public Field<long> transmuterSubscriptionFreeExchangeCount;

        // Blueprint fragments
        [NetworkObjectAttributeAlias("bpf")]
        public Field<long> bluePrintFragments;

        // first gems purchase bonus still available
        [NetworkObjectAttributeAlias("firstGems")]
        public Field<bool> firstGems;

        // the last purchase used the first gems bonus
        [NetworkObjectAttributeAlias("wasFirstGems")]
        public bool wasFirstGems;

        [NetworkObjectAttributeAlias("sfGems")]
        public Field<bool> specialFountainGems;

        // Ads
        [NetworkObjectAttributeAlias("adLimit")]
        public long dailyAdViewLimit;

        [NetworkObjectAttributeAlias("adStreak")]
        public long watchedAdsStreak;

        // ms since epoch
        [NetworkObjectAttributeAlias("adFirst")]
        public long firstWatchedAdTime;

        [NetworkObjectAttributeAlias("offerWall")]
        public bool OfferWallEnabled;

        // linked accounts
        [NetworkObjectAttributeAlias("deviceId")]
        public string DeviceId;

        [NetworkObjectAttributeAlias("googlePlayId")]
        public string GooglePlayId;

        [NetworkObjectAttributeAlias("gameCenterId")]
        public string GameCenterId;

        [NetworkObjectAttributeAlias("steamId")]
        public string SteamId;

        public bool IsTransitionningToCity = false;

        // NETWORK TO CSV (used to calculate the number of items in inventory for storage size)
        public Field<long> PredictedCount; // predicte with sell requests
        /// <summary>
        /// Written only by UpdateInventoryCount: the summed quantities of items not of type "si" or
        /// "ch", plus PredictedCount.
        /// </summary>
        public Field<long> InventoryCount; // current inventory

        // CACHE
        int _modulesCount = 0;

        // DEBUG
        public long FakeGemAmount = 25;

        public bool CanCloseQuestWindow = true;

        // ANIMATIONS
        public bool ForceCanCollectResource = false;
        /// <summary>
        /// Each ForceCan flag read in this class is OR-ed into its matching gate, so it opens that
        /// feature before the tutorial level or flag allows. ForceCannotPayWithGems works the other
        /// way and closes CanPayWithGems.
        /// </summary>
        public bool ForceCanHireWorker = false;
        public bool ForceCanUpgradeShop = false;
        public bool ForceCanBuyModules = false;
        public bool ForceCanClickOnVisitor = false;
        public bool ForceCanCraft = false;
        public bool ForceCanUnlockCraftingSlot = false;
        public bool ForceCannotPayWithGems = false;
        public bool ForceCanViewHeroes = false;
        public string ForcedModuleToBuy = null;

        public Vector2i ForcedModulePosition = new Vector2i(33, 17);
        public bool ForceCanGoInTavern = false;
        public bool ForceCanGoInTrade = false;
        /// <summary>
        /// When non-null, CanClickModule allows only the module whose GameObject name equals this
        /// string, and CanUpgradeModule returns true.
        /// </summary>
        public string ForceCanUpgradeModule = null;
        public bool ForceCanJoinCity = false;
        public bool FreeChest = false;
        public bool ForceModulePosition = false;
        public bool ForceModuleFreeGems = false;
        public bool ForceModuleFlip = true;

        public bool ForceCanStartPvPBattle = false;
        public bool ForceShowFacebookInvitationRewards = false;
        public bool ShowTutorialGemPackage = false;

        public string ForceBuildingClick; // click this module when able to click on another
        public string ForceSelectQuestReward;
        public string ForceSelectHero;
        public string ForceSelectItem;
        
        // CHEATS
        public bool FreeSpeedUp = false;

        public void Init()
        {
            // Init is meant to run once per session; calling it again without Shutdown trips this
            // assertion.
            Debug.Assert(!_initialized);

            // Handlers are attached first, so later changes to the predicted count, the inventory
            // list or any of its items, and the module list or any module keep the proxies,
            // InventoryCount and ModulesCount current. Shutdown removes exactly these five.
            PredictedCount.onChange += OnPredictedCountChange;
            Inventory.onChange += OnInventoryChange;
            Inventory.onChildChange += OnInventoryChange;
            Modules.onChange += OnModulesChange;
            Modules.onChildChange += OnModulesChange;

            // Starts from an empty proxy list and index and builds one proxy per item and quality.
            // InventoryCount is then computed from that same inventory.
            SynchronizeInventoryProxy(true);
            UpdateInventoryCount();

            Roulette.Init();
            // City must already be assigned when Init runs; a null City throws here.
            City.Init(this);

            // Run once by hand so ModulesCount is filled now rather than waiting for the first
            // module change event.
            OnModulesChange(null, null);

            // Marks the start of the session that TimePlayed and TotalTimePlayed measure.
            _loginLocalTime = DateTime.Now;

            foreach (var slot in Slots)
            {
                slot.Init();
            }

            foreach (var fusion in Fusions)
            {
                fusion.Init();
            }

            ModuleUpgrade.Init();

            // The game-wide managers start only after this user's handlers, proxies, counts,
            // roulette and slots are ready.
            Game.instance.soundManager.InitSoundManager();
            Game.instance.settingsManager.UpdateCookies();
            Game.instance.persistentData.Init();
            Game.instance.paymentsManager.Initialize();

            // Routes consumed purchases to OnConsumePackage; without the matching removal in
            // Shutdown, every Init would add one more subscription.
            Game.instance.paymentsManager.onConsume += OnConsumePackage;

            Game.instance.recentUnlockManager.Init();

            _initialized = true;
        }

        public void Shutdown()
        {
            // Returns early when Init never ran, so it does not unsubscribe handlers or shut down
            // slots that were never set up.
            if (!_initialized)
                return;

            PredictedCount.onChange -= OnPredictedCountChange;
            Inventory.onChange -= OnInventoryChange;
            Inventory.onChildChange -= OnInventoryChange;
            Modules.onChange -= OnModulesChange;
            Modules.onChildChange -= OnModulesChange;

            foreach (var slot in Slots)
            {
                slot.Shutdown();
            }

            foreach (var fusion in Fusions)
            {
                fusion.Shutdown();
            }

            ModuleUpgrade.Shutdown();

            Roulette.Shutdown();

            Game.instance.paymentsManager.onConsume -= OnConsumePackage;

            Game.instance.recentUnlockManager.Shutdown();

            _initialized = false;
        }

        /// <summary>
        /// Cached value refreshed by OnModulesChange; it reads 0 until Init has run.
        /// </summary>
        public int ModulesCount
        {
            get { return _modulesCount; }
        }

        /// <summary>
        /// Every Find...By lookup that uses SingleOrDefault scans its whole list. It returns null
        /// when nothing matches and throws InvalidOperationException when two entries share the
        /// key.
        /// </summary>
        public Achievement FindAchievementByUid(string uid)
        {
            return Achievements.SingleOrDefault(x => x.uid == uid);
        }

        public Slot FindSlotByIndex(long index)
        {
            return Slots.SingleOrDefault(x => x.Index == index);
        }

        public Module FindModuleById(string id)
        {
            return Modules.SingleOrDefault(x => x.Id == id);
        }

        public Customer FindCustomerByUid(string uid)
        {
            return Customers.SingleOrDefault(x => x.Uid == uid);
        }

        public Worker FindWorkerByUid(string uid)
        {
            return Workers.SingleOrDefault(x => x.Uid == uid);
        }

        public Employee FindEmployeeByIndex(long index)
        {
            return Employees.SingleOrDefault(x => x.Index == index);
        }

        public Employee FindEmployeeByUid(string uid)
        {
            return Employees.SingleOrDefault(x => x.Uid == uid);
        }

        public Quest FindQuestByIndex(long index)
        {
            return Quests.SingleOrDefault(x => x.Index == index);
        }

        public Trade findTradeByIndex(long index)
        {
            return Trades.SingleOrDefault(x => x.Index == index);
        }

        public Resource FindResourceByUid(string uid)
        {
            return Resources.SingleOrDefault(x => x.Uid == uid);
        }

        public Visitor FindVisitorByIndex(long index)
        {
            return Visitors.SingleOrDefault(x => x.Index == index);
        }

        public InventoryItem FindInventoryItemByUid(string itemUid)
        {
            return Inventory.SingleOrDefault(x => x.Uid == itemUid);
        }

        /// <summary>
        /// Exact match only: quality defaults to 0, and a pair with no proxy yields null.
        /// </summary>
        public InventoryItemProxy FindInventoryItemProxyByUid(string itemUid, long quality = 0)
        {
            KeyValuePair<string, long> key = new KeyValuePair<string, long>(itemUid, quality);

            if (InventoryProxyIndex.ContainsKey(key))
            {
                return InventoryProxyIndex[key];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Walks qualities upward from minQuality through QUALITY5 and returns the first proxy with
        /// enough quantity, so the lowest qualifying quality wins. For example, with minQuality 2
        /// and minQuantity 1, where quality 2 holds 0 and quality 3 holds 4, quality 3 is returned.
        /// A minQuality above QUALITY5 skips the loop and returns null.
        /// </summary>
        public InventoryItemProxy FindInventoryItemProxy(string itemUid, long minQuality, long minQuantity = 1)
        {
            for (long i = minQuality; i <= InventoryItem.QUALITY5; ++i)
            {
                KeyValuePair<string, long> key = new KeyValuePair<string, long>(itemUid, i);

                if (InventoryProxyIndex.ContainsKey(key) && InventoryProxyIndex[key].Quantity >= minQuantity)
                {
                    return InventoryProxyIndex[key];
                }
            }
            return null;
        }

        public Charm FindCharmByUid(string uid)
        {
            return charms.SingleOrDefault(x => x.uid == uid);
        }

        public AdventureStatus FindAdventureStatusByUid(string uid)
        {
            return AdventureStatuses.SingleOrDefault(x => x.uid == uid);
        }

        public Slot FindFusionByIndex(long index)
        {
            return Fusions.SingleOrDefault(x => x.Index == index);
        }

        public Team FindSavedTeamByIndex(long index)
        {
            return SavedTeams.SingleOrDefault(x => x.Index == index);
        }

        /// <summary>
        /// Index of the highest PvP rank whose honor threshold the elo reaches (0 below the
        /// first).
        /// </summary>
        public int GetPvpRankByElo(long elo)
        {
            var levels = Game.instance.data.pvpEloLevels;
            int rank = 0;
            // Keeps the last index whose threshold the elo reaches. With thresholds 0, 100 and
            // 250, an elo of 180 passes indices 0 and 1 and yields rank 1.
            for (int i = 0; i < levels.Count; ++i)
            {
                if (elo >= levels[i].elo)
                    rank = i;
            }
            return rank;
        }

        /// <summary>
        /// Gems to make the next slot of a kind ("slots", "quests", "trades", "fusions") premium:
        /// the auto-craft price once per premium slot the player already has of that kind, plus
        /// one.
        /// </summary>
        public long GetNextAutoSlotPrice(string slotType)
        {
            // Any kind other than the four listed, "employees" included, leaves the count at 0, so
            // the price is the base price.
            long premiumCount = 0;
            if (slotType == UNLOCK_SLOT_CRAFT)
                premiumCount = Slots.Count(x => x.Premium);
            else if (slotType == UNLOCK_SLOT_QUEST)
                premiumCount = Quests.Count(x => x.Premium);
            else if (slotType == UNLOCK_SLOT_TRADE)
                premiumCount = Trades.Count(x => x.Premium);
            else if (slotType == "fusions")
                premiumCount = Fusions.Count(x => x.Premium);

            // Worked example: with autoCraftPrice 50 and two premium quest slots, "quests" costs
            // 50 * (2 + 1) = 150.
            return Game.instance.data.Constants.autoCraftPrice * (premiumCount + 1);
        }

        /// <summary>
        /// Cancelling a craft is offered once the selling tutorial is behind the player.
        /// </summary>
        public bool CanCancelCraft()
        {
            TutorialData tut = Game.instance.data.tutorials["sell_item"];
            // The player passes if their level is above the tutorial's level, if its flag is set,
            // or if tutorials were skipped.
            return Level > tut.level || Tutorials.HasFlag(tut.index) || Tutorials.HasBeenSkipped();
        }

        public bool HasDonePvPBattle()
        {
            return AchievementStats.pvpBattles > 0;
        }

        public bool HasSelectedPvPPower()
        {
            return Customers.Any(x => x.PvpPower > 0);
        }

        /// <summary>
        /// City vs city is shown to members of a named city.
        /// </summary>
        public bool CanSeeCvc
        {
            // The null check runs first, so City.name is never read when there is no city. The
            // name must also be non-empty and UnlockedCity must hold.
            get { return City != null && !string.IsNullOrEmpty(City.name.value) && UnlockedCity(); }
        }

        public bool CanSeeDaily
        {
            get { return Level >= 5 || Tutorials.HasBeenSkipped(); }
        }

        public bool CanSeeLiveOps
        {
            get { return Level >= 2; }
        }

        /// <summary>
        /// FirstOrDefault returns the earliest match in list order, or null when none matches; the
        /// FindFree... helpers below behave the same way.
        /// </summary>
        public Employee FindNextEmployeeToUnlock()
        {
            return Employees.FirstOrDefault(x => x.Locked);
        }

        public Slot FindFreeSlot()
        {
            // A crafting slot counts as free when it has no item uid, no type and is unlocked.
            return Slots.FirstOrDefault(x => x.Uid.value == null && x.Type.value == null && x.Locked.value == false);
        }

        public Employee FindFreeEmployee()
        {
            return Employees.FirstOrDefault(x => x.Uid.value == null && x.Locked.value == false);
        }

        public Quest FindFreeQuest()
        {
            // A quest is free only when it has no uid, is unlocked and has no state set.
            return Quests.FirstOrDefault(x => x.Uid.value == null && x.Locked.value == false && x.State.value == null);
        }

        public Trade FindFreeTrade()
        {
            // A trade is free when it has no creation value, is unlocked and its cooldown end is
            // not later than the local clock.
            return Trades.FirstOrDefault(x => x.Creation == 0 && x.Locked.value == false && x.CooldownLocalCompleteAt <= DateTime.Now);
        }

        /// <summary>
        /// Walks the adventure's achievement family in order and adds one for each earned
        /// achievement. It stops at the first one not earned, or once the count reaches 5. For
        /// example, a family whose first three are earned yields 4, and a fully earned family of
        /// six yields 5. An adventure uid missing from AchievementFamilies throws.
        /// </summary>
        public long GetMaxFloorLevel(AdventureData adventure)
        {
            List<AchievementData> achFamily = Game.instance.data.AchievementFamilies[adventure.uid];
            long maxAchLevel = 1;
            for (int i = 0; i < achFamily.Count; i++)
            {
                if (FindAchievementByUid(achFamily[i].uid) != null && maxAchLevel < 5)
                {
                    maxAchLevel++;
                }
                else
                {
                    break;
                }
            }
            return maxAchLevel;
        }

        public List<AdventureData> availableAdventures
        {
            get
            {
                // The "as" cast yields null when the value is not a List<object>, and Contains
                // then throws NullReferenceException. A missing "adventures" key throws before
                // that.
                List<object> adventures = Modifier.value["adventures"] as List<object>;
                // Keeps the AdventureData for each configured adventure whose key the player's
                // modifier lists, in the configured collection's own order.
                var result = (from x in Game.instance.data.Adventures where adventures.Contains(x.Key) select x.Value).ToList();
                return result;
            }
        }

        /// <summary>
        /// Ensures every inventory item has a proxy for each quality in InventoryItem.QUALITIES.
        /// When clearProxy is false, existing proxies are kept and reused and only missing (uid,
        /// quality) pairs are added.
        /// </summary>
        public void SynchronizeInventoryProxy(bool clearProxy)
        {
            // Clearing empties both the list and InventoryProxyIndex, so every proxy is rebuilt
            // and added to both.
            if (clearProxy)
            {
                InventoryProxy.Clear();
                InventoryProxyIndex.Clear();
            }

            if (InventoryProxy != null)
            {
                // Add missing items
                foreach (InventoryItem itemData in Inventory)
                {
                    foreach (int quality in InventoryItem.QUALITIES)
                    {
                        // This lookup must come before the Add below, because Dictionary.Add
                        // throws ArgumentException on a key already present.
                        InventoryItemProxy itemProxy = FindInventoryItemProxyByUid(itemData.Uid, quality);
                        if (itemProxy == null)
                        {
                            itemProxy = new InventoryItemProxy(itemData, quality);
                            // The key uses the same (uid, quality) shape that
                            // FindInventoryItemProxyByUid builds, so the next sync finds this
                            // proxy instead of creating another.
                            InventoryProxyIndex.Add(new KeyValuePair<string, long>(itemData.Uid, Convert.ToInt64(quality)), itemProxy);
                            InventoryProxy.Add(itemProxy);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Storage usage is the summed TotalQuantity of every item not of type "si" or "ch", plus
        /// PredictedCount. For example, counted items totalling 3 and 5 with PredictedCount 2 give
        /// 10.
        /// </summary>
        void UpdateInventoryCount()
        {
            long count = 0;
            foreach (InventoryItem item in Inventory.Where(x => x.itemData.type != "si" && x.itemData.type != "ch"))
            {
                count += item.TotalQuantity();
            }

            InventoryCount.value = count + (long)PredictedCount;
        }

        void OnPredictedCountChange(object sender, CallbackArg e)
        {
            UpdateInventoryCount();
        }

        /// <summary>
        /// Handles changes to both the list and any single item. It resyncs without clearing, so
        /// existing proxies survive, then recounts storage.
        /// </summary>
        void OnInventoryChange(object sender, CallbackArg e)
        {
            SynchronizeInventoryProxy(false);
            UpdateInventoryCount();
        }

        /// <summary>
        /// Counts modules that are not in limbo and whose data has an appealScore of 0. For
        /// example, three modules with appeal 0, one of them in limbo, plus one with appeal 5 give
        /// 2.
        /// </summary>
        void OnModulesChange(object sender, CallbackArg e)
        {
            int modulesCount = 0;

            foreach (var module in Modules)
            {
                if (module.inLimbo == false && module.Data.appealScore == 0)
                    ++modulesCount;
            }

            _modulesCount = modulesCount;
        }

        public long StorageCapacity
        {
            get
            {
                // Casting the boxed object to long only works when the stored value is a boxed
                // long; an int or double there throws InvalidCastException. The same holds for the
                // other Modifier reads in this class.
                return (long)Game.instance.user.Modifier.value["storage_capacity"];
            }
        }

        public Dictionary<string, bool> CurrentDisciplines
        {
            get
            {
                // Builds a new dictionary on each read with one entry per discipline in
                // StaticData.DISCIPLINES.
                Dictionary<string, bool> disciplines = new Dictionary<string, bool>();

                foreach (string discipline in StaticData.DISCIPLINES)
                {
                    // True only when both the discipline value and its "_capacity" entry are above
                    // 0. A value of 3 with capacity 0 gives min 0, which is false.
                    disciplines.Add(discipline, Math.Min((long)Modifier.value[discipline], (long)Modifier.value[discipline + "_capacity"]) > 0);
                }

                return disciplines;
            }
        }

        public bool HasRecipeForItemType(string type)
        {
            // True when at least one inventory item is craftable and of the given type.
            return Inventory.Where(x => x.CanCraft && x.itemData.type == type).Count() > 0;
        }

        public bool HasUnlockedWorkerWithSpeciality(string speciality)
        {
            // True when some unlocked worker has a discipline value above 0 for the given
            // speciality.
            return Workers.FirstOrDefault(x => x.isUnlocked && x.GetDiscipline(speciality) > 0) != null;
        }

        #region Animations
        /// <summary>
        /// Most gates below pass when Level is strictly above the tutorial's level or its flag is
        /// set, and some also accept skipped tutorials or a Force flag. CanOpenChest,
        /// CanGoOutOfInn, CanUnequip and CanPutModuleInLimbo use &gt;= instead, so those open at
        /// the tutorial's own level.
        /// </summary>
        public bool CanCollectResources()
        {
            TutorialData tut = Game.instance.data.tutorials["collect_resource"];
            return Level > tut.level || Tutorials.HasFlag(tut.index) || ForceCanCollectResource;
        }

        public bool CanHireWorker()
        {
            TutorialData tut = Game.instance.data.tutorials["unlock_worker_slot"];
            return Level > tut.level || Tutorials.HasFlag(tut.index) || ForceCanHireWorker;
        }

        public bool CanUpgradeShop()
        {
            TutorialData tut = Game.instance.data.tutorials["shop_expansion"];
            return Level > tut.level || Tutorials.HasFlag(tut.index) || ForceCanUpgradeShop;
        }

        public bool CanBuyModules()
        {
            TutorialData tut = Game.instance.data.tutorials["purchase_bin"];
            return Level > tut.level || Tutorials.HasFlag(tut.index) || ForceCanBuyModules;
        }

        public bool CanFireEmployee()
        {
            return Level >= 5;
        }

        public bool CanResetEmployeeSkills()
        {
            return Level >= 5;
        }

        public bool CanRepairItem()
        {
            TutorialData tut = Game.instance.data.tutorials["repair_item"];
            return Level > tut.level || Game.instance.user.Tutorials.HasBeenSkipped() || Tutorials.HasFlag(tut.index);
        }

        public bool CanHireAllWorkers()
        {
            TutorialData tut = Game.instance.data.tutorials["hire_worker"];
            return Level > tut.level || Game.instance.user.Tutorials.HasBeenSkipped() || Tutorials.HasFlag(tut.index);
        }

        public bool CanViewItemInfo()
        {
            TutorialData tut = Game.instance.data.tutorials["sell_item"];
            return Level > tut.level || Tutorials.HasFlag(tut.index);
        }

        public bool CanDialog()
        {
            return Level >= 3;
        }

        public bool CanRoulette()
        {
            return Level >= 5;
        }

        public bool CanDisable()
        {
            return Level >= 5;
        }

        public bool CanClickModule(GameModule module)
        {
            // A set ForceCanUpgradeModule overrides everything else: only the matching module is
            // clickable, even for a player past the tutorial.
            if (ForceCanUpgradeModule != null)
            {
                return module.gameObject.name == ForceCanUpgradeModule;
            }

            TutorialData tut = Game.instance.data.tutorials["crafting_walkingstick"];
            return Level > tut.level || Tutorials.HasFlag(tut.index);
        }

        public bool CanSpeakToVisitor()
        {
            TutorialData tut = Game.instance.data.tutorials["sell_item"];
            return Level > tut.level || Tutorials.HasFlag(tut.index) || ForceCanClickOnVisitor;
        }

        public bool CanCraft()
        {
            TutorialData tut = Game.instance.data.tutorials["crafting_knife"];
            return Level > tut.level || Tutorials.HasFlag(tut.index) || ForceCanCraft;
        }

        public bool CanSpeedUpCraft()
        {
            TutorialData tut = Game.instance.data.tutorials["sell_item"];
            return Level > tut.level || Tutorials.HasFlag(tut.index);
        }

        public bool CanUnlockSlot()
        {
            TutorialData tut = Game.instance.data.tutorials["collect_shortsword"];
            return Level > tut.level || Tutorials.HasFlag(tut.index) || ForceCanUnlockCraftingSlot;
        }

        public bool CanBuyCustomizations()
        {
            TutorialData tut = Game.instance.data.tutorials["upgrade_inventory"];
            return Level > tut.level || Tutorials.HasFlag(tut.index);
        }

        public bool CanPayWithGems()
        {
            // Checked first, so this flag denies gem payment whatever the level or tutorial flags
            // say.
            if (ForceCannotPayWithGems) return false;

            TutorialData tut = Game.instance.data.tutorials["unlock_craftingSlot"];
            return Level > tut.level || Tutorials.HasFlag(tut.index);
        }

        public bool CanBuySpecialOffers()
        {
            return Level >= 2;
        }

        public bool CanViewHeroes()
        {
            TutorialData tut = Game.instance.data.tutorials["equip_hero"];
            return Level > tut.level || Tutorials.HasFlag(tut.index) || ForceCanViewHeroes;
        }

        public bool CanViewWorkers()
        {
            TutorialData tut = Game.instance.data.tutorials["collect_resource"];
            return Level > tut.level || Tutorials.HasFlag(tut.index);
        }

        public bool CanViewUpgradeShop()
        {
            TutorialData tut = Game.instance.data.tutorials["hire_worker"];
            return Level > tut.level || Tutorials.HasFlag(tut.index);
        }

        public bool CanUpgradeShopLevel()
        {
            TutorialData tut = Game.instance.data.tutorials["purchase_bin"];
            return Level > tut.level || Tutorials.HasFlag(tut.index);
        }

        public bool CanScrollWorkers()
        {
            TutorialData tut = Game.instance.data.tutorials["hire_worker"];
            return Level > tut.level || Tutorials.HasFlag(tut.index);
        }

        public bool CanScrollModules()
        {
            TutorialData tut = Game.instance.data.tutorials["purchase_bin"];
            return Level > tut.level || Tutorials.HasFlag(tut.index);
        }

        public bool CanUpgradeShopWithGold()
        {
            TutorialData tut = Game.instance.data.tutorials["shop_expansion"];
            return Level > tut.level || Tutorials.HasFlag(tut.index);
        }

        public bool CanChat()
        {
            return Game.instance.user.Tutorials.HasBeenSkipped() || Level >= 3;
        }

        public bool CanGoInCity()
        {
            TutorialData tut = Game.instance.data.tutorials["upgrade_inventory"];
            // Apart from the tutorial conditions, the loading manager must have reached load level
            // 2 or higher.
            return (Game.instance.user.Tutorials.HasBeenSkipped() || Level > tut.level || Tutorials.HasFlag(tut.index)) && LoadingManager.instance.currentLoadLevel >= 2;
        }

        public bool UnlockedCity()
        {
            // Unlocked by reaching the configured city investment total during the tutorial, or by
            // reaching level 5.
            return Game.instance.user.TutorialInvest >= Game.instance.data.Constants.cityUnlockInvestTotal || Game.instance.user.Level >= 5;
        }

        public bool UnlockedCityFromInn()
        {
            TutorialData tut = Game.instance.data.tutorials["go_in_city"];
            // Needs the city unlocked and also either the go_in_city flag or level 5.
            return UnlockedCity() && (Tutorials.HasFlag(tut.index) || Game.instance.user.Level >= 5);
        }

        public bool CanGoInTavern()
        {
            TutorialData tut = Game.instance.data.tutorials["go_in_inn"];
            // Like CanGoInCity, this also needs load level 2 or higher, even when the force flag
            // is set.
            return (Level > tut.level || Tutorials.HasFlag(tut.index) || ForceCanGoInTavern) && LoadingManager.instance.currentLoadLevel >= 2;
        }

        public bool CanGoInTradeHouse()
        {
            TutorialData tut = Game.instance.data.tutorials["go_in_trade"];
            return Game.instance.user.Tutorials.HasBeenSkipped() || Level > tut.level || ForceCanGoInTrade || Tutorials.HasFlag(tut.index);
        }

        public bool CanOpenChest()
        {
            TutorialData tut = Game.instance.data.tutorials["finish_quest"];
            return (Game.instance.user.Tutorials.HasBeenSkipped() || Tutorials.HasFlag(tut.index) || (Level >= tut.level));
        }

        public bool CanGoOutOfInn()
        {
            TutorialData tut = Game.instance.data.tutorials["equip_hero"];
            return (Game.instance.user.Tutorials.HasBeenSkipped() || Tutorials.HasFlag(tut.index) || (Level >= tut.level));
        }

        public bool CanUnequip()
        {
            TutorialData tut = Game.instance.data.tutorials["equip_hero"];
            return (Game.instance.user.Tutorials.HasBeenSkipped() || Tutorials.HasFlag(tut.index) || (Level >= tut.level));
        }

        public bool CanPutModuleInLimbo()
        {
            TutorialData tut = Game.instance.data.tutorials["upgrade_inventory"];
            return (Game.instance.user.Tutorials.HasBeenSkipped() || Tutorials.HasFlag(tut.index) || (Level >= tut.level));
        }

        public bool CanSeeCraftingSI()
        {
            return (Level >= 5);
        }

        public bool HasInvestCity()
        {
            TutorialData tut = Game.instance.data.tutorials["invest_city"];
            return Game.instance.user.Tutorials.HasFlag(tut.index);
        }

        public bool CanUpgradeModule()
        {
            TutorialData tut = Game.instance.data.tutorials["upgrade_bin"];
            // Any non-null ForceCanUpgradeModule is enough, whatever module name it holds.
            return Game.instance.user.Tutorials.HasFlag(tut.index) || Level >= 5 || ForceCanUpgradeModule != null;
        }

        public bool CanJoinCity()
        {
            TutorialData tut = Game.instance.data.tutorials["join_city"];
            return Game.instance.user.Tutorials.HasFlag(tut.index) || Level > 5 || ForceCanJoinCity;
        }

        public bool HasChest()
        {
            // Returns true on the first configured chest uid found in the inventory. Each check
            // scans the inventory again.
            for (int i = 0; i < Game.instance.data.Chests.Count; i++)
            {
                var itemInUserInventory = FindInventoryItemByUid(Game.instance.data.Chests[i].uid);
                if (itemInUserInventory != null)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        public TimeSpan TotalTimePlayed
        {
            get
            {
                // The stored play time is treated as milliseconds, and this session's time is
                // added to it. For example, 3,600,000 ms stored plus 10 minutes since Init gives 1
                // h 10 min.
                TimeSpan activeTimePlayed = TimeSpan.FromMilliseconds((long)AchievementStats.timePlayed);
                return TimePlayed + activeTimePlayed;
            }
        }

        public TimeSpan TimePlayed
        {
            get
            {
                // Measured from the Init timestamp, so before Init it reflects the default
                // DateTime and is meaningless.
                return DateTime.Now - _loginLocalTime;
            }
        }

        public long RefillEnergyCost
        {
            get
            {
                // Missing energy is capacity minus current energy; the configured curve maps that
                // to a cost, which is rounded up. For example, capacity 100 and energy 70 feed 30
                // into the curve, and a result of 12.2 becomes 13.
                double missingEnergy = Game.instance.data.energyCurves.applySegmentedCurve((long)Modifier.value["energy_capacity"] - (long)Energy);
                return (long)Math.Ceiling(missingEnergy);
            }
        }

        public bool isCrafting(InventoryItem ii)
        {
            // True when any crafting slot holds this item's uid.
            return Slots.Count(x => x.Uid == ii.Uid) > 0;
        }

        public void OnConsumePackage(string id)
        {
            // The "offer0" package raises dailyGems by 3000 and extends the daily-gem timer.
            if (id == "offer0")
            {
                dailyGems.Set(dailyGems + 3000);
                // If the timer is still running, the remaining seconds are kept and 2.592E+6 is
                // added; 100,000 s left becomes 2,692,000. Otherwise the timer starts again from
                // 2.592E+6.
                if (dailyGemsLocalCompletedAt > DateTime.Now)
                {
                    dailyGemsLocalCompletedAt.Set((dailyGemsLocalCompletedAt - DateTime.Now).TotalSeconds + 2.592E+6);
                }
                else
                {
                    dailyGemsLocalCompletedAt.Set(2.592E+6);
                }
            }

            // Checked independently of the offer0 branch, so one id can trigger both. A starter
            // package with a positive flag sets that flag.
            if (Game.instance.data.starterPackages.ContainsKey(id))
            {
                StarterPackageData starterPackage = Game.instance.data.starterPackages[id];
                if (starterPackage != null && starterPackage.flag > 0)
                {
                    Flags.SetFlag(starterPackage.flag);
                }
            }
        }
    }
}
