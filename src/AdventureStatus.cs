/*
 * Holds one player's progress through an adventure, synced by its uid, boss, clears and last
 * fields. The boss field counts the bosses already beaten, so the next boss is boss + 1. Threshold
 * and boss multipliers are chosen by that next boss number, from 1 to 5. The adventure data is
 * fetched once and cached.
 */
using Bellanor;

namespace Bellanor {
[NetworkObjectMetaData]
public class AdventureStatus : NetworkObject {
  [NetworkObjectAttributeAlias("uid")]
  public Field<string> uid;
  [NetworkObjectAttributeAlias("boss")]
  public Field<long> boss;
  [NetworkObjectAttributeAlias("clears")]
  public Field<long> clears;
  [NetworkObjectAttributeAlias("last")]
  public Field<long> last;

  private AdventureData _advData;
  public AdventureData adventureData {
    get {
      // The cache keys on the first uid read, so a later uid change does not refresh it.
      if (_advData == null) {
        _advData = Game.instance.data.FindAdventure(uid);
      }
      return _advData;
    }
  }

  public AdventureRewardData rewardData {
    get {
      return Game.instance.data.FindAdventureRewardData(uid, boss);
    }
  }

  public bool isCompleted {
    // Example: boss 4 gives 5, which is not completed. Boss 5 gives 6, which is completed.
    get { return boss + 1 > 5; }
  }

  public int threshold {
    get {
      // Example: boss 2 gives boss number 3, so ex3 is returned. Past 5 the result is -1.
      long bossNumber = boss + 1;
      if (bossNumber == 1) {
        return adventureData.ex1;
      } else if (bossNumber == 2) {
        return adventureData.ex2;
      } else if (bossNumber == 3) {
        return adventureData.ex3;
      } else if (bossNumber == 4) {
        return adventureData.ex4;
      } else if (bossNumber == 5) {
        return adventureData.ex5;
      } else {
        return -1;
      }
    }
  }

  public bool canBattleBoss {
    get {
      // A missing "<uid>_max_boss" modifier blocks the battle and avoids a missing-key lookup
      // below.
      if (!Game.instance.user.Modifier.value.ContainsKey(adventureData.uid + "_max_boss")) return false;
      // Example: with boss 2, the player may fight once clears reaches ex3 and the modifier is at
      // least 2.
      return !isCompleted &&
          clears >= threshold &&
          System.Convert.ToInt64(Game.instance.user.Modifier.value[adventureData.uid + "_max_boss"]) >= boss;
    }
  }

  /// <summary>
  /// Boss fights use the next boss number. Exploration uses boss directly, with 1f before any boss
  /// is beaten. Out-of-range values give -1.
  /// </summary>
  public float GetDifficultyMultiplier(bool isBoss) {
    if (isBoss) {
      long bossNumber = boss + 1;
      if (bossNumber == 1) {
        return Game.instance.data.Constants.boss1Mult;
      } else if (bossNumber == 2) {
        return Game.instance.data.Constants.boss2Mult;
      } else if (bossNumber == 3) {
        return Game.instance.data.Constants.boss3Mult;
      } else if (bossNumber == 4) {
        return Game.instance.data.Constants.boss4Mult;
      } else if (bossNumber == 5) {
        return Game.instance.data.Constants.boss5Mult;
      }
    } else {
      if (boss == 0) {
        return 1f;
      } else if (boss == 1) {
        return Game.instance.data.Constants.explore1Mult;
      } else if (boss == 2) {
        return Game.instance.data.Constants.explore2Mult;
      } else if (boss == 3) {
        return Game.instance.data.Constants.explore3Mult;
      } else if (boss == 4) {
        return Game.instance.data.Constants.explore4Mult;
      } else if (boss == 5) {
        return Game.instance.data.Constants.explore5Mult;
      }
    }
    return -1;
  }

  public static AdventureRewardData GetRewardData(string uid) {
    return Game.instance.data.FindAdventureRewardData(uid, 0);
  }
}
}
