/*
 * A Field that holds a Unix-time value. Set stores the raw number, converts it with
 * Utils.FromUnixTime, records the local time of the call, and fires a change event carrying the
 * new and old values.
 */
using System;

namespace Bellanor
{
	public class FieldTimeSince : Field	
	{
		protected DateTime _lastSet;
		protected DateTime _time;
		
		protected long _value;
		public long value
		{
			get{ return _value; }
			set{ Set(value); }
		}

		
		public DateTime Get()
		{
			// Shifts the stored time by the time elapsed since Set, which Get moves back and
			// GetTimeUntil moves forward; for example, 10 s after Set, Get returns _time minus 10
			// s.
			return _time.AddSeconds( (_lastSet - DateTime.Now).TotalSeconds );
		}

		public DateTime GetTimeUntil()
		{
			return _time.AddSeconds( ( DateTime.Now - _lastSet).TotalSeconds );
		}

		public virtual void Set(long value)
		{
			_lastSet = DateTime.Now;

			var oldValue = _value;
			_value = value;
			_time = Utils.FromUnixTime (value);
			
			Fire(new FieldArg(TriggerOnChange, value, oldValue));
		}
		
		public static implicit operator long(FieldTimeSince o){ return o._value; }
		public static implicit operator DateTime(FieldTimeSince o){ return o._time; }
		
		/// <summary>
		/// Accepts anything Convert.ToInt64 handles. Invalid casts return false, while other
		/// exceptions from Convert, such as FormatException for a non-numeric string, propagate.
		/// </summary>
		public override bool TrySetValue(object value)
		{
			try{
				Set(Convert.ToInt64(value));
				return true;
			}
			catch(InvalidCastException){
				return false;
			}
			catch(NullReferenceException){
				return false;
			}
		}
		
		/// <summary>
		/// Returns the converted DateTime, not the raw long that the implicit long conversion
		/// gives.
		/// </summary>
		public override object GetValue()
		{
			return _time;
		}
		
		public override string ToString()
		{
			return _time.ToString();
		}
	}
}
