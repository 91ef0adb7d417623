/*
 * Reads uid and type as strings, then six ints, then six strings, then hash. All six quantities
 * come before any of the exchange strings. Each quantityN presumably pairs with exchangeN by
 * number, but the stream does not interleave them, so reordering the reads would misassign both
 * groups.
 */
using System.IO;

namespace Bellanor
{
public class TransmuterData
{
public string uid;
public string type;
public int quantity1;
public int quantity2;
public int quantity3;
public int quantity4;
public int quantity5;
public int quantity6;
public string exchange1;
public string exchange2;
public string exchange3;
public string exchange4;
public string exchange5;
public string exchange6;
public string hash;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.uid = reader.ReadString();
this.type = reader.ReadString();
this.quantity1 = reader.ReadInt32();
this.quantity2 = reader.ReadInt32();
this.quantity3 = reader.ReadInt32();
this.quantity4 = reader.ReadInt32();
this.quantity5 = reader.ReadInt32();
this.quantity6 = reader.ReadInt32();
this.exchange1 = reader.ReadString();
this.exchange2 = reader.ReadString();
this.exchange3 = reader.ReadString();
this.exchange4 = reader.ReadString();
this.exchange5 = reader.ReadString();
this.exchange6 = reader.ReadString();
this.hash = reader.ReadString();
}
}
}
