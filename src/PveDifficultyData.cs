/*
 * Reads eight 4-byte ints in declared order: required, recommended, minLoot, maxLoot, lootCost,
 * xp, tier and level. Any change to the writer's order swaps these values without raising an
 * error.
 */
using System.IO;

namespace Bellanor
{
public class PveDifficultyData
{
public int required;
public int recommended;
public int minLoot;
public int maxLoot;
public int lootCost;
public int xp;
public int tier;
public int level;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.required = reader.ReadInt32();
this.recommended = reader.ReadInt32();
this.minLoot = reader.ReadInt32();
this.maxLoot = reader.ReadInt32();
this.lootCost = reader.ReadInt32();
this.xp = reader.ReadInt32();
this.tier = reader.ReadInt32();
this.level = reader.ReadInt32();
}
}
}
