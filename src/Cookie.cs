using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// The game's persistent key/values on this device (server addresses, login type, settings,
	/// filters), kept as one JSON object in Cookie.json under Application.persistentDataPath.
	/// The file is read on first use; changes are written by Flush and, like Unity's PlayerPrefs,
	/// when the process exits. Strings are stored as JSON strings, ints and floats as numbers,
	/// dictionaries as JSON objects.
	/// </summary>
	public class Cookie
	{
		public const string FILE_NAME = "Cookie.json";

		Dictionary<string, object> _values;
		bool _dirty = false;
		string _path;

		public Cookie()
		{
			AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
		}

		public string GetString(string key, string defaultValue)
		{
			object value;
			if (!Values.TryGetValue(key, out value) || value == null)
				return defaultValue;
			if (value is string)
				return (string)value;
			if (value is IFormattable)
				return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
			return defaultValue;
		}

		public void SetString(string key, string value)
		{
			Set(key, value ?? string.Empty);
		}

		public int GetInt(string key, int defaultValue)
		{
			object value;
			if (!Values.TryGetValue(key, out value) || value == null)
				return defaultValue;
			try
			{
				if (value is string)
					return int.Parse((string)value, CultureInfo.InvariantCulture);
				return Convert.ToInt32(value, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		public void SetInt(string key, int value)
		{
			Set(key, (long)value);
		}

		public float GetFloat(string key, float defaultValue)
		{
			object value;
			if (!Values.TryGetValue(key, out value) || value == null)
				return defaultValue;
			try
			{
				if (value is string)
					return float.Parse((string)value, CultureInfo.InvariantCulture);
				return Convert.ToSingle(value, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		public void SetFloat(string key, float value)
		{
			Set(key, (double)value);
		}

		/// <summary>
		/// The stored object as MiniJSON reads it (integers as long), or null when the key is
		/// missing or holds no object.
		/// </summary>
		public Dictionary<string, object> GetDictionary(string key)
		{
			object value;
			if (!Values.TryGetValue(key, out value))
				return null;
			if (value is string)
				value = MiniJSON.Json.Deserialize((string)value);
			Dictionary<string, object> dictionary = value as Dictionary<string, object>;
			// A copy, so the caller cannot change the stored value behind Set.
			return dictionary == null ? null : MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(dictionary)) as Dictionary<string, object>;
		}

		public void SetDictionary(string key, Dictionary<string, object> value)
		{
			if (value == null)
			{
				DeleteKey(key);
				return;
			}
			// Stored through its JSON form, so it reads back the same after a restart.
			Set(key, MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(value)));
		}

		public bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public void DeleteKey(string key)
		{
			if (Values.Remove(key))
				_dirty = true;
		}

		/// <summary>
		/// Writes the values to disk if anything changed since the last write.
		/// </summary>
		public void Flush()
		{
			if (!_dirty || _values == null)
				return;

			string path = FilePath;
			if (path == null)
			{
				Debug.LogError("Cookie.Flush: no persistentDataPath");
				return;
			}
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				// Written aside, then moved over the old file, so a crash never leaves half a file.
				string temp = path + ".tmp";
				File.WriteAllText(temp, MiniJSON.Json.Serialize(_values));
				File.Move(temp, path, true);
				_dirty = false;
			}
			catch (Exception e)
			{
				Debug.LogError("Cookie.Flush: " + e.Message);
			}
		}

		string FilePath
		{
			get
			{
				if (_path == null)
				{
					string folder = Application.persistentDataPath;
					if (string.IsNullOrEmpty(folder))
						return null;
					_path = Path.Combine(folder, FILE_NAME);
				}
				return _path;
			}
		}

		Dictionary<string, object> Values
		{
			get
			{
				if (_values == null)
					_values = Load();
				return _values;
			}
		}

		Dictionary<string, object> Load()
		{
			string path = FilePath;
			if (path == null || !File.Exists(path))
				return new Dictionary<string, object>();
			try
			{
				Dictionary<string, object> values = MiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
				if (values != null)
					return values;
				Debug.LogError("Cookie: " + path + " is not a JSON object, starting empty");
			}
			catch (Exception e)
			{
				Debug.LogError("Cookie: cannot read " + path + ": " + e.Message);
			}
			return new Dictionary<string, object>();
		}

		void Set(string key, object value)
		{
			Values[key] = value;
			_dirty = true;
		}

		void OnProcessExit(object sender, EventArgs e)
		{
			Flush();
		}
	}
}
