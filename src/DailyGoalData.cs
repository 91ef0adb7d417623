/*
 * Reads three length-prefixed strings in order: uid, type and description.
 */
using System.IO;

namespace Bellanor
{
public class DailyGoalData
{
public string uid;
public string type;
public string description;

public void DeSerialize(System.IO.BinaryReader reader)
{
this.uid = reader.ReadString();
this.type = reader.ReadString();
this.description = reader.ReadString();
}
}
}
