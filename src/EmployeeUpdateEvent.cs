/*
 * Finds the user's employee by index and refreshes it from the event data, then returns the base
 * Execute result.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class EmployeeUpdateEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("index")]
		public long index;

		public EmployeeUpdateEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Employee e = Game.instance.user.FindEmployeeByIndex(index);
			e.UpdateFrom(data);
			return base.Execute();
		}
	}	
}
