namespace Bellanor
{
	[NetworkEventMetaData]
	public class SavedTeamChangeEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("index")]
		public long Index;
		
		/// <summary>
		/// An unknown index builds a team that is not added to the user.
		/// </summary>
		public override NetworkEventExecuteResult Execute()
		{
			Team savedTeam = Game.instance.user.FindSavedTeamByIndex(Index);
			if(savedTeam == null)
			{
				savedTeam = new Team();
				savedTeam.UpdateFrom(data);
			}
			else
			{
				savedTeam.UpdateFrom(data);
			}
			return base.Execute();
		}
	}
}
