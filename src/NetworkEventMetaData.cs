using System;

namespace Bellanor
{
	/// <summary>
	/// Marks a class as a server event; NetworkEventRegistry finds it by its class name, which is
	/// the "event" name on the wire.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class NetworkEventMetaData : Attribute
	{
		public NetworkEventMetaData()
		{
		}
	}
}
