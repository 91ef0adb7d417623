/*
 * Carries a "success" flag and a "cat" string from a contribution reply; Execute only returns the
 * base result.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class OnCvcContributionEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("success")]
		public bool success;

		[NetworkEventAttributeAlias("cat")]
		public string cat;

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}
}
