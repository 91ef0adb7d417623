using System;

namespace Bellanor
{
	/// <summary>
	/// Names the key of the event's data that fills this field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
	public class NetworkEventAttributeAlias : Attribute
	{
		public string alias { get; private set; }

		public NetworkEventAttributeAlias(string alias)
		{
			this.alias = alias;
		}
	}
}
