/*
 * Synced record of one daily goal. It holds short type codes, a target, required and current
 * quantities, a streak, a start time and a local finish time. Its static data is looked up by uid.
 */
using Bellanor;

namespace Bellanor {
[NetworkObjectMetaData]
public class DailyGoal : NetworkObject {
  public const string TYPE_SELL_ITEM = "si";
  public const string TYPE_SELL_TYPE = "st";
  public const string TYPE_CRAFT_ITEM = "ci";
  public const string TYPE_CRAFT_TYPE = "ct";
  public const string TYPE_QUEST_START = "qt";
  public const string TYPE_QUEST_SI = "qs";
  public const string TYPE_CITY_INVEST = "cv";
  public const string TYPE_TRADE_BUY = "tb";
  public const string TYPE_TRADE_FILL = "tf";

  [NetworkObjectAttributeAlias("uid")]public string uid;
  [NetworkObjectAttributeAlias("type")]public string type;
  [NetworkObjectAttributeAlias("what")]public string what;
  [NetworkObjectAttributeAlias("quan")]public long quantity;
  [NetworkObjectAttributeAlias("ext")]public long extra;
  [NetworkObjectAttributeAlias("curr")]public long current;
  [NetworkObjectAttributeAlias("streak")]public long streak;
  [NetworkObjectAttributeAlias("start")]public long start;
  [NetworkObjectAttributeAlias("secondsEndsIn")]public FieldTime localFinishAt;

  public DailyGoal() {
  }

  public DailyGoalData data {
    get {
      // An empty or null uid yields null instead of a lookup.
      return !string.IsNullOrEmpty(uid) ? Game.instance.data.dailygoals[uid] : null;
    }
  }
}
}
