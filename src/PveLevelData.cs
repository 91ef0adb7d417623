/*
 * Reads cap and mLevel as two 8-byte longs, in that order.
 */
using System.IO;

namespace Bellanor
{
public class PveLevelData
{
public long cap;
public long mLevel;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.cap = reader.ReadInt64();
this.mLevel = reader.ReadInt64();
}
}
}
