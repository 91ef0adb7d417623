/*
 * Manages the tavern's group of five filter toggles and remembers the player's choice. A change of
 * selection stores the selected toggle's userData under a per-user cookie key, flushes it and
 * fires RefreshCallback. RefreshFilters re-enables every toggle and reselects the saved filter,
 * falling back to the first toggle when nothing is saved or no toggle matches.
 */
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.UI;
using TMPro;
using System.Text;
namespace Bellanor
{
	public class TavernFiltersControl : Control {
	
		public ButtonsToggleController toggleGroup;

		public Action RefreshCallback;

		public const string	T_RECENT = "recent";
		public const string	T_NORMAL = "normal";
		public const string T_TIER1 = "tier1";
		public const string T_TIER2 = "tier2";
		public const string T_TIER3 = "tier3";

		public string currentFilter { get {return toggleGroup.selected.userData;} }
	
		public override void Attach() {
			base.Attach();
			toggleGroup.OnChange += OnSelectedFilterChange;
			// Assumes at least five toggles; the first one gets no label.
			toggleGroup.toggles[0].text = String.Empty;
			toggleGroup.toggles[1].text = "321";
			toggleGroup.toggles[2].text = "T1";
			toggleGroup.toggles[3].text = "T2";
			toggleGroup.toggles[4].text = "T3";
		}

		public override void Detach() {
			base.Detach();
			toggleGroup.OnChange -= OnSelectedFilterChange;
		}

		private void OnSelectedFilterChange(){
			// The key is the user id followed by :TavernFilter, so each user keeps a separate
			// choice.
			Game.instance.gameCookie.SetString(Game.instance.user.Id + ":TavernFilter", currentFilter);
			Game.instance.gameCookie.Flush();
			Utils.Fire(RefreshCallback);
		}

		public void RefreshFilters(){

			foreach( ButtonToggleController toggle in toggleGroup.toggles){
				toggle.isEnabled = true;
			}

			string cookieFilter = Game.instance.gameCookie.GetString(Game.instance.user.Id + ":TavernFilter", String.Empty);

			if(!String.IsNullOrEmpty(cookieFilter)){

				// SingleOrDefault throws if two toggles share the saved userData.
				ButtonToggleController button = toggleGroup.toggles.SingleOrDefault(x => x.userData == cookieFilter);

				if (button != null){
					toggleGroup.OnToggle(button);
				}else{
					toggleGroup.OnToggle(toggleGroup.toggles[0]);
				}
			}
			else{
				toggleGroup.OnToggle(toggleGroup.toggles[0]);
			}


	}
		
	}

}
