namespace Bellanor
{
	[NetworkEventMetaData]
	public class CharmChangeEvent : NetworkEvent
	{
		/// <summary>
		/// A missing "uid" key throws here; an unknown uid builds a charm that is not added to the
		/// user.
		/// </summary>
		public override NetworkEventExecuteResult Execute()
		{
			Charm charm = Game.instance.user.FindCharmByUid(data["uid"] as string);
			if(charm == null)
			{
				charm = new Charm();
				charm.UpdateFrom(data);
			}
			else
				charm.UpdateFrom(data);
			
			return base.Execute();
		}
	}
}
