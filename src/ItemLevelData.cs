/*
 * Reads three 4-byte ints in order: value, xp and fusionTime.
 */
using System.IO;

namespace Bellanor
{
public class ItemLevelData
{
public int value;
public int xp;
public int fusionTime;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.value = reader.ReadInt32();
this.xp = reader.ReadInt32();
this.fusionTime = reader.ReadInt32();
}
}
}
