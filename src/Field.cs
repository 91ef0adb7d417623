using System;

namespace Bellanor
{
	/// <summary>
	/// Base of the observable members of a NetworkObject. A change fires onChange, then reaches the
	/// owner's CallbackContext. No operator== is defined here on purpose: comparisons go through the
	/// implicit conversions of the subclasses (Field&lt;string&gt; == "x" is a string compare).
	/// </summary>
	public abstract class Field
	{
		public event EventHandler<CallbackArg> onChange;

		CallbackContext _ownerContext;

		protected CallbackArg.Trigger TriggerOnChange { get { return CallbackArg.Trigger.OnChange; } }

		/// <summary>
		/// The context of the object this field belongs to (set by NetworkObject).
		/// </summary>
		public CallbackContext ownerContext
		{
			get { return _ownerContext; }
			set { _ownerContext = value; }
		}

		protected void Fire(CallbackArg arg)
		{
			arg.field = this;
			Utils.Fire(onChange, this, arg);

			if (_ownerContext != null)
				_ownerContext.Add(arg);
		}

		/// <summary>
		/// Sets the value from server data (converting numbers); false when it cannot be converted.
		/// </summary>
		public virtual bool TrySetValue(object value)
		{
			return false;
		}

		public virtual object GetValue()
		{
			return null;
		}
	}
}
