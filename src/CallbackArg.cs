using System;

namespace Bellanor
{
	/// <summary>
	/// One change: which kind it was and the field it came from.
	/// </summary>
	public class CallbackArg : EventArgs
	{
		public enum Trigger
		{
			OnChange,
			OnChildChange
		}

		public Trigger trigger { get; private set; }

		/// <summary>
		/// The field that fired; set when the field raises the change.
		/// </summary>
		public Field field { get; set; }

		public CallbackArg(Trigger trigger)
		{
			this.trigger = trigger;
		}
	}
}
