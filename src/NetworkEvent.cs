using System;
using System.Collections.Generic;
using System.Reflection;

namespace Bellanor
{
	/// <summary>
	/// A server event. Setting data fills the [NetworkEventAttributeAlias] fields (numbers
	/// converted, missing keys keep their defaults, never throws), so an override of Execute reads
	/// them directly. This class is also the event for names no class declares: it executes
	/// nothing and is still dispatched.
	/// </summary>
	[NetworkEventMetaData]
	public class NetworkEvent : INetworkEvent
	{
		static Dictionary<Type, Dictionary<string, FieldInfo>> _aliases = new Dictionary<Type, Dictionary<string, FieldInfo>>();
		static object _aliasesLock = new object();

		Dictionary<string, object> _data;

		/// <summary>
		/// The wire name this event came in as (its class name, or the unknown name for the
		/// fallback).
		/// </summary>
		public string eventName { get; set; }

		public NetworkEvent()
		{
			eventName = GetType().Name;
		}

		public Dictionary<string, object> data
		{
			get { return _data; }
			set
			{
				_data = value;
				Fill(value);
			}
		}

		public virtual NetworkEventExecuteResult Execute()
		{
			return NetworkEventExecuteResult.Stop;
		}

		void Fill(Dictionary<string, object> values)
		{
			if (values == null)
				return;

			foreach (var kv in Aliases(GetType()))
			{
				object value;
				if (!values.TryGetValue(kv.Key, out value))
					continue;

				FieldInfo fi = kv.Value;
				if (typeof(Field).IsAssignableFrom(fi.FieldType))
				{
					var field = fi.GetValue(this) as Field;
					if (field == null)
					{
						field = Activator.CreateInstance(fi.FieldType) as Field;
						fi.SetValue(this, field);
					}
					field.TrySetValue(value);
				}
				else if (typeof(NetworkObject).IsAssignableFrom(fi.FieldType) && value is Dictionary<string, object>)
				{
					var obj = fi.GetValue(this) as NetworkObject;
					if (obj == null)
					{
						obj = Activator.CreateInstance(fi.FieldType) as NetworkObject;
						fi.SetValue(this, obj);
					}
					obj.UpdateFrom(value as Dictionary<string, object>);
				}
				else
				{
					object converted;
					if (NetworkObject.TryConvert(value, fi.FieldType, out converted))
						fi.SetValue(this, converted);
					else
						Logger.Log(LogCategory.Net, "{0}.{1}: cannot convert {2} to {3}", GetType().Name, fi.Name, value, fi.FieldType.Name);
				}
			}
		}

		static Dictionary<string, FieldInfo> Aliases(Type type)
		{
			lock (_aliasesLock)
			{
				Dictionary<string, FieldInfo> aliases;
				if (_aliases.TryGetValue(type, out aliases))
					return aliases;

				aliases = new Dictionary<string, FieldInfo>();
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo fi in t.GetFields(flags))
					{
						var alias = fi.GetCustomAttribute<NetworkEventAttributeAlias>(true);
						if (alias != null && !aliases.ContainsKey(alias.alias))
							aliases.Add(alias.alias, fi);
					}
				}

				_aliases[type] = aliases;
				return aliases;
			}
		}
	}
}
