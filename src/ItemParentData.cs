using System.IO;

namespace Bellanor
{
	/// <summary>
	/// Where an item's recipe comes from: a worker (parent is the worker uid) or another
	/// inventory item (parent is the item uid). Read from the binary game data in the field order
	/// below.
	/// </summary>
	public class ItemParentData
	{
		public enum Type
		{
			Worker = 0,
			InventoryItem = 1
		}

		public string item;
		public Type type;
		public string parent;

		public ItemParentData() { }

		public void DeSerialize(BinaryReader reader)
		{
			item = reader.ReadString();
			type = (Type)reader.ReadByte();
			parent = reader.ReadString();
		}
	}
}
