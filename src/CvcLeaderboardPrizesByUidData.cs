/*
 * Reads a uid, then a list of prize entries, then a hash. Each entry in the list deserializes
 * itself from the same reader in sequence.
 */
using System.IO;

namespace Bellanor
{
public class CvcLeaderboardPrizesByUidData
{
public string uid;
public System.Collections.Generic.List< CvcLeaderboardPrizesData > prizes;
public string hash;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.uid = reader.ReadString();
// The count is an unsigned 16-bit value, so the list holds at most 65535 entries.
int prizes_length = (int)reader.ReadUInt16();
this.prizes = new System.Collections.Generic.List< CvcLeaderboardPrizesData >(prizes_length);
for (int i = 0; i < prizes_length; i++)
{
CvcLeaderboardPrizesData val = new CvcLeaderboardPrizesData();
val.DeSerialize(reader);
this.prizes.Add(val);
}
this.hash = reader.ReadString();
}
}
}
