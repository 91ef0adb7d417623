/*
 * An event with no mapped fields; Execute only returns the base result.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetCityInfoEvent : NetworkEvent
	{

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute ();
		}
	}
}
