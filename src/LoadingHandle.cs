using System;

namespace Bellanor
{
	/// <summary>
	/// Identity of a loaded asset: its name and type. Two handles are equal when both are.
	/// </summary>
	public struct LoadingHandle : IEquatable<LoadingHandle>
	{
		public readonly string name;
		public readonly Type type;

		public LoadingHandle(string name, Type type)
		{
			this.name = name;
			this.type = type;
		}

		public bool Equals(LoadingHandle other)
		{
			return name == other.name && type == other.type;
		}

		public override bool Equals(object obj)
		{
			return obj is LoadingHandle && Equals((LoadingHandle)obj);
		}

		public override int GetHashCode()
		{
			return (name == null ? 0 : name.GetHashCode()) * 31 + (type == null ? 0 : type.GetHashCode());
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", name, type == null ? "?" : type.Name);
		}
	}
}
