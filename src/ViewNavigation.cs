/*
 * Hosts the navigation bar and the notifications panel, cloning both under this view's
 * RectTransform at init. It listens for the view manager's layout-created event. The navigation
 * control is shown only while the game state machine is in the workshop, tavern or city state, and
 * hidden for any other layout. Shutdown unsubscribes before destroying both controls.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewNavigation : View
	{
		public NotificationsControl notificationsPrefab;
		public ObjectivesPanel objectivesPanel;

		public NotificationsControl notificationsControl { get; set; }


		public NavigationControl navigationPrefab;

		private NavigationControl navigationControl;

		public NavigationControl GetNavigationControl()
		{
			return navigationControl;
		}

		
		protected override void OnViewInit()
		{
			notificationsControl = Control.Clone( notificationsPrefab );
			notificationsControl.SetParent(GetComponent<RectTransform>());

			navigationControl = Control.Clone(navigationPrefab);
			navigationControl.SetParent(GetComponent<RectTransform>());

			// Undone at shutdown; otherwise the event would keep calling this view after its
			// controls are destroyed.
			Game.instance.views.onLayoutCreated += OnLayoutChanged;
		}

		protected override void OnViewShutdown()
		{
			Game.instance.views.onLayoutCreated -= OnLayoutChanged;

			if(notificationsControl != null)
			{
				Game.instance.DestroyObject(notificationsControl);
				notificationsControl = null;
			}

			Game.instance.DestroyObject(navigationControl);
		}

		public ObjectivesPanel GetObjectivesPanel()
		{
			return objectivesPanel;
		}
		
		private void OnLayoutChanged( object sender, ViewManager.LayoutEvent e )
		{
			// Evaluated on each layout creation, so visibility follows the state current at that
			// moment.
			bool show = Game.instance.gameMachine.InIn<StateWorkshop>()
				|| Game.instance.gameMachine.InIn<StateTavern>()
					|| Game.instance.gameMachine.InIn<StateCity>();
			
			if( navigationControl != null )
				navigationControl.gameObject.SetActive( show );
		}
    }
}
