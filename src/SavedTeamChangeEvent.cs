namespace Bellanor
{
	[NetworkEventMetaData]
	public class SavedTeamChangeEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("index")]
		public long Index;
		
		/// <summary>
		/// An unknown index builds a new team and adds it to the user.
		/// </summary>
		public override NetworkEventExecuteResult Execute()
		{
			Team savedTeam = Game.instance.user.FindSavedTeamByIndex(Index);
			if(savedTeam == null)
			{
				savedTeam = new Team();
				savedTeam.UpdateFrom(data);
				Game.instance.user.SavedTeams.Add(savedTeam);
			}
			else
			{
				savedTeam.UpdateFrom(data);
			}
			return base.Execute();
		}
	}
}
