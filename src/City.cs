/*
 * Holds a synced city's state and derives the values its screens read: which improvements are held
 * and which can be unlocked next, the elected mayor, member sign-in status, and the notifications
 * built from a batch of city events. Init connects the city to the user's modifier and to member
 * changes. Each change clears the lazily built caches (improvement uid lists, mayor id and name)
 * and refreshes investments and improvements, so the next property read recomputes them.
 * UpdateForeignCity fills a city from passed data without the modifier and resets the same caches.
 * MergeNotifications replays investment and membership events against the player's current city to
 * report buildings that rose, fell, appeared or vanished.
 */
namespace Bellanor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    [NetworkObjectMetaData]
    public class City : NetworkObject
    {
        /// <summary>
        /// Raw notification entries, each a list of a JSON string and a score; Init merges them
        /// once as an offline merge and then sets this to null, so a later Init does not replay
        /// them.
        /// </summary>
        public List<object> initNotifications;
        /// <summary>
        /// Sum of every family's invested amount, rebuilt from zero whenever investments are
        /// refreshed.
        /// </summary>
        public long totalInvestments;

        /// <summary>
        /// Raised by OnMembersChange only when the recomputed mayorId differs from the cached one.
        /// </summary>
        public Action onMayorChange;
        /// <summary>
        /// Raised with this city as sender after investments and improvements are refreshed, from
        /// both OnModifierChange and UpdateForeignCity.
        /// </summary>
        public event EventHandler onChange;

        [NetworkObjectAttributeAlias("uid")]
        public string id;

        [NetworkObjectAttributeAlias("name")]
        public Field<string> name;

        [NetworkObjectAttributeAlias("members")]
        public FieldList<CityMember> members;

        public List<CityNotification> notifications;

        [NetworkObjectAttributeAlias("pop")]
        public Field<long> pop;

        [NetworkObjectAttributeAlias("cap")]
        public Field<long> cap;

        [NetworkObjectAttributeAlias("free")]
        public Field<long> free;

        [NetworkObjectAttributeAlias("avg")]
        public Field<long> avg;

        [NetworkObjectAttributeAlias("mLvl")]
        public Field<long> minLevel;

        [NetworkObjectAttributeAlias("uRes")]
        public Field<long> unlockedResources;

        [NetworkObjectAttributeAlias("uWrk")]
        public Field<long> unlockedWorkers;

        [NetworkObjectAttributeAlias("uHrs")]
        public Field<long> unlockedHeroes;

        [NetworkObjectAttributeAlias("boost")]
        public FieldList<CityBoost> boosts;

        [NetworkObjectAttributeAlias("mPick")]
        public Field<string> mayorPick;

        /// <summary>
        /// Checked for the local user's id at the end of an offline MergeNotifications to add a
        /// kicked notice.
        /// </summary>
        [NetworkObjectAttributeAlias("kick")]
        public List<object> kickList;

        [NetworkObjectAttributeAlias("customizations")]
        public FieldList<CityCustomization> customizations;

        [NetworkObjectAttributeAlias("emblem")]
        public Field<long> emblem;

        [NetworkObjectAttributeAlias("fame")]
        public Field<long> fameStars;

        [NetworkObjectAttributeAlias("mCoins")]
        public Field<long> mayorCoins;

        /// <summary>
        /// When the mayor last picked an item, in ms since the epoch.
        /// </summary>
        [NetworkObjectAttributeAlias("mLastPick")]
        public Field<long> mayorLastPick;

        // City vs city buildings
        [NetworkObjectAttributeAlias("cvc")]
        public FieldList<CvcBuilding> cvc;

        // Current city pve (uid, items gathered, end in ms since the epoch)
        [NetworkObjectAttributeAlias("pveUid")]
        public Field<string> pveUid;

        [NetworkObjectAttributeAlias("pveItem")]
        public Field<long> pveItem;

        [NetworkObjectAttributeAlias("pveEnded")]
        public Field<bool> pveEnded;

        [NetworkObjectAttributeAlias("pveEnd")]
        public Field<long> pveEnd;

        [NetworkObjectAttributeAlias("pveMembers")]
        public FieldList<CityPveMember> pveMembers;

        /// <summary>
        /// Local view state: what the player last looked at in the cvc and pve screens.
        /// </summary>
        public string lastCvcUnique;
        public string lastSelectedCvc;
        public long lastSeenPveItems;

        /// <summary>
        /// Improvement uids held by the city; currentImprovementsUid and nextImprovementsUid are
        /// derived from it and cached.
        /// </summary>
        public CityImprovements improvements;

        /// <summary>
        /// Per-family invested amounts, refreshed together with improvements and summed into
        /// totalInvestments.
        /// </summary>
        public CityInvestments investments;

        /// <summary>
        /// Splits an improvement uid into a run of letters or underscores and the digits after it,
        /// so forge03 gives forge and 03; the pattern is not anchored, so it can also match inside
        /// a longer uid.
        /// </summary>
        private readonly Regex _improvementUidRx = Utils.CreateRegex(@"([_a-zA-Z]+)([0-9]+)");
        /// <summary>
        /// Lazy caches where null means stale: the improvement lists are cleared on every modifier
        /// or foreign refresh, the mayor fields on member changes and foreign refresh, and their
        /// getters rebuild them on the next read.
        /// </summary>
        private List<string> _currentImprovementsUid;
        private List<string> _nextImprovementsUid;
        private string _mayorId;
        private string _mayorName;

        /// <summary>
        /// Must run after the network fields are populated, because it subscribes to members, which
        /// must be non-null.
        /// </summary>
        public void Init(User user)
        {
            if (user != null)
            {
                // A null user skips only this subscription, so later modifier changes do not reach
                // this city through this handler.
                user.Modifier.onChange += OnModifierChange;
            }

            // investments and improvements must exist before the direct handler call below, which
            // calls UpdateFrom on both.
            this.notifications = new List<CityNotification>();
            this.investments = new CityInvestments();
            this.improvements = new CityImprovements();
            this.members.onChange += this.OnMembersChange;
            this.members.onChildChange += this.OnMembersChange;

            // Runs the modifier handler once so investments, improvements and totalInvestments are
            // filled before any change arrives; the handler reads Game.instance.user rather than
            // the user argument, so it runs even when user is null.
            this.OnModifierChange(null, null);

            if (initNotifications != null)
            {
                // An offline merge drops activity types such as logins and level-ups and may add a
                // kicked notice; the result is appended after any notifications already in the
                // list.
                this.notifications.AddRange(MergeNotifications(this.initNotifications, true));

                // Sends the notifications of Game.instance.user.City, which is this list when this
                // city is the user's own.
                foreach (CityNotification notification in Game.instance.user.City.notifications)
                {
                    Game.instance.chat.SendNotification(notification);
                }

                this.initNotifications = null;
            }
        }

        /// <summary>
        /// Saves the cached mayor, clears both mayor caches, then reads mayorId to recompute it
        /// from current votes. A cache not computed yet is null and mayorId never returns null, so
        /// the first member change after Init always fires onMayorChange.
        /// </summary>
        private void OnMembersChange(object sender, CallbackArg e)
        {
            string oldMayorId = this._mayorId;
            this._mayorId = null;
            this._mayorName = null;

            if (oldMayorId != this.mayorId)
            {
                Utils.Fire(this.onMayorChange);
            }
        }

        /// <summary>
        /// Clears both improvement uid caches before refreshing, so any read made from an onChange
        /// handler rebuilds them from the new data.
        /// </summary>
        private void OnModifierChange(object sender, CallbackArg e)
        {
            this._nextImprovementsUid = null;
            this._currentImprovementsUid = null;
            this.investments.UpdateFrom(Game.instance.user.Modifier.value);
            this.improvements.UpdateFrom(Game.instance.user.Modifier.value);

            this.totalInvestments = 0;

            // GetEnumerable unboxes each family's amount; amounts 300 and 200 give a total of 500.
            foreach (long investment in this.investments.GetEnumerable())
            {
                this.totalInvestments += investment;
            }

            Utils.Fire(this.onChange, this);
        }

        /// <summary>
        /// Null data gives false; otherwise true when any owned customization has the same uid.
        /// </summary>
        public bool IsCustomizationUnlocked(CityCustomizationData data)
        {
            return data != null && this.customizations.Any(x => x.uid == data.uid);
        }

        /// <summary>
        /// Same uid match as IsCustomizationUnlocked, but the matching entry must also be active.
        /// </summary>
        public bool IsCustomizationEquiped(CityCustomizationData data)
        {
            return data != null && this.customizations.Any(x => x.uid == data.uid && x.active);
        }

        /// <summary>
        /// Returns the first member whose name matches by case-sensitive string equality, or null
        /// when none does.
        /// </summary>
        public CityMember GetMemberFromName(string memberName)
        {
            return this.members.FirstOrDefault(x => x.name == memberName);
        }

        /// <summary>
        /// Fills a city that is not the player's (city finder) from its own data: the city, its
        /// investments by family and its improvement uids; no user modifier is involved.
        /// </summary>
        public void UpdateForeignCity(Dictionary<string, object> city, Dictionary<string, object> investments, List<object> improvements)
        {
            // Applies the raw city fields first; the containers are created only if missing, so a
            // city that never went through Init can still be filled.
            this.UpdateFrom(city);

            if (this.investments == null)
            {
                this.investments = new CityInvestments();
            }
            if (this.improvements == null)
            {
                this.improvements = new CityImprovements();
            }
            if (this.notifications == null)
            {
                this.notifications = new List<CityNotification>();
            }

            // Wraps each argument under the key named by its container's alias, so UpdateFrom
            // finds it; a null argument becomes an empty collection.
            this.investments.UpdateFrom(new Dictionary<string, object>() { { "investments", investments ?? new Dictionary<string, object>() } });
            this.improvements.UpdateFrom(new Dictionary<string, object>() { { "improvements", improvements ?? new List<object>() } });
            // Clears every cache, including the mayor fields, because the members may have changed
            // with the city data.
            this._currentImprovementsUid = null;
            this._nextImprovementsUid = null;
            this._mayorId = null;
            this._mayorName = null;

            this.totalInvestments = 0;
            foreach (long investment in this.investments.GetEnumerable())
            {
                this.totalInvestments += investment;
            }

            Utils.Fire(this.onChange, this);
        }

        /// <summary>
        /// Maps null or empty to string.Empty and returns any other name unchanged.
        /// </summary>
        public static string GetName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            return name;
        }

        public string GetName()
        {
            return GetName(this.name.value);
        }

        /// <summary>
        /// Keeps only the highest level held per family. Each uid matching _improvementUidRx is
        /// split, and the largest number per prefix wins; each survivor is then rebuilt with its
        /// number padded to two digits. Held forge01, forge03 and mill02 yield forge03 and mill02.
        /// Uids that do not match are dropped. The list follows dictionary enumeration order and
        /// stays cached until the next refresh.
        /// </summary>
        public List<string> currentImprovementsUid
        {
            get
            {
                if (this._currentImprovementsUid == null)
                {
                    this._currentImprovementsUid = new List<string>();
                    Dictionary<string, int> dict = new Dictionary<string, int>();

                    foreach (string uid in this.improvements.data)
                    {
                        if (this._improvementUidRx.IsMatch(uid))
                        {
                            Match match = this._improvementUidRx.Match(uid);

                            if (!dict.ContainsKey(match.Groups[1].Value))
                            {
                                dict.Add(match.Groups[1].Value, int.Parse(match.Groups[2].Value));
                            }
                            else if (dict[match.Groups[1].Value] < int.Parse(match.Groups[2].Value))
                            {
                                dict[match.Groups[1].Value] = int.Parse(match.Groups[2].Value);
                            }
                        }
                    }

                    foreach (KeyValuePair<string, int> kvp in dict)
                    {
                        // The {1,2:00} format pads to at least two digits, so 3 becomes 03 while
                        // 12 stays 12.
                        this._currentImprovementsUid.Add(string.Format("{0}{1,2:00}", kvp.Key, kvp.Value));
                    }
                }

                return this._currentImprovementsUid;
            }
        }

        /// <summary>
        /// Lists every improvement in game data that is not held yet but has its prerequisites.
        /// Those are its previous level (same family, level minus one) and its explicit parent,
        /// each counted as met when absent or held. With forge01 held, forge02 qualifies, and
        /// forge03 does not until forge02 is held. A previous level missing from game data makes
        /// GetPreviousImprovementData return null, which also counts as met.
        /// </summary>
        public List<string> nextImprovementsUid
        {
            get
            {
                if (this._nextImprovementsUid == null)
                {
                    this._nextImprovementsUid = new List<string>();

                    foreach (KeyValuePair<string, ImprovementData> kvp in Game.instance.data.Improvements)
                    {
                        if (!this.improvements.ContainsImprovement(kvp.Value.uid))
                        {
                            ImprovementData previousData = this.GetPreviousImprovementData(kvp.Value);

                            bool haveImprovement = previousData == null || this.improvements.ContainsImprovement(previousData.uid);
                            bool haveParent = string.IsNullOrEmpty(kvp.Value.parent) || this.improvements.ContainsImprovement(kvp.Value.parent);

                            if (haveImprovement && haveParent)
                            {
                                this._nextImprovementsUid.Add(kvp.Value.uid);
                            }
                        }
                    }
                }

                return this._nextImprovementsUid;
            }
        }

        /// <summary>
        /// Builds the uid of the level below by appending the previous level to the family,
        /// zero-padded below 10: family forge at level 3 gives forge02, at level 11 gives forge10.
        /// Level 1 or lower returns null; a built uid missing from game data is logged and also
        /// returns null.
        /// </summary>
        public ImprovementData GetPreviousImprovementData(ImprovementData data)
        {
            if (data.level > 1)
            {
                long previousLevel = data.level - 1;

                if (!Game.instance.data.Improvements.ContainsKey(data.family + (previousLevel > 9 ? string.Empty : "0") + previousLevel))
                {
                    Logger.Log(LogCategory.All, "{0}", data.family + (previousLevel > 9 ? string.Empty : "0") + previousLevel);
                    return null;
                }

                return Game.instance.data.Improvements[data.family + (previousLevel > 9 ? string.Empty : "0") + previousLevel];
            }

            return null;
        }

        /// <summary>
        /// Returns the highest-level held improvement of the family, keeping the first one found
        /// when levels are equal, or null when none of that family is held; each held uid is looked
        /// up in game data by key.
        /// </summary>
        public ImprovementData GetImprovementData(string family)
        {
            ImprovementData improvementData = null;

            foreach (string uid in this.improvements.GetEnumerable())
            {
                ImprovementData currentImprovementData = Game.instance.data.Improvements[uid];

                if (currentImprovementData.family != family)
                {
                    continue;
                }

                if (improvementData == null)
                {
                    improvementData = currentImprovementData;
                    continue;
                }

                if (currentImprovementData.level > improvementData.level)
                {
                    improvementData = currentImprovementData;
                }
            }

            return improvementData;
        }

        /// <summary>
        /// Returns the first entry of nextImprovementsUid whose family matches, or null when no
        /// step of that family can be unlocked now.
        /// </summary>
        public ImprovementData GetNextFamilyImprovementData(string family)
        {
            foreach (string improvement in this.nextImprovementsUid)
            {
                ImprovementData currentImprovementData = Game.instance.data.Improvements[improvement];

                if (currentImprovementData.family == family)
                {
                    return currentImprovementData;
                }
            }

            return null;
        }

        /// <summary>
        /// A held improvement is its own answer. Otherwise it walks up GetParentImprovementData
        /// until it reaches a held ancestor, moving previousData only when the family changes, and
        /// returns the first step met in the family just below that ancestor. Take C01 whose parent
        /// is B02, where B02 steps back to B01 and B01's parent is the held A03: the walk returns
        /// B02. It returns null when the chain ends with nothing held.
        /// </summary>
        public ImprovementData GetNextStepToUnlock(ImprovementData iData)
        {
            if (this.improvements.ContainsImprovement(iData.uid))
            {
                return iData;
            }

            ImprovementData previousData = iData;
            ImprovementData parentData = this.GetParentImprovementData(iData);

            while (parentData != null)
            {
                if (this.improvements.ContainsImprovement(parentData.uid))
                {
                    return previousData;
                }

                if (previousData.family != parentData.family)
                {
                    previousData = parentData;
                }

                parentData = this.GetParentImprovementData(parentData);
            }

            return null;
        }

        /// <summary>
        /// An explicit parent uid takes precedence; without one, the parent is the previous level
        /// of the same family, which is null at level 1.
        /// </summary>
        public ImprovementData GetParentImprovementData(ImprovementData iData)
        {
            if (!string.IsNullOrEmpty(iData.parent))
            {
                return Game.instance.data.Improvements[iData.parent];
            }

            return this.GetPreviousImprovementData(iData);
        }

        /// <summary>
        /// True only when the item has no explicit parent and every ancestor reached through
        /// previous levels stays in its family; one ancestor whose explicit parent is in another
        /// family makes it false. A level-1 item without a parent has no ancestors and is a first
        /// step.
        /// </summary>
        public bool IsImprovementFirstStep(ImprovementData iData)
        {
            if (!string.IsNullOrEmpty(iData.parent))
            {
                return false;
            }

            ImprovementData parentData = this.GetParentImprovementData(iData);

            while (parentData != null)
            {
                if (parentData.family != iData.family)
                {
                    return false;
                }

                parentData = this.GetParentImprovementData(parentData);
            }

            return true;
        }

        /// <summary>
        /// Converts gold to gems through the segmented curve from game data and rounds up, so a raw
        /// cost of 12.2 becomes 13.
        /// </summary>
        public static long GemsCostForGoldInvestment(long gold)
        {
            double rawCost = Utils.applySegmentedCurve(Game.instance.data.investCurve, gold);
            return (long)Math.Ceiling(rawCost);
        }

        /// <summary>
        /// Counts non-empty votes per candidate and takes the most voted one only if it strictly
        /// leads the runner-up. A tie at the top, or no votes at all, gives string.Empty. Votes A,
        /// A, B elect A; votes A and B elect nobody. The result is cached until OnMembersChange or
        /// UpdateForeignCity clears it.
        /// </summary>
        public string mayorId
        {
            get
            {
                if (this._mayorId == null)
                {
                    var collection = from x in this.members
                                     group x by x.vote into y
                                     where !string.IsNullOrEmpty(y.Key)
                                     select new { mayorId = y.Key, count = y.Count() } into z
                                     orderby z.count descending
                                     select z;

                    // The query is deferred, so Count and each ElementAt enumerate members again.
                    int count = collection.Count();

                    if (count > 1)
                    {
                        var voteOne = collection.ElementAt(0);
                        var voteTwo = collection.ElementAt(1);
                        this._mayorId = voteOne.count > voteTwo.count ? voteOne.mayorId : string.Empty;
                    }
                    else if (count == 1)
                    {
                        var voteOne = collection.ElementAt(0);
                        this._mayorId = voteOne.mayorId;
                    }
                    else
                    {
                        this._mayorId = string.Empty;
                    }
                }

                return this._mayorId;
            }
        }

        /// <summary>
        /// Counts members whose vote equals the id; a null id counts members whose vote is null,
        /// not those with an empty vote.
        /// </summary>
        public int VoteCount(string memberId)
        {
            return this.members.Count(x => x.vote == memberId);
        }

        /// <summary>
        /// Starts from string.Empty and takes the name of the member whose id equals mayorId. If
        /// there is no mayor, or the mayor id is not among members, the name stays empty. Cached
        /// like mayorId.
        /// </summary>
        public string mayorName
        {
            get
            {
                if (this._mayorName == null)
                {
                    this._mayorName = string.Empty;
                    string mayor = this.mayorId;

                    foreach (CityMember member in this.members)
                    {
                        if (mayor == member.id)
                        {
                            this._mayorName = member.name;
                            break;
                        }
                    }
                }

                return this._mayorName;
            }
        }

        /// <summary>
        /// A member counts as offline unless the sign-in is strictly later than the sign-out. A
        /// missing sign-out is set equal to sign-in, and a missing sign-in is DateTime.MinValue, so
        /// both read as offline. An id not among members returns false. Convert.ToDateTime parses
        /// with the current culture and throws FormatException on text it cannot read.
        /// </summary>
        public bool isOffline(string id)
        {
            foreach (CityMember member in this.members)
            {
                if (member.id == id)
                {
                    DateTime signin = DateTime.MinValue;
                    if (!string.IsNullOrEmpty(member.signin))
                    {
                        signin = Convert.ToDateTime(member.signin);
                    }

                    DateTime signout = signin;
                    if (!string.IsNullOrEmpty(member.signout))
                    {
                        signout = Convert.ToDateTime(member.signout);
                    }

                    return signin <= signout;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns raw entries into display notifications; each entry is a JSON string with user,
        /// type and data, plus a score. Investments are summed into one notification per user and
        /// family. Joins, leaves, kicks and invites get one notification each, as do activity
        /// events outside an offline merge; other types add nothing. Meanwhile the buildings map
        /// rebuilds each family's amount from before these events, which is then compared with the
        /// current amount to add building notices.
        /// </summary>
        public static List<CityNotification> MergeNotifications(List<object> data, bool isOfflineMerge)
        {
            City currentCity = Game.instance.user.City;

            List<CityNotification> notifications = new List<CityNotification>();
            Dictionary<string, Dictionary<string, Dictionary<string, CityNotification>>> dict = new Dictionary<string, Dictionary<string, Dictionary<string, CityNotification>>>();
            // Per family, the current invested amount with these events undone: investments and
            // joins are subtracted, leaves and kicks are added back.
            Dictionary<string, long> buildings = new Dictionary<string, long>();

            foreach (List<object> notif in data)
            {
                Dictionary<string, object> json = MiniJSON.Json.Deserialize(notif[0] as string) as Dictionary<string, object>;
                // A missing user or type key makes the dictionary indexer throw
                // KeyNotFoundException.
                long score = Convert.ToInt64(notif[1]);

                string user = json["user"] as string;
                string type = json["type"] as string;

                if (!dict.ContainsKey(user))
                {
                    dict.Add(user, new Dictionary<string, Dictionary<string, CityNotification>>());
                }

                if (!dict[user].ContainsKey(type))
                {
                    dict[user].Add(type, new Dictionary<string, CityNotification>());
                }

                if (type == "investment")
                {
                    Dictionary<string, CityNotification> family = dict[user][type];
                    Dictionary<string, object> notifData = json["data"] as Dictionary<string, object>;

                    string familyName = notifData["family"] as string;
                    CityNotification notification;

                    // The first event for a user and family creates and lists the notification;
                    // later ones update the same object, so its total accumulates and its score
                    // ends as the last entry's.
                    if (!family.ContainsKey(familyName))
                    {
                        notification = new CityNotification();
                        family.Add(familyName, notification);

                        notifications.Add(notification);
                    }
                    else
                    {
                        notification = family[familyName];
                    }

                    notification.type = type;
                    notification.name = user;
                    notification.score = score;
                    notification.playerInvestment.family = familyName;

                    // Unboxing requires amount to be stored as a long; any other boxed type throws
                    // InvalidCastException.
                    long investment = (long)notifData["amount"];
                    notification.playerInvestment.total += investment;

                    if (!buildings.ContainsKey(familyName))
                    {
                        buildings.Add(familyName, currentCity.investments.GetInvestment(familyName));
                    }

                    buildings[familyName] -= investment;
                }
                else if (type == "add_member" || type == "city_leave" || type == "city_kick")
                {
                    CityNotification notification = new CityNotification();
                    notifications.Add(notification);

                    Dictionary<string, object> notifData;
                    // A kick takes investments from the invst entry when present, otherwise none,
                    // and the notification keeps the whole data dictionary; joins and leaves store
                    // data as the member's investments.
                    if (type == "city_kick")
                    {
                        notifData = json["data"] as Dictionary<string, object>;
                        if (notifData.ContainsKey("invst"))
                        {
                            notifData = notifData["invst"] as Dictionary<string, object>;
                        }
                        else
                        {
                            notifData = new Dictionary<string, object>();
                        }

                        notification.data = (json["data"] as Dictionary<string, object>);
                    }
                    else
                    {
                        notifData = json["data"] as Dictionary<string, object>;
                        notification.playerInvestments.investments = notifData;
                    }

                    notification.type = type;
                    notification.name = user;
                    notification.score = score;

                    foreach (KeyValuePair<string, object> kvp in notifData)
                    {
                        string family = kvp.Key;

                        if (!buildings.ContainsKey(family))
                        {
                            buildings.Add(family, currentCity.investments.GetInvestment(family));
                        }

                        // A join brought these amounts in, so they are removed to reach the
                        // earlier total; a leave or kick took them out, so they are added back.
                        if (type == "add_member")
                        {
                            buildings[family] -= (long)kvp.Value;
                        }
                        else
                        {
                            buildings[family] += (long)kvp.Value;
                        }
                    }
                }
                else if (type == "city_invite")
                {
                    CityNotification notification = new CityNotification();
                    notifications.Add(notification);

                    notification.type = type;
                    notification.name = user;
                    notification.score = score;
                    notification.data = json["data"] as Dictionary<string, object>;
                }
                else if (type == CityNotification.USER_LOGIN_NOTIFICATION ||
                            type == CityNotification.CRAFT_HIGH_QUALITY_NOTIFICATION ||
                            type == CityNotification.USER_UNLOCK_RECIPE ||
                            type == CityNotification.USER_MASTER_RECIPE ||
                            type == CityNotification.USER_LEVELUP_NOTIFICATION ||
                            type == CityNotification.CHEST_RECIPE_NOTIFICATION ||
                            type == CityNotification.CHEST_RARE_NOTIFICATION ||
                            type == CityNotification.QUEST_ADVENTURE_BOSS_KILL_NOTIFICATION ||
                            type == CityNotification.ACHIEVEMENT_NOTIFICATION)
                {
                    // Activity events are listed only when isOfflineMerge is false.
                    if (!isOfflineMerge)
                    {
                        CityNotification notification = new CityNotification();
                        notifications.Add(notification);

                        notification.type = type;
                        notification.name = user;
                        notification.score = score;
                        notification.data = json["data"] as Dictionary<string, object>;
                    }
                }
            }

            // For each touched family still found in improvements, the earlier amount is compared
            // with the current one. Example: a current 500 with 300 of it replayed gives an
            // earlier 200; if the held top level's amount is 400, 200 is below it, so the building
            // went up. A drop reports down, a rise from 0 reports new, and a family no longer
            // among improvements reports removed.
            foreach (KeyValuePair<string, long> kvp in buildings)
            {
                string family = kvp.Key;

                if (currentCity.improvements.ContainsFamily(family))
                {
                    long investment = Game.instance.user.City.investments.GetInvestment(family);

                    if (buildings[family] > investment)
                    {
                        CityNotification building = new CityNotification();
                        building.name = Game.instance.text.GetText("city", true);
                        building.building.hasLeveledUp = true;
                        building.building.family = family;
                        building.type = CityNotification.CITY_BUILDING_DOWN_TYPE;
                        notifications.Add(building);
                    }
                    else if (buildings[family] < investment)
                    {
                        if (buildings[family] == 0)
                        {
                            CityNotification building = new CityNotification();
                            building.name = Game.instance.text.GetText("city", true);
                            building.building.hasLeveledUp = true;
                            building.building.family = family;
                            building.type = CityNotification.CITY_NEW_BUILDING;
                            notifications.Add(building);
                        }
                        else
                        {
                            ImprovementData improvementData = Game.instance.user.City.GetImprovementData(family);
                            // A rise whose earlier amount already reached the current top level's
                            // amount adds no notice.
                            if (buildings[family] < improvementData.amount)
                            {
                                CityNotification building = new CityNotification();
                                building.name = Game.instance.text.GetText("city", true);
                                building.building.hasLeveledUp = true;
                                building.building.family = family;
                                building.type = CityNotification.CITY_BUILDING_UP_TYPE;
                                notifications.Add(building);
                            }
                        }
                    }
                }
                else
                {
                    CityNotification building = new CityNotification();
                    building.name = Game.instance.text.GetText("city", true);
                    building.building.hasLeveledUp = false;
                    building.building.family = family;
                    building.type = CityNotification.CITY_BUILDING_REMOVED;
                    notifications.Add(building);
                }
            }

            // Only on an offline merge, and only when the local user's id is in the player's own
            // city kickList.
            if (isOfflineMerge && Game.instance.user.City.kickList.Contains(Game.instance.user.Id))
            {
                notifications.Add(new CityNotification()
                {
                    name = string.Empty,
                    type = CityNotification.CITY_USER_HAS_BEEN_KICKED,
                    data = new Dictionary<string, object>()
                    {
                        { "cityName", Game.instance.user.City.name.value }
                    }
                });
            }

            return notifications;
        }
    }
}
