/*
 * One player's entry in a city-vs-city building. It holds the claimed-reward string, contribution
 * and investment counts, points, and PvP tickets, lives and results. The rewards string has one
 * character per CVC level, with '1' meaning claimed. The claim helpers bound the index by the
 * number of CVC levels from game data. CompareTo matches entries by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

namespace Bellanor {
[NetworkObjectMetaData]
public class CvcMember : NetworkObject, IComparable {
  [NetworkObjectAttributeAlias("id")]
  public string id;
  [NetworkObjectAttributeAlias("rewards")]
  public Field<string> rewards;
  [NetworkObjectAttributeAlias("gemsInvestmentClicks")]
  public Field<int> gemsInvestmentClicks;
  [NetworkObjectAttributeAlias("goldInvestmentClicks")]
  public Field<int> goldInvestmentClicks;
  [NetworkObjectAttributeAlias("freeContribSets")]
  public Field<int> freeContribSets;
  [NetworkObjectAttributeAlias("paidContribSets")]
  public Field<int> paidContribSets;
  [NetworkObjectAttributeAlias("dp")]
  public Field<long> dp;
	[NetworkObjectAttributeAlias("hasLbPrizes")]
	public Field<bool> hasClaimedLeaderboardPrizes;
	[NetworkObjectAttributeAlias("pvpResults")]
	public string pvpResults;

	[NetworkObjectAttributeAlias("pvpLives")]
	public Field<int> pvpLives;
	[NetworkObjectAttributeAlias("paidPvpTickets")]
	public Field<int> paidPvpTickets;
	[NetworkObjectAttributeAlias("freePvpTickets")]
	public Field<int> freePvpTickets;
	[NetworkObjectAttributeAlias("pvpPurchaseClicks")]
	public Field<int> pvpPurchaseClicks;
	[NetworkObjectAttributeAlias("winsSinceCrushingDefeat")]
	public Field<int> winsSinceCrushingDefeat;

  [NetworkObjectAttributeAlias("contribDailyPurchaseCount")]
  public Field<int> contribDailyPurchaseCount;
  [NetworkObjectAttributeAlias("contribDailyBonusCount")]
  public Field<int> contribDailyBonusCount;

  public CvcMember() {
  }

  /// <summary>
  /// Indexes outside 0 to cvcLevels.Count - 1 count as unclaimed instead of being read.
  /// </summary>
  public bool IsRewardClaimed(int index) {
    if (index < 0 || index > Game.instance.data.cvcLevels.Count - 1) return false;
    string rewardData = rewards.value;
    return rewardData[index] == '1';
  }

  /// <summary>
  /// Out-of-range indexes are ignored. Otherwise the one character is replaced and the whole string
  /// is stored back.
  /// </summary>
  public void SetRewardClaimed(int index) {
    if (index < 0 || index > Game.instance.data.cvcLevels.Count - 1) return;
  
    StringBuilder tmp = new StringBuilder(rewards.value);
    tmp[index] = '1';
    rewards.value = tmp.ToString();
  }

  /// <summary>
  /// The argument must be a dictionary with an "id" entry. Any other object makes the "as" cast
  /// yield null.
  /// </summary>
  public int CompareTo(object obj) {
    Dictionary<string, object> a = obj as Dictionary<string, object>;
    return id.CompareTo(a["id"]);
  }
}
}
