/*
 * Reads cost as an 8-byte long, then hash as a length-prefixed string.
 */
using System.IO;

namespace Bellanor
{
public class CvcDominateGemsData
{
public long cost;
public string hash;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.cost = reader.ReadInt64();
this.hash = reader.ReadString();
}
}
}
