// Stands in for MiniJSON (the game's copy of the MiniJSON serializer, with its Construct extension):
// JSON text to and from Dictionary<string,object> / List<object> / string / long / double / bool / null.
// Reading and writing are done by Newtonsoft.Json's JsonTextReader and JsonTextWriter.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Reflection;
using Newtonsoft.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Parses the first JSON value of the text: objects become Dictionary&lt;string,object&gt;, arrays
		/// List&lt;object&gt;, integers long (double when too large for a long), other numbers double.
		/// Returns null for null, empty or malformed text.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			try
			{
				using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					reader.MaxDepth = null;
					if (!Next(reader))
					{
						return null;
					}
					return ReadValue(reader);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		/// <summary>
		/// Writes a value as JSON: dictionaries as objects, other enumerables (not strings) as arrays,
		/// numbers in invariant culture (floating values round-trip, written as MiniJSON writes them, by
		/// ToString("R"): 2.0 is 2), enums and types with an implicit conversion to int or long as their
		/// number, anything else as its ToString() string.
		/// </summary>
		public static string Serialize(object obj)
		{
			StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
			using (JsonTextWriter writer = new JsonTextWriter(text))
			{
				writer.Formatting = Formatting.None;
				writer.Culture = CultureInfo.InvariantCulture;
				WriteValue(writer, obj);
			}
			return text.ToString();
		}

		/// <summary>
		/// Builds a message: a single string is returned as is, a single other value is serialized, and
		/// otherwise the arguments are alternating keys and values of one JSON object, e.g.
		/// Construct("command", "EquipHero", "hero", 5) gives {"command":"EquipHero","hero":5}.
		/// </summary>
		public static string Construct(params object[] kv)
		{
			if (kv == null)
			{
				return Serialize(null);
			}
			if (kv.Length == 1)
			{
				string single = kv[0] as string;
				return single ?? Serialize(kv[0]);
			}
			if (kv.Length % 2 != 0)
			{
				throw new ArgumentException("Json.Construct needs key/value pairs, got " + kv.Length + " arguments", "kv");
			}
			StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
			using (JsonTextWriter writer = new JsonTextWriter(text))
			{
				writer.Formatting = Formatting.None;
				writer.Culture = CultureInfo.InvariantCulture;
				writer.WriteStartObject();
				for (int i = 0; i < kv.Length; i += 2)
				{
					if (kv[i] == null)
					{
						throw new ArgumentNullException("kv", "Json.Construct: key " + (i / 2) + " is null");
					}
					writer.WritePropertyName(KeyString(kv[i]));
					WriteValue(writer, kv[i + 1]);
				}
				writer.WriteEndObject();
			}
			return text.ToString();
		}

		// ---- reading ----

		static bool Next(JsonTextReader reader)
		{
			while (reader.Read())
			{
				if (reader.TokenType != JsonToken.Comment)
				{
					return true;
				}
			}
			return false;
		}

		static void NextOrFail(JsonTextReader reader)
		{
			if (!Next(reader))
			{
				throw new JsonReaderException("Unexpected end of JSON text");
			}
		}

		static object ReadValue(JsonTextReader reader)
		{
			switch (reader.TokenType)
			{
				case JsonToken.StartObject:
				{
					Dictionary<string, object> table = new Dictionary<string, object>();
					while (true)
					{
						NextOrFail(reader);
						if (reader.TokenType == JsonToken.EndObject)
						{
							return table;
						}
						if (reader.TokenType != JsonToken.PropertyName)
						{
							throw new JsonReaderException("Expected a property name");
						}
						string name = (string)reader.Value;
						NextOrFail(reader);
						table[name] = ReadValue(reader);
					}
				}
				case JsonToken.StartArray:
				{
					List<object> array = new List<object>();
					while (true)
					{
						NextOrFail(reader);
						if (reader.TokenType == JsonToken.EndArray)
						{
							return array;
						}
						array.Add(ReadValue(reader));
					}
				}
				case JsonToken.String:
					return (string)reader.Value;
				case JsonToken.Integer:
					if (reader.Value is BigInteger)
					{
						return (double)(BigInteger)reader.Value;
					}
					return Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
				case JsonToken.Float:
					return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
				case JsonToken.Boolean:
					return (bool)reader.Value;
				case JsonToken.Null:
				case JsonToken.Undefined:
					return null;
				default:
					throw new JsonReaderException("Unexpected token " + reader.TokenType);
			}
		}

		// ---- writing ----

		static readonly ConcurrentDictionary<Type, MethodInfo> _implicitToNumber = new ConcurrentDictionary<Type, MethodInfo>();

		static string KeyString(object key)
		{
			string s = key as string;
			if (s != null)
			{
				return s;
			}
			return Convert.ToString(key, CultureInfo.InvariantCulture);
		}

		static void WriteValue(JsonTextWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNull();
				return;
			}
			string asString = value as string;
			if (asString != null)
			{
				writer.WriteValue(asString);
				return;
			}
			if (value is bool)
			{
				writer.WriteValue((bool)value);
				return;
			}
			if (value is char)
			{
				writer.WriteValue(new string((char)value, 1));
				return;
			}
			IDictionary asDictionary = value as IDictionary;
			if (asDictionary != null)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in asDictionary)
				{
					writer.WritePropertyName(KeyString(entry.Key));
					WriteValue(writer, entry.Value);
				}
				writer.WriteEndObject();
				return;
			}
			IEnumerable asEnumerable = value as IEnumerable;
			if (asEnumerable != null)
			{
				writer.WriteStartArray();
				foreach (object item in asEnumerable)
				{
					WriteValue(writer, item);
				}
				writer.WriteEndArray();
				return;
			}
			if (value is Enum)
			{
				Type underlying = Enum.GetUnderlyingType(value.GetType());
				WriteNumber(writer, Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture));
				return;
			}
			if (WriteNumber(writer, value))
			{
				return;
			}
			MethodInfo toNumber = _implicitToNumber.GetOrAdd(value.GetType(), FindImplicitToNumber);
			if (toNumber != null)
			{
				WriteNumber(writer, toNumber.Invoke(null, new object[] { value }));
				return;
			}
			writer.WriteValue(value.ToString());
		}

		static bool WriteNumber(JsonTextWriter writer, object value)
		{
			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.SByte: writer.WriteValue((sbyte)value); return true;
				case TypeCode.Byte: writer.WriteValue((byte)value); return true;
				case TypeCode.Int16: writer.WriteValue((short)value); return true;
				case TypeCode.UInt16: writer.WriteValue((ushort)value); return true;
				case TypeCode.Int32: writer.WriteValue((int)value); return true;
				case TypeCode.UInt32: writer.WriteValue((uint)value); return true;
				case TypeCode.Int64: writer.WriteValue((long)value); return true;
				case TypeCode.UInt64: writer.WriteValue((ulong)value); return true;
				case TypeCode.Single: writer.WriteRawValue(((float)value).ToString("R", CultureInfo.InvariantCulture)); return true;
				case TypeCode.Double: writer.WriteRawValue(((double)value).ToString("R", CultureInfo.InvariantCulture)); return true;
				case TypeCode.Decimal: writer.WriteValue((decimal)value); return true;
				default: return false;
			}
		}

		/// <summary>
		/// A public implicit conversion operator from the type (or a base type) to int or long, or null.
		/// </summary>
		static MethodInfo FindImplicitToNumber(Type type)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (MethodInfo method in t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
				{
					if (method.Name != "op_Implicit" || (method.ReturnType != typeof(int) && method.ReturnType != typeof(long)))
					{
						continue;
					}
					ParameterInfo[] parameters = method.GetParameters();
					if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(type))
					{
						return method;
					}
				}
			}
			return null;
		}
	}
}
