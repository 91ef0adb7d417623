/*
 * Display notification built by City.MergeNotifications, holding a type from the constants below,
 * a name, a score and one payload. The payload lives in a single object field read through four
 * views, so which view works depends on which one was set or read first.
 */
namespace Bellanor
{
    using System.Collections.Generic;

    public class CityNotification
    {
        public const string INVESTMENT_TYPE = "investment";
        public const string ADD_CITY_MEMBER_TYPE = "add_member";
        public const string CITY_BUILDING_UP_TYPE = "building_up";
        public const string CITY_BUILDING_DOWN_TYPE = "building_down";
        public const string CITY_BUILDING_REMOVED = "building_removed";
        public const string CITY_NEW_BUILDING = "building_new";

        public const string USER_LOGIN_NOTIFICATION = "user_login";
        public const string CRAFT_HIGH_QUALITY_NOTIFICATION = "craft_high_quality";
        public const string USER_UNLOCK_RECIPE = "user_unlock_recipe";
        public const string USER_MASTER_RECIPE = "user_master_recipe";
        public const string USER_LEVELUP_NOTIFICATION = "user_levelup";
        public const string CHEST_RECIPE_NOTIFICATION = "chest_notification";
        public const string CHEST_RARE_NOTIFICATION = "chest_rare";
        public const string QUEST_ADVENTURE_BOSS_KILL_NOTIFICATION = "adventure_boss_kill";
        public const string ACHIEVEMENT_NOTIFICATION = "achievement_notification";

        public const string CITY_INVITE_MEMBER_NOTIFICATION = "city_invite";
        public const string CITY_KICK_MEMBER_NOTIFICATION = "city_kick";
        public const string CITY_LEAVE_MEMBER_NOTIFICATION = "city_leave";
        public const string CITY_USER_HAS_BEEN_KICKED = "city_user_kicked";
        public string type;
        public string name;
        public long score;
        /// <summary>
        /// Holds a data dictionary, a PlayerInvestment, a PlayerInvestments or a CityBuilding,
        /// never more than one at a time.
        /// </summary>
        private object _data;

        /// <summary>
        /// Returns null when _data holds one of the nested payload classes.
        /// </summary>
        public Dictionary<string, object> data
        {
            get
            {
                return this._data as Dictionary<string, object>;
            }
            set
            {
                this._data = value;
            }
        }

        /// <summary>
        /// Each typed getter creates its payload when _data is empty and returns null when another
        /// type already occupies it; once building has been read, for example, playerInvestment
        /// returns null.
        /// </summary>
        public PlayerInvestment playerInvestment
        {
            get
            {
                if (this._data == null)
                {
                    this._data = new PlayerInvestment();
                }
                return this._data is PlayerInvestment ? this._data as PlayerInvestment : null;
            }
        }

        public PlayerInvestments playerInvestments
        {
            get
            {
                if (this._data == null)
                {
                    this._data = new PlayerInvestments();
                }
                return this._data is PlayerInvestments ? this._data as PlayerInvestments : null;
            }
        }

        public CityBuilding building
        {
            get
            {
                if (this._data == null)
                {
                    this._data = new CityBuilding();
                }

                return this._data is CityBuilding ? this._data as CityBuilding : null;
            }
        }

        public class PlayerInvestment
        {
            public long total;
            public string family;
        }

        public class PlayerInvestments
        {
            public Dictionary<string, object> investments = new Dictionary<string, object>();

            /// <summary>
            /// Yields only values boxed as long, skipping every other type.
            /// </summary>
            public IEnumerable<long> GetEnumerable()
            {
                foreach (object element in investments.Values)
                {
                    if (element is long)
                    {
                        yield return (long)element;
                    }
                }
            }
        }

        public class CityBuilding
        {
            public bool hasLeveledUp;
            public string family;
        }
    }
}
