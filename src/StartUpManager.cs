namespace Bellanor
{
	/// <summary>
	/// Tracks the start of a session: it is finished once the player stands in the ready workshop
	/// with no sequential event or window in the way. Events that would interrupt the start park
	/// themselves here (the pvp season end) and are shown when it finishes.
	/// </summary>
	public class StartUpManager
	{
		bool _isFinished;
		Machine _parkedMachine;

		public bool isFinished { get { return _isFinished; } }

		/// <summary>
		/// A season end that arrived during the start; its popup is shown when the start finishes.
		/// </summary>
		public PvpSeasonEndEvent seasonEndEvent { get; set; }

		public void Update()
		{
			Game game = Game.instance;
			if (!_isFinished && game.user != null && game.views != null &&
				game.views.IsInReadyLayout<LayoutWorkshop>() && !game.inSequentialEvents &&
				WindowManager.instance.currentLayer == WindowStacksManager.UILayer.None)
			{
				_isFinished = true;

				if (seasonEndEvent != null)
				{
					_parkedMachine = new Machine("StartUp");
					_parkedMachine.TransitionTo(new PvpSeasonEndEvent.Popup(seasonEndEvent));
					seasonEndEvent = null;
				}
			}

			if (_parkedMachine != null)
			{
				if (_parkedMachine.started)
				{
					_parkedMachine.Update();
				}
				else
				{
					_parkedMachine.Dispose();
					_parkedMachine = null;
				}
			}
		}

		/// <summary>
		/// A new session starts again (after the user is shut down).
		/// </summary>
		public void Reset()
		{
			_isFinished = false;
			seasonEndEvent = null;
			if (_parkedMachine != null)
			{
				_parkedMachine.Stop();
				_parkedMachine.Dispose();
				_parkedMachine = null;
			}
		}
	}
}
