namespace Bellanor
{
	/// <summary>
	/// An event shown in turn (popups...): Game queues it and calls Execute every frame until it
	/// returns Stop. The first call runs Init, which may start gameMachine; Execute then updates
	/// the machine and continues while it runs.
	/// </summary>
	public class SequentialNetworkEvent : NetworkEvent
	{
		protected Machine gameMachine;
		bool _initialized;

		public SequentialNetworkEvent()
		{
			gameMachine = new Machine(GetType().Name);
		}

		protected virtual void Init()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			if (!_initialized)
			{
				_initialized = true;
				Init();
			}

			if (gameMachine.started)
				gameMachine.Update();

			if (gameMachine.started)
				return NetworkEventExecuteResult.Continue;

			return NetworkEventExecuteResult.Stop;
		}
	}
}
