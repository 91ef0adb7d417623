using System;
using System.Collections.Generic;
using System.Reflection;

namespace Bellanor
{
	/// <summary>
	/// Marks a NetworkObject class, and is also its reflected description (one per type, cached):
	/// memberInfos maps each [NetworkObjectAttributeAlias] key to its field or property; the
	/// field lists say what the constructor must create.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class NetworkObjectMetaData : Attribute
	{
		public Dictionary<string, MemberInfo> memberInfos = new Dictionary<string, MemberInfo>();

		/// <summary>
		/// Every Field-family field of the type and its bases, aliased or not, of any visibility.
		/// </summary>
		public List<FieldInfo> fieldMembers = new List<FieldInfo>();

		/// <summary>
		/// The aliased fields holding a nested NetworkObject.
		/// </summary>
		public List<FieldInfo> objectMembers = new List<FieldInfo>();

		static Dictionary<Type, NetworkObjectMetaData> _cache = new Dictionary<Type, NetworkObjectMetaData>();
		static object _cacheLock = new object();

		public NetworkObjectMetaData()
		{
		}

		public static NetworkObjectMetaData Get(Type type)
		{
			lock (_cacheLock)
			{
				NetworkObjectMetaData md;
				if (!_cache.TryGetValue(type, out md))
				{
					md = Build(type);
					_cache[type] = md;
				}
				return md;
			}
		}

		static NetworkObjectMetaData Build(Type type)
		{
			var md = new NetworkObjectMetaData();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

			// Most derived first, so a member hiding a base member with the same alias wins.
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo fi in t.GetFields(flags))
				{
					var alias = fi.GetCustomAttribute<NetworkObjectAttributeAlias>(true);
					if (alias != null && !md.memberInfos.ContainsKey(alias.alias))
						md.memberInfos.Add(alias.alias, fi);

					if (typeof(Field).IsAssignableFrom(fi.FieldType))
						md.fieldMembers.Add(fi);
					else if (alias != null && typeof(NetworkObject).IsAssignableFrom(fi.FieldType))
						md.objectMembers.Add(fi);
				}

				foreach (PropertyInfo pi in t.GetProperties(flags))
				{
					var alias = pi.GetCustomAttribute<NetworkObjectAttributeAlias>(true);
					if (alias != null && !md.memberInfos.ContainsKey(alias.alias))
						md.memberInfos.Add(alias.alias, pi);
				}
			}

			return md;
		}
	}
}
