/*
 * Reads rank and gems as 4-byte ints, then iconName as a string.
 */
using System.IO;

namespace Bellanor
{
public class PvPSeasonRewards
{
public int rank;
public int gems;
public string iconName;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.rank = reader.ReadInt32();
this.gems = reader.ReadInt32();
this.iconName = reader.ReadString();
}
}
}
