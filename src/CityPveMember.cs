/*
 * One member's progress in the city's current PvE event. The rewards string holds one character
 * per tier, with '1' meaning the tier's reward is claimed. PveInfo is rebuilt whenever the city
 * switches to a different PveUid.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Bellanor {
[NetworkObjectMetaData]
public class CityPveMember : NetworkObject, IComparable {
  [NetworkObjectAttributeAlias("id")]
  public string id;
  [NetworkObjectAttributeAlias("item")]
  public Field<long> itemsGathered;
  [NetworkObjectAttributeAlias("max")]
  public Field<long> rewardMax;
  [NetworkObjectAttributeAlias("rewards")]
  public Field<string> rewards;

  public CityPveMember() {
  }

  private PveInfo _pveInfo;
  private PveInfo pveInfo {
    get {
      City city = Game.instance.user.City;
      if (!string.IsNullOrEmpty(city.pveUid)) {
        // With no PveUid, the previous cached value, or null, is returned unchanged.
        if (_pveInfo == null || _pveInfo.pveData.uid != city.pveUid) {
          _pveInfo = new PveInfo(Game.instance.data.FindPve(city.pveUid));
        }
      }
      return _pveInfo;
    }
  }

  public bool hasUnclaimedRewards {
    get {
      // A positive rewardMax caps the scan. Otherwise the scan covers every PvE level.
      long count = (rewardMax > 0) ? rewardMax.value : Game.instance.data.pveLevels.Count;
      for (int i = 0; i <= count; i++) {
        // The scan stops at the first locked tier or the first tier at or above currentTier.
        // Example: currentTier 3 with rewards "100…" finds tier 1 unclaimed and returns true.
        if (!pveInfo.IsTierUnlocked(i) || pveInfo.currentTier <= i) break;
        if (!IsRewardClaimed(i)) return true;
      }
      
      return false;
    }
  }

  public bool IsRewardClaimed(int index) {
    if (index < 0 || index > pveInfo.pveData.rewards.Count - 1) return false;
    string rewardData = rewards.value;
    return rewardData[index] == '1';
  }

  public void SetRewardClaimed(int index) {
    if (index < 0 || index > pveInfo.pveData.rewards.Count - 1) return;
  
    // Only one character changes. The whole string is then written back to the synced field.
    StringBuilder tmp = new StringBuilder(rewards.value);
    tmp[index] = '1';
    rewards.value = tmp.ToString();
  }

  public int CompareTo(object obj) {
    Dictionary<string, object> a = obj as Dictionary<string, object>;
    return id.CompareTo(a["id"]);
  }
}
}
