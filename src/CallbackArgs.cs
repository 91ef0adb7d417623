using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// A batch of changes raised together by a CallbackContext, in the order they happened.
	/// </summary>
	public class CallbackArgs : CallbackArg
	{
		List<CallbackArg> _args;
		public List<CallbackArg> args { get { return _args; } }

		public CallbackArgs(List<CallbackArg> args)
			: base(Trigger.OnChildChange)
		{
			_args = args;
		}

		/// <summary>
		/// True when one of the changes came from the given field.
		/// </summary>
		public bool Contains(Field field)
		{
			for (int i = 0; i < _args.Count; ++i)
			{
				if (_args[i].field == field)
					return true;
			}
			return false;
		}
	}
}
