/*
 * Reads a 16-bit word count followed by that many length-prefixed strings. The list is sized to
 * that count up front.
 */
using System.IO;

namespace Bellanor
{
public class ProfanityData
{
public System.Collections.Generic.List< string > bannedWords;

public void DeSerialize(System.IO.BinaryReader reader)
{
// A count of zero leaves an empty list, never null.
int bannedWords_length = (int)reader.ReadUInt16();
this.bannedWords = new System.Collections.Generic.List< string >(bannedWords_length);
for (int i = 0; i < bannedWords_length; i++)
{
var val = reader.ReadString();
this.bannedWords.Add(val);
}
}
}
}
