/*
 * An event with no mapped fields; Execute only defers to the base.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetCvcAllRanksEvent : NetworkEvent
	{
		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}
}
