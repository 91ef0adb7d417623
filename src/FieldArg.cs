namespace Bellanor
{
	/// <summary>
	/// A field's value change, with the value before and after (boxed).
	/// </summary>
	public class FieldArg : CallbackArg
	{
		public object valueNew { get; private set; }
		public object valueOld { get; private set; }

		public FieldArg(Trigger trigger, object valueNew, object valueOld)
			: base(trigger)
		{
			this.valueNew = valueNew;
			this.valueOld = valueOld;
		}
	}
}
