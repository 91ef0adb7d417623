/*
 * One synced city member with profile fields, vote and sign-in times; for the local player, the
 * current properties return the user's live data instead of the synced copies.
 */
namespace Bellanor
{
    using System;
    using System.Collections.Generic;

    [NetworkObjectMetaData]
    public class CityMember : NetworkObject, IComparable
    {
        [NetworkObjectAttributeAlias("name")]
        public string name;

        [NetworkObjectAttributeAlias("playername")]
        public string playername;

        [NetworkObjectAttributeAlias("id")]
        public string id;

        [NetworkObjectAttributeAlias("signin")]
        public string signin;

        [NetworkObjectAttributeAlias("signout")]
        public string signout;

        [NetworkObjectAttributeAlias("level")]
        public long level;

        [NetworkObjectAttributeAlias("xp")]
        public long xp;

        [NetworkObjectAttributeAlias("vote")]
        public string vote;

        [NetworkObjectAttributeAlias("shopkeeper")]
        public Shopkeeper shopkeeper;

        [NetworkObjectAttributeAlias("achStats")]
        public AchievementStats achievementStats;

        /// <summary>
        /// Tri-state cache: -1 means not computed, 0 means this member is the local user, 1 means
        /// anyone else; it is set on the first read of isUser, so a later id change is not seen.
        /// </summary>
        private int _isUser = -1;

        public bool isFake
        {
            get;
            set;
        }

        public bool isUser
        {
            get
            {
                if (this._isUser == -1)
                {
                    this._isUser = Game.instance.user.Id == this.id ? 0 : 1;
                }
                return this._isUser == 0;
            }
        }

        /// <summary>
        /// Each current property returns the user's live value when isUser is true and the synced
        /// field otherwise.
        /// </summary>
        public long currentLevel
        {
            get
            {
                return this.isUser ? Game.instance.user.Level : this.level;
            }
        }

        public long currentXp
        {
            get
            {
                return this.isUser ? Game.instance.user.Xp : this.xp;
            }
        }

        public Shopkeeper currentShopkeeper
        {
            get
            {
                return this.isUser ? Game.instance.user.Shopkeeper : this.shopkeeper;
            }
        }

        public AchievementStats currentAchievementStats
        {
            get
            {
                return this.isUser ? Game.instance.user.AchievementStats : this.achievementStats;
            }
        }

        /// <summary>
        /// Compares id with the id entry of a dictionary; obj must be a Dictionary&lt;string,
        /// object&gt; holding id, or the lookup throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            Dictionary<string, object> dict = obj as Dictionary<string, object>;
            return this.id.CompareTo(dict["id"]);
        }
    }
}
