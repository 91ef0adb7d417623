// Event that updates all modifier when an architecture is added/removed
namespace Bellanor
{
	[NetworkEventMetaData]
	public class UpdateModifierEvent : NetworkEvent
	{
		public UpdateModifierEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			// The modifier dictionary is changed in place. Keys missing from the data keep their
			// values, and nothing is removed.
			var oldValues = Game.instance.user.Modifier.value;

			foreach (var item in data)
			{
				oldValues[item.Key] = data[item.Key];
			}

			// Listeners are notified once, after all keys are merged.
			Game.instance.user.Modifier.FireChangeEvent();

			return base.Execute();
		}
	}
}
