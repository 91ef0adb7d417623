using System;

namespace Bellanor
{
	/// <summary>
	/// Names the key of the server data that fills this member of a NetworkObject.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
	public class NetworkObjectAttributeAlias : Attribute
	{
		public string alias { get; private set; }

		public NetworkObjectAttributeAlias(string alias)
		{
			this.alias = alias;
		}
	}
}
