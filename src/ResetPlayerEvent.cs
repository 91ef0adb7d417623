/*
 * Carries the server's "success" flag for a player reset; Execute adds nothing to the base.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class ResetPlayerEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("success")]
		public bool success;

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}
}
