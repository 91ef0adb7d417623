/*
 * Holds tuning constants for the Cvc contribute, invest and dominate modes, filled from a binary
 * stream by DeSerialize. Reads are positional with no field tags, so the order in DeSerialize must
 * match the writer exactly. One extra or missing read shifts every later value. Each int and float
 * takes four bytes.
 */
using System.IO;

namespace Bellanor
{
public class CvcConstantsData
{
/// <summary>
/// Settings for the contribute mode: refill count, gem price, slot count and invest point rates.
/// </summary>
public int cvcContributeDailyRefillCount;
public int cvcContributePurchaseGemCost;
public int cvcContributeMaxSlots;
public int cvcInvestPointsGems;
public int cvcInvestPointsGold;
/// <summary>
/// Seventeen float modifiers, Q0 through Q16, read back to back.
/// </summary>
public float cvcContributePointsModifierQ0;
public float cvcContributePointsModifierQ1;
public float cvcContributePointsModifierQ2;
public float cvcContributePointsModifierQ3;
public float cvcContributePointsModifierQ4;
public float cvcContributePointsModifierQ5;
public float cvcContributePointsModifierQ6;
public float cvcContributePointsModifierQ7;
public float cvcContributePointsModifierQ8;
public float cvcContributePointsModifierQ9;
public float cvcContributePointsModifierQ10;
public float cvcContributePointsModifierQ11;
public float cvcContributePointsModifierQ12;
public float cvcContributePointsModifierQ13;
public float cvcContributePointsModifierQ14;
public float cvcContributePointsModifierQ15;
public float cvcContributePointsModifierQ16;
/// <summary>
/// Point values for chests of each type.
/// </summary>
public int cvcContributePointsChestWood;
public int cvcContributePointsChestLeather;
public int cvcContributePointsChestIron;
public int cvcContributePointsChestGold;
public int cvcContributePointsChestMagic;
public int cvcContributePointsChestDwarvish;
public int cvcContributePointsChestPrimal;
/// <summary>
/// Point values for bags of each type.
/// </summary>
public int cvcContributePointsBagTreasure;
public int cvcContributePointsBagMysterious;
public int cvcContributePointsBagWondrous;
public int cvcContributePointsBagLegendary;
public int cvcContributeSetsPerPurchase;
/// <summary>
/// Dominate mode settings: points per battle result, refills, opponent limits, run and life counts,
/// and cooldown.
/// </summary>
public int cvcDominateGrandvictoryDp;
public int cvcDominateVictoryDp;
public int cvcDominateDefeatDp;
public int cvcDominateCrushingdefeatDp;
public int cvcDominateDailyRefillCount;
public int cvcDominateLastOpponentCooldownHours;
public int cvcDominateLastOpponentMax;
public int cvcDominateMaxArena;
public int cvcDominateMaxRuns;
public int cvcDominateFreeLives;
public int cvcDominatePaidLives;
public int cvcDominateCooldown;

/// <summary>
/// Reads fields in the order they are declared. There are 5 ints, then 17 floats, then 12 ints for
/// chests and bags, then 13 more ints.
/// </summary>
public void DeSerialize(System.IO.BinaryReader reader)
{
this.cvcContributeDailyRefillCount = reader.ReadInt32();
this.cvcContributePurchaseGemCost = reader.ReadInt32();
this.cvcContributeMaxSlots = reader.ReadInt32();
this.cvcInvestPointsGems = reader.ReadInt32();
this.cvcInvestPointsGold = reader.ReadInt32();
// From here through Q16 the values are 4-byte floats read with ReadSingle.
this.cvcContributePointsModifierQ0 = reader.ReadSingle();
this.cvcContributePointsModifierQ1 = reader.ReadSingle();
this.cvcContributePointsModifierQ2 = reader.ReadSingle();
this.cvcContributePointsModifierQ3 = reader.ReadSingle();
this.cvcContributePointsModifierQ4 = reader.ReadSingle();
this.cvcContributePointsModifierQ5 = reader.ReadSingle();
this.cvcContributePointsModifierQ6 = reader.ReadSingle();
this.cvcContributePointsModifierQ7 = reader.ReadSingle();
this.cvcContributePointsModifierQ8 = reader.ReadSingle();
this.cvcContributePointsModifierQ9 = reader.ReadSingle();
this.cvcContributePointsModifierQ10 = reader.ReadSingle();
this.cvcContributePointsModifierQ11 = reader.ReadSingle();
this.cvcContributePointsModifierQ12 = reader.ReadSingle();
this.cvcContributePointsModifierQ13 = reader.ReadSingle();
this.cvcContributePointsModifierQ14 = reader.ReadSingle();
this.cvcContributePointsModifierQ15 = reader.ReadSingle();
this.cvcContributePointsModifierQ16 = reader.ReadSingle();
// Back to 4-byte ints for the remaining fields.
this.cvcContributePointsChestWood = reader.ReadInt32();
this.cvcContributePointsChestLeather = reader.ReadInt32();
this.cvcContributePointsChestIron = reader.ReadInt32();
this.cvcContributePointsChestGold = reader.ReadInt32();
this.cvcContributePointsChestMagic = reader.ReadInt32();
this.cvcContributePointsChestDwarvish = reader.ReadInt32();
this.cvcContributePointsChestPrimal = reader.ReadInt32();
this.cvcContributePointsBagTreasure = reader.ReadInt32();
this.cvcContributePointsBagMysterious = reader.ReadInt32();
this.cvcContributePointsBagWondrous = reader.ReadInt32();
this.cvcContributePointsBagLegendary = reader.ReadInt32();
this.cvcContributeSetsPerPurchase = reader.ReadInt32();
// The dominate block is read last.
this.cvcDominateGrandvictoryDp = reader.ReadInt32();
this.cvcDominateVictoryDp = reader.ReadInt32();
this.cvcDominateDefeatDp = reader.ReadInt32();
this.cvcDominateCrushingdefeatDp = reader.ReadInt32();
this.cvcDominateDailyRefillCount = reader.ReadInt32();
this.cvcDominateLastOpponentCooldownHours = reader.ReadInt32();
this.cvcDominateLastOpponentMax = reader.ReadInt32();
this.cvcDominateMaxArena = reader.ReadInt32();
this.cvcDominateMaxRuns = reader.ReadInt32();
this.cvcDominateFreeLives = reader.ReadInt32();
this.cvcDominatePaidLives = reader.ReadInt32();
this.cvcDominateCooldown = reader.ReadInt32();
}
}
}
