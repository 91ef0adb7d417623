using System;

namespace Bellanor
{
	/// <summary>
	/// A local time given by the server as seconds from now ("secondsCompletedIn"...): Set(s) stores
	/// now + s, so the time keeps its meaning as the clock runs. Converts to DateTime, so
	/// ft &lt;= DateTime.Now and ft - DateTime.Now work.
	/// </summary>
	public class FieldTime : Field
	{
		DateTime _time;

		public FieldTime()
		{
			_time = DateTime.MinValue;
		}

		public DateTime value
		{
			get { return _time; }
		}

		public void Set(double seconds)
		{
			DateTime time;
			try
			{
				time = DateTime.Now.AddSeconds(seconds);
			}
			catch (ArgumentOutOfRangeException)
			{
				time = seconds < 0 ? DateTime.MinValue : DateTime.MaxValue;
			}
			Set(time);
		}

		public void Set(DateTime time)
		{
			if (time == _time)
				return;

			DateTime old = _time;
			_time = time;
			Fire(new FieldArg(TriggerOnChange, time, old));
		}

		public DateTime Get()
		{
			return _time;
		}

		/// <summary>
		/// A number is seconds from now; null means no time (already passed).
		/// </summary>
		public override bool TrySetValue(object value)
		{
			if (value == null)
			{
				Set(DateTime.MinValue);
				return true;
			}

			if (value is DateTime)
			{
				Set((DateTime)value);
				return true;
			}

			try
			{
				Set(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture));
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public override object GetValue()
		{
			return _time;
		}

		public static implicit operator DateTime(FieldTime field)
		{
			return ReferenceEquals(field, null) ? DateTime.MinValue : field._time;
		}

		public override string ToString()
		{
			return _time.ToString();
		}
	}
}
