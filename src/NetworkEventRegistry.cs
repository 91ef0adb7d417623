using System;
using System.Collections.Generic;
using System.Reflection;

namespace Bellanor
{
	/// <summary>
	/// Creates server events by their wire name, which is the class name of a [NetworkEventMetaData]
	/// class. Never returns null: a name with no class gives a plain NetworkEvent carrying that
	/// name, so Game can still set its data, execute and dispatch it.
	/// </summary>
	public static class NetworkEventRegistry
	{
		static Dictionary<string, Type> _types;
		static object _typesLock = new object();

		public static INetworkEvent CreateEvent(string name)
		{
			Type type;
			if (name != null && Types().TryGetValue(name, out type))
				return (INetworkEvent)Activator.CreateInstance(type);

			Logger.Log(LogCategory.Net, "NetworkEventRegistry: no event class for {0}", name);

			var fallback = new NetworkEvent();
			fallback.eventName = name;
			return fallback;
		}

		static Dictionary<string, Type> Types()
		{
			lock (_typesLock)
			{
				if (_types == null)
				{
					_types = new Dictionary<string, Type>();
					Type[] types;
					try
					{
						types = typeof(NetworkEventRegistry).Assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = Array.FindAll(e.Types, t => t != null);
					}

					foreach (Type t in types)
					{
						if (t.IsAbstract || !typeof(INetworkEvent).IsAssignableFrom(t))
							continue;
						if (t.GetCustomAttribute<NetworkEventMetaData>(false) == null)
							continue;
						if (t.GetConstructor(Type.EmptyTypes) == null)
							continue;

						// Nested event classes are found by their own name too.
						if (!_types.ContainsKey(t.Name))
							_types.Add(t.Name, t);
					}
				}
				return _types;
			}
		}
	}
}
