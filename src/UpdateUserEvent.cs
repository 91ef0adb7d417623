namespace Bellanor
{
	/// <summary>
	/// A change to the player's own fields that no other event carries: the shop level after an
	/// expansion ("sLevel"), the tutorial investment ("tutInv"), the roulette after a spin
	/// ("roulette": spins, seed, streak). The data holds user keys as the sign-in sends them and is
	/// applied the same way.
	/// </summary>
	[NetworkEventMetaData]
	public class UpdateUserEvent : NetworkEvent
	{
		public UpdateUserEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Game.instance.user.UpdateFrom(data);
			return base.Execute();
		}
	}
}
