namespace Bellanor
{
	[NetworkEventMetaData]
	public class CharmChangeEvent : NetworkEvent
	{
		/// <summary>
		/// A missing "uid" key throws here; an unknown uid builds a new charm and adds it to the
		/// user.
		/// </summary>
		public override NetworkEventExecuteResult Execute()
		{
			Charm charm = Game.instance.user.FindCharmByUid(data["uid"] as string);
			if(charm == null)
			{
				charm = new Charm();
				charm.UpdateFrom(data);
				Game.instance.user.charms.Add(charm);
			}
			else
				charm.UpdateFrom(data);
			
			return base.Execute();
		}
	}
}
