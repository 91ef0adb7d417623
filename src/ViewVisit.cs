/*
 * View used while visiting. It clones a crafting slots control under its own RectTransform and
 * wires an exit button that returns the game machine to a state matching the previous layout.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class ViewVisit : View
	{
		public Button exitButton;
		public CraftingSlotsControl craftingSlotsControlPrefabs;
		private CraftingSlotsControl craftingSlotsControl;

		protected override void OnViewInit()
		{
			exitButton.onClick.AddListener(OnExitButton);
			craftingSlotsControl = Control.Clone<CraftingSlotsControl>(craftingSlotsControlPrefabs, false);
			Control.SetParent(craftingSlotsControl.rectTransform, GetComponent<RectTransform>());
		}

		protected override void OnViewShutdown()
		{
			// Clears every runtime listener on the button, not only the one added at init.
			exitButton.onClick.RemoveAllListeners();
		}

		protected override void OnViewShow()
		{
		}

		protected override void OnViewHide()
		{
		}

		private void OnExitButton()
		{
			// Clicks while the view system is not idle are ignored; any previous layout other than
			// city or tavern falls back to the workshop state.
			if (Game.instance.views.IsIdle())
			{
				ViewLayout previous = Game.instance.views.previousLayout;
				if (previous is LayoutWorkshop)
				{
					Game.instance.gameMachine.TransitionTo<StateWorkshop>();
				}
				else if (previous is LayoutCity)
				{
					Game.instance.gameMachine.TransitionTo<StateCity>();
				}
				else if (previous is LayoutTavern)
				{
					Game.instance.gameMachine.TransitionTo<StateTavern>();
				}
				else
				{
					Game.instance.gameMachine.TransitionTo<StateWorkshop>();
				}
			}
		}
	}
}
