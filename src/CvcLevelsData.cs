/*
 * Reads cap as an 8-byte long, then hash as a length-prefixed string.
 */
using System.IO;

namespace Bellanor
{
public class CvcLevelsData
{
public long cap;
public string hash;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.cap = reader.ReadInt64();
this.hash = reader.ReadString();
}
}
}
