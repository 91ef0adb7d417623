/*
 * A synced city-vs-city building with its timing, points and member list. Each member's rewards
 * string marks claimed tiers with '1'. Both reward checks find the current user's entry by id, and
 * they report false when the CVC data or that entry is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text;

namespace Bellanor {
[NetworkObjectMetaData]
public class CvcBuilding : NetworkObject, IComparable {
	[NetworkObjectAttributeAlias("uid")]
	public string uid;
	[NetworkObjectAttributeAlias("start")]
	public Field<long> start;
	[NetworkObjectAttributeAlias("end")]
	public Field<long> end;
  [NetworkObjectAttributeAlias("ended")]
  public Field<bool> ended;
	[NetworkObjectAttributeAlias("dp")]
	public Field<long> dp;
	[NetworkObjectAttributeAlias("members")]
	public FieldList<CvcMember> members;

	[NetworkObjectAttributeAlias("contribDailyCat")]
	public Field<string> contribDailyCat;
	[NetworkObjectAttributeAlias("contribDailyCatResetTimeStamp")]
	public Field<long> contribDailyCatResetTimeStamp;

	public CvcBuilding() {
	}

  public bool hasUnclaimedRewards {
    get {
      CvcData dataCvc = Game.instance.data.FindCvc(uid);
      if (dataCvc != null) {
        CvcInfo infoCvc = new CvcInfo(dataCvc);
        long count = Game.instance.data.cvcLevels.Count;
        // More than one entry with the user's id makes SingleOrDefault throw.
        CvcMember member = members.SingleOrDefault(x => x.id == Game.instance.user.Id);
        if (member != null) {
          for (int i = 0; i <= count; i++) {
            // Only tiers below the building's current tier are checked. The first unclaimed tier
            // returns true.
            if (infoCvc.currentTier <= i) break;
            if (!member.IsRewardClaimed(i)) {
              return true;
            }
          }
        }
      }
      return false;
    }
  }

	public bool AreAllRewardsClaimed()
	{
		string tmp = string.Empty;
		CvcData dataCvc = Game.instance.data.FindCvc(uid);
		if (dataCvc != null) {
			CvcInfo infoCvc = new CvcInfo(dataCvc);
			CvcMember member = members.SingleOrDefault(x => x.id == Game.instance.user.Id);
			if (member != null) {
				// The expected string has one character per CVC level: '1' where IsItemPastCap
				// holds and '0' elsewhere.
				StringBuilder rewards = new StringBuilder(string.Empty, Game.instance.data.cvcLevels.Count);
				for (int i = 0; i < Game.instance.data.cvcLevels.Count; i++)
				{
					if (infoCvc.IsItemPastCap(i)) {
						rewards.Append("1");
					} else {
						rewards.Append("0");
					}
				}
				tmp = rewards.ToString();
				// The comparison is exact. Example: with three levels and the first two past cap,
				// only "110" matches. "111" does not.
				return member.rewards.value == tmp;
			}
			return false;
		}
		return false;
	}

	public int CompareTo(object obj) {
		Dictionary<string, object> a = obj as Dictionary<string, object>;
		return uid.CompareTo(a["uid"]);
	}
}
}
