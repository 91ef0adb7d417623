/*
 * Reads four 4-byte ints in order: winStreak, then the points for grand victory, victory and
 * defeat.
 */
using System.IO;

namespace Bellanor
{
public class CvcDominateMatchMakingData
{
public int winStreak;
public int dpGrandvictory;
public int dpVictory;
public int dpDefeat;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.winStreak = reader.ReadInt32();
this.dpGrandvictory = reader.ReadInt32();
this.dpVictory = reader.ReadInt32();
this.dpDefeat = reader.ReadInt32();
}
}
}
