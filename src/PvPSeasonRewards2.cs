/*
 * Reads rank and gems as ints, then five strings: iconName and reward1 through reward4. The
 * rewards stay as raw strings.
 */
using System.IO;

namespace Bellanor
{
public class PvPSeasonRewards2
{
public int rank;
public int gems;
public string iconName;
public string reward1;
public string reward2;
public string reward3;
public string reward4;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.rank = reader.ReadInt32();
this.gems = reader.ReadInt32();
this.iconName = reader.ReadString();
this.reward1 = reader.ReadString();
this.reward2 = reader.ReadString();
this.reward3 = reader.ReadString();
this.reward4 = reader.ReadString();
}
}
}
