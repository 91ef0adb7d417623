/*
 * Reads points as an 8-byte long, then hash as a length-prefixed string.
 */
using System.IO;

namespace Bellanor
{
public class CvcContributeData
{
public long points;
public string hash;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.points = reader.ReadInt64();
this.hash = reader.ReadString();
}
}
}
