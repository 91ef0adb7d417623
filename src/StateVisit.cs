/*
 * Visit of another player. Entry clears all windows, sets the visit layout, builds the visited
 * user from the event and disables the PersistentDataManager; exit drops the visited user and
 * enables it again.
 */
namespace Bellanor
{
    public class StateVisit : StateShopstory
    {
		private UpdateVisitingUser _visitingUser;

		public StateVisit(UpdateVisitingUser visitingUser)
		{
			_visitingUser = visitingUser;
		}

		protected override void TransitionIn(State previous)
		{
			WindowManager.instance.DestroyAll();
			Game.instance.views.SetLayout<LayoutVisit>();
			Game.instance.StartVisitUser(_visitingUser);
			Bootstrap.instance.GetComponent<PersistentDataManager>().enable = false;
		}

		protected override Result Update()
		{
			var user = Game.instance.visitingUser;

			Debug.Assert(user != null);

			for (int i = 0; i < Game.instance.visitingUser.Slots.Count; ++i)
			{
				Slot slot = Game.instance.visitingUser.Slots[i];

				if (slot.Done == true || slot.Locked.value == true || slot.Uid.value == null)
					continue;
			}

			return Result.Continue;
		}

		/// <summary>
		/// StopVisitUser asserts that a visit is on, so this relies on TransitionIn having run.
		/// </summary>
		protected override void TransitionOut(State next)
		{
			Game.instance.StopVisitUser();
			Bootstrap.instance.GetComponent<PersistentDataManager>().enable = true;
		}
	}
}
