using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Bellanor
{
	/// <summary>
	/// Client copy of a server object. The constructor creates every Field-family member and every
	/// aliased nested NetworkObject, so none is null; UpdateFrom writes the members whose alias is
	/// in the data (only those), inside one callbackContext batch.
	/// </summary>
	public class NetworkObject
	{
		[ThreadStatic]
		static List<Type> _constructing;

		CallbackContext _callbackContext;
		public CallbackContext callbackContext { get { return _callbackContext; } }

		public NetworkObject()
		{
			_callbackContext = new CallbackContext(this);

			Type type = GetType();
			if (_constructing == null)
				_constructing = new List<Type>();

			// A type holding an aliased member of its own type would recurse forever; the inner
			// one is left null.
			_constructing.Add(type);
			try
			{
				NetworkObjectMetaData md = NetworkObjectMetaData.Get(type);

				foreach (FieldInfo fi in md.fieldMembers)
				{
					var field = fi.GetValue(this) as Field;
					if (field == null)
					{
						field = Create(fi.FieldType) as Field;
						if (field == null)
							continue;
						fi.SetValue(this, field);
					}
					field.ownerContext = _callbackContext;
				}

				foreach (FieldInfo fi in md.objectMembers)
				{
					if (fi.GetValue(this) != null || _constructing.Contains(fi.FieldType))
						continue;

					object obj = Create(fi.FieldType);
					if (obj != null)
						fi.SetValue(this, obj);
				}

				// Nested objects (created here or by an initializer) report their changes as
				// changes of this object too.
				foreach (FieldInfo fi in md.objectMembers)
					Adopt(fi.GetValue(this) as NetworkObject);
			}
			finally
			{
				_constructing.RemoveAt(_constructing.Count - 1);
			}
		}

		void Adopt(NetworkObject child)
		{
			if (child != null && child != this)
				child.callbackContext.onChanges += OnChildChanges;
		}

		void OnChildChanges(object sender, CallbackArgs e)
		{
			_callbackContext.Add(e);
		}

		static object Create(Type t)
		{
			if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters)
				return null;

			return Activator.CreateInstance(t, true);
		}

		protected NetworkObjectMetaData GetMetaData()
		{
			return NetworkObjectMetaData.Get(GetType());
		}

		/// <summary>
		/// Partial update: keys without a member are ignored, members without a key are kept.
		/// A null value is a value (a string or nested list becomes null/empty).
		/// </summary>
		public void UpdateFrom(Dictionary<string, object> data)
		{
			if (data == null)
				return;

			NetworkObjectMetaData md = GetMetaData();
			_callbackContext.BeginUpdate();
			try
			{
				foreach (var kv in data)
				{
					MemberInfo mi;
					if (md.memberInfos.TryGetValue(kv.Key, out mi))
						SetMember(mi, kv.Value);
				}
			}
			finally
			{
				_callbackContext.EndUpdate();
			}
		}

		void SetMember(MemberInfo mi, object value)
		{
			var fi = mi as FieldInfo;
			var pi = mi as PropertyInfo;
			Type type = fi != null ? fi.FieldType : pi.PropertyType;
			object current = fi != null ? fi.GetValue(this) : (pi.CanRead ? pi.GetValue(this) : null);

			if (typeof(Field).IsAssignableFrom(type))
			{
				var field = current as Field;
				if (field == null)
				{
					field = Create(type) as Field;
					if (field == null)
						return;
					field.ownerContext = _callbackContext;
					Assign(fi, pi, field);
				}

				if (!field.TrySetValue(value))
					Logger.Log(LogCategory.Net, "{0}.{1}: cannot set {2}", GetType().Name, mi.Name, value);
				return;
			}

			if (typeof(NetworkObject).IsAssignableFrom(type))
			{
				var dict = value as Dictionary<string, object>;
				if (dict == null)
				{
					// No object any more (null), or a value that is not one.
					if (value == null && current != null && !(current is NetworkObject))
						Assign(fi, pi, null);
					return;
				}

				var obj = current as NetworkObject;
				if (obj == null)
				{
					obj = Create(type) as NetworkObject;
					if (obj == null)
						return;
					Assign(fi, pi, obj);
					Adopt(obj);
					_callbackContext.Add(new CallbackArg(CallbackArg.Trigger.OnChange));
				}
				obj.UpdateFrom(dict);
				return;
			}

			// A plain member has no listeners of its own: a new value counts as a change of this
			// object.
			object converted;
			if (TryConvert(value, type, out converted))
			{
				Assign(fi, pi, converted);
				if (!SameValue(current, converted))
					_callbackContext.Add(new CallbackArg(CallbackArg.Trigger.OnChange));
			}
			else
				Logger.Log(LogCategory.Net, "{0}.{1}: cannot convert {2} to {3}", GetType().Name, mi.Name, value, type.Name);
		}

		static bool SameValue(object a, object b)
		{
			if (a == null || b == null)
				return a == null && b == null;
			if (a is IList || a is IDictionary)
				return false;
			return a.Equals(b);
		}

		void Assign(FieldInfo fi, PropertyInfo pi, object value)
		{
			if (fi != null)
				fi.SetValue(this, value);
			else if (pi.CanWrite)
				pi.SetValue(this, value);
		}

		/// <summary>
		/// Converts a value parsed from JSON (string, long, double, bool, Dictionary, List, null) to
		/// a member type. Never throws.
		/// </summary>
		public static bool TryConvert(object value, Type type, out object result)
		{
			result = null;
			try
			{
				if (value == null)
				{
					if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
						result = Activator.CreateInstance(type);
					return true;
				}

				if (type == typeof(object) || type.IsInstanceOfType(value))
				{
					result = value;
					return true;
				}

				Type underlying = Nullable.GetUnderlyingType(type);
				if (underlying != null)
					type = underlying;

				if (type.IsEnum)
				{
					if (value is string)
						result = Enum.Parse(type, (string)value, true);
					else
						result = Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
					return true;
				}

				if (type == typeof(string))
				{
					result = Convert.ToString(value, CultureInfo.InvariantCulture);
					return true;
				}

				if (type == typeof(bool) && value is string)
				{
					string s = (string)value;
					result = s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
					return true;
				}

				if (type.IsPrimitive || type == typeof(decimal))
				{
					if (value is IConvertible)
					{
						// Whole targets round (a server 2.0 is 2); Convert.ToInt64(2.5) would
						// round to even, so round away from zero like the game's RealRound.
						if ((value is double || value is float) && type != typeof(double) && type != typeof(float) && type != typeof(decimal) && type != typeof(bool))
							value = Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture), MidpointRounding.AwayFromZero);
						result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
						return true;
					}
					return false;
				}

				if (type == typeof(DateTime))
				{
					result = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
					return true;
				}

				// Typed lists from a parsed list: List<string>, List<long>...
				var list = value as IList;
				if (list != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				{
					Type elementType = type.GetGenericArguments()[0];
					var typed = (IList)Activator.CreateInstance(type);
					foreach (object element in list)
					{
						object converted;
						if (TryConvert(element, elementType, out converted))
							typed.Add(converted);
					}
					result = typed;
					return true;
				}

				if (list != null && type.IsArray)
				{
					Type elementType = type.GetElementType();
					var array = Array.CreateInstance(elementType, list.Count);
					for (int i = 0; i < list.Count; ++i)
					{
						object converted;
						if (TryConvert(list[i], elementType, out converted))
							array.SetValue(converted, i);
					}
					result = array;
					return true;
				}

				return false;
			}
			catch (Exception)
			{
				result = null;
				return false;
			}
		}
	}
}
