/*
 * Reads elo, runCost and skipBaseCost as ints, then bag as a string, then coinLevel as an int,
 * then league as a string.
 */
using System.IO;

namespace Bellanor
{
public class PvPEloLevelData
{
public int elo;
public int runCost;
public int skipBaseCost;
public string bag;
public int coinLevel;
public string league;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.elo = reader.ReadInt32();
this.runCost = reader.ReadInt32();
this.skipBaseCost = reader.ReadInt32();
this.bag = reader.ReadString();
this.coinLevel = reader.ReadInt32();
this.league = reader.ReadString();
}
}
}
