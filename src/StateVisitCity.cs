namespace Bellanor
{
	/// <summary>
	/// A state for visiting a city. Entering flags the user as transitioning, force-loads the city
	/// map bundle and sends a keep-alive. Once all requested bundles have loaded, Update clears the
	/// flag and starts the visit, and leaving stops it.
	/// </summary>
	public class StateVisitCity : StateShopstory
	{
		private City _city;
		private bool _loaded;

		public StateVisitCity(City city)
		{
			_city = city;
		}

		protected override void TransitionIn(State previous)
		{
			Game.instance.user.IsTransitionningToCity = true;

			LoadingManager.instance.ForceLoadAssetBundle("map_city", typeof(UnityEngine.Sprite));
			Game.instance.KeepAlive();
		}

		protected override Result Update()
		{
			if(!_loaded && LoadingManager.instance.AllRequestedBundleLoaded())
			{
				// _loaded makes StartVisitCity run only once, even though Update keeps returning
				// Continue.
				_loaded = true;
				Game.instance.user.IsTransitionningToCity = false;
				Game.instance.StartVisitCity(_city);
			}
			return Result.Continue;
		}
		
		protected override void TransitionOut(State next)
		{
			// Skipped when no Game instance exists.
			if(Game.instance != null)
			{
				Game.instance.StopVisitCity();
			}
		}
	}
}
