using System;
using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// An observable value. Set fires only on a real change; the implicit conversion to T lets the
	/// field be used as its value (Level > 3, !Done, Uid == "x").
	/// </summary>
	public class Field<T> : Field
	{
		T _value;

		public Field()
		{
			_value = DefaultValue();
		}

		public Field(T value)
		{
			_value = value;
		}

		public T value
		{
			get { return _value; }
			set { Set(value); }
		}

		public void Set(T value)
		{
			if (EqualityComparer<T>.Default.Equals(_value, value))
				return;

			T old = _value;
			_value = value;
			Fire(new FieldArg(TriggerOnChange, value, old));
		}

		/// <summary>
		/// Fires the listeners without a change (for values changed in place, like a dictionary).
		/// </summary>
		public void FireChangeEvent()
		{
			Fire(new FieldArg(TriggerOnChange, _value, _value));
		}

		public override bool TrySetValue(object value)
		{
			object converted;
			if (!NetworkObject.TryConvert(value, typeof(T), out converted))
				return false;

			Set((T)converted);
			return true;
		}

		public override object GetValue()
		{
			return _value;
		}

		public static implicit operator T(Field<T> field)
		{
			return ReferenceEquals(field, null) ? default(T) : field._value;
		}

		public override string ToString()
		{
			return _value == null ? string.Empty : _value.ToString();
		}

		/// <summary>
		/// Dictionaries and lists start empty rather than null, so readers like
		/// Modifier.value["x"] or data.value.ContainsKey work before the first update.
		/// </summary>
		static T DefaultValue()
		{
			Type t = typeof(T);
			if (t == typeof(Dictionary<string, object>) || t == typeof(List<object>) || t == typeof(List<string>))
				return (T)Activator.CreateInstance(t);
			return default(T);
		}
	}
}
