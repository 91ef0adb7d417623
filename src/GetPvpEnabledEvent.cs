/*
 * Carries the server's "isEnabled" flag for PvP; Execute adds nothing to the base.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetPvpEnabledEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("isEnabled")]
		public bool isEnabled;

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}
}
