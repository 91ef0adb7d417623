/*
 * Holds server-driven live-ops bonuses. LiveOps wraps a LiveOpsBonuses object, whose fields each
 * map a server alias, such as "craft_time_mult", to a LiveOpsBonus. Enumerable lets callers walk
 * every bonus together with its alias without naming each field.
 */
using System.Collections.Generic;
using Bellanor;

namespace Bellanor {
  [NetworkObjectMetaData]
  public class LiveOps : NetworkObject {
    [NetworkObjectAttributeAlias("bonuses")]
    public LiveOpsBonuses bonuses;
  }

  [NetworkObjectMetaData]
  public class LiveOpsBonuses: NetworkObject {
    [NetworkObjectAttributeAlias("visitor_xp_mult")]
    public LiveOpsBonus visitorXpMultiplier;
    [NetworkObjectAttributeAlias("visitor_energy_mult")]
    public LiveOpsBonus visitorEnergyMultiplier;
    [NetworkObjectAttributeAlias("visitor_surcharge_mult")]
    public LiveOpsBonus visitorSurchargeMultiplier;
    [NetworkObjectAttributeAlias("quest_time_mult")]
    public LiveOpsBonus questTimeMultiplier;
    [NetworkObjectAttributeAlias("quest_brk_chance_mult")]
    public LiveOpsBonus questBreakChanceMultiplier;
    [NetworkObjectAttributeAlias("craft_time_mult")]
    public LiveOpsBonus craftTimeMultiplier;
    [NetworkObjectAttributeAlias("fusion_time_mult")]
    public LiveOpsBonus fusionTimeMultiplier;
    [NetworkObjectAttributeAlias("visitor_rate_mult")]
    public LiveOpsBonus visitorRateMultiplier;
    [NetworkObjectAttributeAlias("quest_chest_drop_mult")]
    public LiveOpsBonus questChestDropMultiplier;
    [NetworkObjectAttributeAlias("quest_si_drop_mult")]
    public LiveOpsBonus questSpecialItemDropMultiplier;
    [NetworkObjectAttributeAlias("quest_key_drop_mult")]
    public LiveOpsBonus questKeyDropMulti;

    /// <summary>
    /// Pairs are yielded lazily in declaration order, so each enumeration reads the fields' current
    /// values. Each key repeats the field's alias. A new bonus field needs its own yield line here,
    /// or enumeration will skip it.
    /// </summary>
    public IEnumerable<KeyValuePair<string, LiveOpsBonus>> Enumerable {
      get {
        yield return new KeyValuePair<string, LiveOpsBonus>("visitor_xp_mult", visitorXpMultiplier);
        yield return new KeyValuePair<string, LiveOpsBonus>("visitor_energy_mult", visitorEnergyMultiplier);
        yield return new KeyValuePair<string, LiveOpsBonus>("visitor_surcharge_mult", visitorSurchargeMultiplier);
        yield return new KeyValuePair<string, LiveOpsBonus>("quest_time_mult", questTimeMultiplier);
        yield return new KeyValuePair<string, LiveOpsBonus>("quest_brk_chance_mult", questBreakChanceMultiplier);
        yield return new KeyValuePair<string, LiveOpsBonus>("craft_time_mult", craftTimeMultiplier);
        yield return new KeyValuePair<string, LiveOpsBonus>("fusion_time_mult", fusionTimeMultiplier);
        yield return new KeyValuePair<string, LiveOpsBonus>("visitor_rate_mult", visitorRateMultiplier);
        yield return new KeyValuePair<string, LiveOpsBonus>("quest_chest_drop_mult", questChestDropMultiplier);
        yield return new KeyValuePair<string, LiveOpsBonus>("quest_si_drop_mult", questSpecialItemDropMultiplier);
        yield return new KeyValuePair<string, LiveOpsBonus>("quest_key_drop_mult", questKeyDropMulti);
      }
    }
  }
}
