namespace Bellanor
{
	/// <summary>
	/// The state for PvP mode. Entering builds and initializes a fresh PvPManager, switches to the
	/// PvP layout and sends a keep-alive. The state never ends by itself, leaving shuts the manager
	/// down, and manager stays null until the state is first entered.
	/// </summary>
	public class StatePvP : State
	{
		private PvPManager _manager;
		public PvPManager manager
		{
			get
			{
				return _manager;		
			}
		}
		
		protected override void TransitionIn (State previous)
		{
			_manager = new PvPManager();
			_manager.Initialize();
			Game.instance.views.SetLayout<LayoutPvP> ();
			Game.instance.KeepAlive();
		}
		
		protected override Result Update ()
		{
			return Result.Continue;
		}
		
		protected override void TransitionOut(State next)
		{
			base.TransitionOut(next);
			_manager.Shutdown();
		}
	}
}
