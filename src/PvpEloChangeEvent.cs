/*
 * Stores the new Elo in the user's PvP score and keeps the whole event, with wins, losses and
 * delta, as the user's unseen change. Execute returns Stop rather than the base result.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class PvpEloChangeEvent : NetworkEvent
	{
		#region NetworkEventAttributes
		[NetworkEventAttributeAlias("elo")]
		public long elo;

		[NetworkEventAttributeAlias("wins")]
		public long wins;

		[NetworkEventAttributeAlias("losses")]
		public long losses;

		[NetworkEventAttributeAlias("delta")]
		public long delta;
		#endregion

		#region Behaviour
		public override NetworkEventExecuteResult Execute()
		{
			Game.instance.user.PvPElo.Set(elo);
			Game.instance.user.PvPUnseenChanges = this;
			return NetworkEventExecuteResult.Stop;
		}
		#endregion
	}
}
