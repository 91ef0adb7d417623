/*
 * Reads scaling as a 4-byte float, then cost as an 8-byte long.
 */
using System.IO;

namespace Bellanor
{
public class CvcContributeScalingData
{
public float scaling;
public long cost;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.scaling = reader.ReadSingle();
this.cost = reader.ReadInt64();
}
}
}
