/*
 * Reads ten fields in order: uid, then priority as an int, then eight strings. The strings are
 * usd, the five content fields, heroes and hash. The content fields stay unparsed strings.
 */
using System.IO;

namespace Bellanor
{
public class SubscriptionPackageData
{
public string uid;
public int priority;
public string usd;
public string blueprints;
public string modules;
public string customizations;
public string shopCustomization;
public string workers;
public string heroes;
public string hash;

/// <summary>
/// priority is the only non-string field. It sits second in the stream, so it must be read between
/// uid and usd.
/// </summary>
public void DeSerialize(System.IO.BinaryReader reader)
{
this.uid = reader.ReadString();
this.priority = reader.ReadInt32();
this.usd = reader.ReadString();
this.blueprints = reader.ReadString();
this.modules = reader.ReadString();
this.customizations = reader.ReadString();
this.shopCustomization = reader.ReadString();
this.workers = reader.ReadString();
this.heroes = reader.ReadString();
this.hash = reader.ReadString();
}
}
}
