/*
 * Network-synced boost with a uid and a completion time; it stays active until that time passes on
 * the local clock, and it resolves its improvement data lazily.
 */
namespace Bellanor
{
    using System;
    using System.Collections.Generic;

    [NetworkObjectMetaData]
    public class CityBoost : NetworkObject, IComparable
    {
        [NetworkObjectAttributeAlias("uid")]
        public string uid;

        [NetworkObjectAttributeAlias("secondsCompletedIn")]
        public FieldTime localCompleteAt;

        private ImprovementData _improvementData;

        public bool isActive
        {
            get
            {
                return (DateTime)this.localCompleteAt > DateTime.Now;
            }
        }

        public ImprovementData improvementData
        {
            get
            {
                if (this._improvementData == null)
                {
                    // Passes the boost uid as the family argument; a null result is not cached, so
                    // the lookup runs again on the next read.
                    this._improvementData = Game.instance.user.City.GetImprovementData(uid);
                }

                return _improvementData;
            }
        }

        public int CompareTo(object obj)
        {
            Dictionary<string, object> dict = obj as Dictionary<string, object>;
            return this.uid.CompareTo(dict["uid"]);
        }
    }
}
