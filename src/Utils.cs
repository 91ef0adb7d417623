using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Shared helpers: null-safe event firing, the number and time formats the screens show, time
	/// conversions (server times are milliseconds since the Unix epoch, UTC), rounding, the
	/// segmented cost curves, sorting and string helpers. Several are extension methods.
	/// </summary>
	public static class Utils
	{
		#region Events

		public static void Fire(this Action action)
		{
			if (action != null)
				action();
		}

		public static void Fire<T>(this Action<T> action, T arg)
		{
			if (action != null)
				action(arg);
		}

		public static void Fire<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
		{
			if (action != null)
				action(arg1, arg2);
		}

		public static void Fire(this EventHandler handler, object sender)
		{
			if (handler != null)
				handler(sender, EventArgs.Empty);
		}

		public static void Fire<T>(this EventHandler<T> handler, object sender, T args)
		{
			if (handler != null)
				handler(sender, args);
		}

		#endregion

		#region Number formatting

		/// <summary>
		/// Whole number with its thousands grouped: 1500 gives "1,500", -1234567 gives
		/// "-1,234,567".
		/// </summary>
		public static string FormatNumber(this long value, char separator = ',')
		{
			string digits = value.ToString(CultureInfo.InvariantCulture);
			bool negative = digits[0] == '-';
			if (negative)
				digits = digits.Substring(1);

			StringBuilder sb = new StringBuilder(digits.Length + digits.Length / 3 + 1);
			if (negative)
				sb.Append('-');
			for (int i = 0; i < digits.Length; i++)
			{
				if (i > 0 && (digits.Length - i) % 3 == 0)
					sb.Append(separator);
				sb.Append(digits[i]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Grouped like the long form, with at most two decimals and no trailing zeros:
		/// 1500.5 gives "1,500.5", 12.0 gives "12".
		/// </summary>
		public static string FormatNumber(this double value, char separator = ',')
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
				return value.ToString(CultureInfo.InvariantCulture);

			double rounded = Math.Round(value, 2, MidpointRounding.AwayFromZero);
			long whole = (long)Math.Truncate(rounded);
			long cents = (long)Math.Round(Math.Abs(rounded - whole) * 100);
			string text = FormatNumber(whole, separator);
			if (whole == 0 && rounded < 0)
				text = "-" + text;
			if (cents == 0)
				return text;
			string decimals = cents.ToString("00", CultureInfo.InvariantCulture).TrimEnd('0');
			return text + "." + decimals;
		}

		static readonly string[] _abbreviations = { "K", "M", "B", "T" };

		/// <summary>
		/// Short form for big numbers: below 1,000 the number as is; above, the value in thousands
		/// (K), millions (M), billions (B) or trillions (T), cut (not rounded) to the given number
		/// of decimals (one unless given), trailing zeros dropped: 1500 gives "1.5K", 1000 "1K".
		/// </summary>
		public static string abreviateNumber(this long value, int decimals = 1)
		{
			return abreviateNumber((double)value, decimals);
		}

		public static string abreviateNumber(this double value, int decimals = 1)
		{
			if (decimals < 0)
				decimals = 0;

			double abs = Math.Abs(value);
			string sign = value < 0 ? "-" : string.Empty;
			if (abs < 1000)
			{
				string small = CutDecimals(abs, decimals);
				return small == "0" ? small : sign + small;
			}

			int unit = 0;
			double scaled = abs / 1000;
			while (scaled >= 1000 && unit < _abbreviations.Length - 1)
			{
				scaled /= 1000;
				unit++;
			}
			return sign + CutDecimals(scaled, decimals) + _abbreviations[unit];
		}

		static string CutDecimals(double value, int decimals)
		{
			double factor = Math.Pow(10, decimals);
			// The small epsilon keeps 1.5 (stored as 1.4999...) from showing as 1.4.
			double cut = Math.Floor(value * factor + 1e-9) / factor;
			string text = cut.ToString("F" + decimals, CultureInfo.InvariantCulture);
			if (text.IndexOf('.') >= 0)
				text = text.TrimEnd('0').TrimEnd('.');
			return text;
		}

		/// <summary>
		/// Capitalises a title: every word (the default) or only the first letter; the rest of
		/// each word is kept as written.
		/// </summary>
		public static string FormatTitle(this string text, bool allWords = true)
		{
			if (string.IsNullOrEmpty(text))
				return text ?? string.Empty;

			char[] chars = text.ToCharArray();
			bool wordStart = true;
			bool first = true;
			bool inTag = false;
			for (int i = 0; i < chars.Length; i++)
			{
				char c = chars[i];
				// Rich text tags (<color=...>) are kept as written.
				if (c == '<')
					inTag = true;
				if (inTag)
				{
					if (c == '>')
						inTag = false;
					continue;
				}

				if (char.IsLetterOrDigit(c))
				{
					if (wordStart && (allWords || first))
						chars[i] = char.ToUpperInvariant(c);
					wordStart = false;
					first = false;
				}
				else if (char.IsWhiteSpace(c) || c == '-' || c == '(' || c == '/')
				{
					wordStart = true;
				}
			}
			return new string(chars);
		}

		/// <summary>
		/// Roman numeral of 1..3999 ("IV", "XII"); other values as plain digits.
		/// </summary>
		public static string FormatToRoman(int value)
		{
			if (value <= 0 || value >= 4000)
				return value.ToString(CultureInfo.InvariantCulture);

			int[] numbers = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
			string[] letters = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < numbers.Length; i++)
			{
				while (value >= numbers[i])
				{
					sb.Append(letters[i]);
					value -= numbers[i];
				}
			}
			return sb.ToString();
		}

		#endregion

		#region Time

		/// <summary>
		/// 1970-01-01 00:00 UTC; server times are milliseconds from it.
		/// </summary>
		public static DateTime EpochTime
		{
			get { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); }
		}

		/// <summary>
		/// UTC time of a server time in milliseconds since the epoch; callers convert it with
		/// ToLocalTime.
		/// </summary>
		public static DateTime FromUnixTime(long milliseconds)
		{
			return EpochTime.AddMilliseconds(milliseconds);
		}

		public static long MsSinceEpoch()
		{
			return (long)(DateTime.UtcNow - EpochTime).TotalMilliseconds;
		}

		/// <summary>
		/// Now as a server time (milliseconds since the epoch).
		/// </summary>
		public static long NowUnixTime()
		{
			return MsSinceEpoch();
		}

		/// <summary>
		/// Countdown text in days, hours, minutes and seconds: the two largest units that apply
		/// ("1d 2h", "3h 15m", "4m 5s", "45s"), or with compact only the largest ("1d", "3h").
		/// Units below the shown ones are cut. Zero and negative spans give "0s".
		/// </summary>
		public static string FormatTimeSpan(this TimeSpan span, bool compact = false)
		{
			if (span.Ticks <= 0)
				return "0s";

			long totalSeconds = (long)Math.Floor(span.TotalSeconds);
			long days = totalSeconds / 86400;
			long hours = (totalSeconds / 3600) % 24;
			long minutes = (totalSeconds / 60) % 60;
			long seconds = totalSeconds % 60;

			long[] values = { days, hours, minutes, seconds };
			string[] units = { "d", "h", "m", "s" };
			int firstUnit = 0;
			while (firstUnit < 3 && values[firstUnit] == 0)
				firstUnit++;

			string text = values[firstUnit].ToString(CultureInfo.InvariantCulture) + units[firstUnit];
			if (!compact && firstUnit < 3 && values[firstUnit + 1] > 0)
				text += " " + values[firstUnit + 1].ToString(CultureInfo.InvariantCulture) + units[firstUnit + 1];
			return text;
		}

		#endregion

		#region Math

		/// <summary>
		/// Rounds halves away from zero (2.5 gives 3, -2.5 gives -3), unlike Math.Round's
		/// banker's rounding.
		/// </summary>
		public static long RealRound(float value)
		{
			return RealRound((double)value);
		}

		public static long RealRound(double value)
		{
			return (long)Math.Round(value, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Rounds to two significant digits so costs and rewards read well: 87 stays 87, 1234
		/// gives 1200, 56789 gives 57000.
		/// </summary>
		public static long roundToNiceNumber(long value)
		{
			return roundToNiceNumber((double)value);
		}

		public static long roundToNiceNumber(float value)
		{
			return roundToNiceNumber((double)value);
		}

		public static long roundToNiceNumber(double value)
		{
			double abs = Math.Abs(value);
			if (abs < 100)
				return RealRound(value);

			int digits = (int)Math.Floor(Math.Log10(abs)) + 1;
			double step = Math.Pow(10, digits - 2);
			return (long)(Math.Round(value / step, MidpointRounding.AwayFromZero) * step);
		}

		/// <summary>
		/// Rounds to the nearest multiple (halves away from zero, as a spreadsheet MROUND):
		/// MRound(150, 100) is 200, MRound(149, 100) is 100. A zero multiple leaves the value.
		/// </summary>
		public static float MRound(float value, long multiple)
		{
			if (multiple == 0)
				return value;
			return (float)(Math.Round((double)value / multiple, MidpointRounding.AwayFromZero) * multiple);
		}

		public static double MRound(double value, int multiple)
		{
			if (multiple == 0)
				return value;
			return Math.Round(value / multiple, MidpointRounding.AwayFromZero) * multiple;
		}

		public static bool InaccurateEquals(float a, float b, float tolerance)
		{
			return Math.Abs(a - b) <= tolerance;
		}

		public static bool InaccurateEquals(Vector2 a, Vector2 b, float tolerance)
		{
			return InaccurateEquals(a.x, b.x, tolerance) && InaccurateEquals(a.y, b.y, tolerance);
		}

		/// <summary>
		/// Piecewise linear cost curve (gems for time, gold, energy...). Each segment covers the
		/// inputs from <c>value</c> to <c>target</c> and costs <c>unit</c> per input unit in it;
		/// the result is the sum over the segments of the part of the input that falls in each
		/// (segments in any order, taken by <c>value</c>). Past the last segment its rate goes on.
		/// With segments {0,60,1} and {60,3600,0.5}: 30 gives 30, 600 gives 60 + 540 * 0.5 = 330.
		/// An empty curve gives the input itself; a negative input gives 0.
		/// </summary>
		public static double applySegmentedCurve(this IList<CurveData> curve, long input)
		{
			if (curve == null || curve.Count == 0)
				return input;

			List<CurveData> segments = new List<CurveData>(curve.Count);
			foreach (CurveData segment in curve)
			{
				if (segment != null)
					segments.Add(segment);
			}
			if (segments.Count == 0)
				return input;
			segments.Sort((a, b) => a.value.CompareTo(b.value));

			double result = 0;
			for (int i = 0; i < segments.Count; i++)
			{
				CurveData segment = segments[i];
				if (input <= segment.value)
					break;
				bool last = i == segments.Count - 1;
				long end = last ? input : Math.Min(input, Math.Max(segment.value, segment.target));
				result += (end - segment.value) * segment.unit;
			}
			return Math.Max(0, result);
		}

		#endregion

		#region Collections

		/// <summary>
		/// In-place quicksort (middle pivot, Hoare partition); equal elements may change order, so
		/// comparers break ties themselves.
		/// </summary>
		public static void Quicksort(this object[] items, Comparison<object> comparison)
		{
			if (items == null || items.Length < 2)
				return;
			Quicksort(items, comparison, 0, items.Length - 1);
		}

		static void Quicksort(object[] items, Comparison<object> comparison, int left, int right)
		{
			while (left < right)
			{
				object pivot = items[left + (right - left) / 2];
				int i = left;
				int j = right;
				while (i <= j)
				{
					while (comparison(items[i], pivot) < 0)
						i++;
					while (comparison(items[j], pivot) > 0)
						j--;
					if (i <= j)
					{
						object tmp = items[i];
						items[i] = items[j];
						items[j] = tmp;
						i++;
						j--;
					}
				}
				// Recurse into the smaller side and loop on the larger, so the stack stays shallow.
				if (j - left < right - i)
				{
					Quicksort(items, comparison, left, j);
					left = i;
				}
				else
				{
					Quicksort(items, comparison, i, right);
					right = j;
				}
			}
		}

		static readonly System.Random _random = new System.Random();

		/// <summary>
		/// Fisher-Yates shuffle in place.
		/// </summary>
		public static void Shuffle<T>(List<T> list)
		{
			if (list == null)
				return;
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = _random.Next(i + 1);
				T tmp = list[i];
				list[i] = list[j];
				list[j] = tmp;
			}
		}

		/// <summary>
		/// Appends the value to the key's list, creating the list on first use.
		/// </summary>
		public static void AddValueToList<K, V>(Dictionary<K, List<V>> dictionary, K key, V value)
		{
			List<V> list;
			if (!dictionary.TryGetValue(key, out list))
			{
				list = new List<V>();
				dictionary[key] = list;
			}
			list.Add(value);
		}

		#endregion

		#region Strings

		/// <summary>
		/// Ordinal (culture-free) IndexOf; -1 when either string is null.
		/// </summary>
		public static int FastIndexOf(string source, string pattern)
		{
			if (source == null || pattern == null)
				return -1;
			return source.IndexOf(pattern, StringComparison.Ordinal);
		}

		/// <summary>
		/// Word-wraps a text into lines of at most lineLength characters joined by '\n' (a word
		/// longer than a line is cut). Existing line breaks are kept. With skipTags, rich text tags
		/// such as &lt;color=white&gt; take no room.
		/// </summary>
		public static string ToMultiLineString(string text, int lineLength = 40, bool skipTags = false)
		{
			if (string.IsNullOrEmpty(text) || lineLength <= 0)
				return text ?? string.Empty;

			StringBuilder result = new StringBuilder(text.Length + 8);
			string[] paragraphs = text.Replace("\r\n", "\n").Split('\n');
			for (int p = 0; p < paragraphs.Length; p++)
			{
				if (p > 0)
					result.Append('\n');

				int lineWidth = 0;
				string[] words = paragraphs[p].Split(' ');
				for (int w = 0; w < words.Length; w++)
				{
					string word = words[w];
					int width = VisibleLength(word, skipTags);
					if (w > 0)
					{
						if (lineWidth > 0 && lineWidth + 1 + width > lineLength)
						{
							result.Append('\n');
							lineWidth = 0;
						}
						else
						{
							result.Append(' ');
							lineWidth++;
						}
					}

					// A word wider than the room left on a line is cut into line-sized pieces.
					while (!skipTags && width > 0 && lineWidth + width > lineLength)
					{
						int room = lineLength - lineWidth;
						if (room > 0)
						{
							result.Append(word, 0, room);
							word = word.Substring(room);
							width = word.Length;
						}
						result.Append('\n');
						lineWidth = 0;
					}
					result.Append(word);
					lineWidth += width;
				}
			}
			return result.ToString();
		}

		static int VisibleLength(string word, bool skipTags)
		{
			if (!skipTags)
				return word.Length;
			int length = 0;
			bool inTag = false;
			foreach (char c in word)
			{
				if (c == '<')
					inTag = true;
				else if (c == '>' && inTag)
					inTag = false;
				else if (!inTag)
					length++;
			}
			return length;
		}

		/// <summary>
		/// InputField.onValidateInput handler: refuses emoji and pictographs (surrogate pairs,
		/// dingbats, variation selectors, joiners) by returning '\0'; other characters pass.
		/// </summary>
		public static char FilterEmoji(string text, int charIndex, char addedChar)
		{
			if (char.IsSurrogate(addedChar))
				return '\0';
			int code = addedChar;
			if ((code >= 0x2600 && code <= 0x27BF)      // miscellaneous symbols, dingbats
				|| (code >= 0x2B00 && code <= 0x2BFF)   // arrows and symbols
				|| (code >= 0xFE00 && code <= 0xFE0F)   // variation selectors
				|| code == 0x200D                       // zero width joiner
				|| code == 0x20E3)                      // combining keycap
				return '\0';
			return addedChar;
		}

		public static Regex CreateRegex(string pattern)
		{
			return new Regex(pattern, RegexOptions.CultureInvariant);
		}

		static uint[] _crcTable;

		/// <summary>
		/// CRC-32 (IEEE 802.3, as zip) of the UTF-8 text, as a non-negative number.
		/// </summary>
		public static long GenerateCrc(string text)
		{
			if (_crcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				_crcTable = table;
			}

			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(text ?? string.Empty))
				crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return (long)(crc ^ 0xFFFFFFFFu);
		}

		#endregion

		#region Unity

		/// <summary>
		/// Destroys every child of the transform: at the end of the frame, or at once when
		/// immediate.
		/// </summary>
		public static void DestroyChildren(this Transform transform, bool immediate = false)
		{
			if (transform == null)
				return;

			for (int i = transform.childCount - 1; i >= 0; i--)
			{
				GameObject child = transform.GetChild(i).gameObject;
				if (immediate)
					UnityEngine.Object.DestroyImmediate(child);
				else
					UnityEngine.Object.Destroy(child);
			}
		}

		public static void Quit()
		{
			Application.Quit();
		}

		#endregion
	}
}
