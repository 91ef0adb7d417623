/*
 * Starts the inn tutorial once some inventory item can be crafted with an "si" ingredient and the
 * loading level is at least 2. On the first call it scans the inventory for such an item and
 * listens for new-recipe server events, each of which checks only the unlocked item. When the
 * tutorial starts, it allows the tavern, stops listening and fills the intro text with the
 * unlocking item's name. The fields are protected so start_quest reuses the same search.
 */
using System;
using UnityEngine;

namespace Bellanor
{
	public class go_in_inn : TutorialChecker
	{
		protected bool _siNeeded;
		protected string _si;
		protected string _itemUnock;

		/// <summary>
		/// Returns the id of the ingredient whose type is "si", checking the first ingredient
		/// before the second, and records the item's name in _itemUnock. An item that cannot be
		/// crafted, or that has no "si" ingredient, gives null and leaves _itemUnock unchanged.
		/// </summary>
		protected string GetNeededSi(InventoryItem ii)
		{
			string rsp = null;
			if (ii.CanCraft)
			{
				if (ii.itemData.i1t == "si")
				{
					rsp = ii.itemData.item1;
					_itemUnock = ii.itemData.name;
				}
				else if (ii.itemData.i2t == "si")
				{
					rsp = ii.itemData.item2;
					_itemUnock = ii.itemData.name;
				}
			}
			return rsp;
		}
		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			if (!_tutorial)
			{
				_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialGoInInn");
				_tutorial.name = "TutorialGoInInn";
				foreach (InventoryItem ii in Game.instance.user.Inventory)
				{
					_si = GetNeededSi(ii);
					if (_si != null)
					{
						_siNeeded = true;
						break;
					}
				}
				Game.instance.serverEventDispatcher.AddListener<UnlockNewRecipeEvent>(OnUnlockNewRecipe);
			}
			
			// _siNeeded is never reset here, so a recipe event received between calls lets a later
			// call start.
			bool started = _siNeeded && LoadingManager.instance.currentLoadLevel >= 2;
			if (started)
			{
				Game.instance.user.ForceCanGoInTavern = true;
				// hack to notify listeners of a change
				Game.instance.user.TutorialInvest.value++;
				Game.instance.user.TutorialInvest.value--;
				Game.instance.serverEventDispatcher.RemoveListener<UnlockNewRecipeEvent>(OnUnlockNewRecipe);

				// need to have the correct reward si for text
				_tutorial.intro[0].SetCustomText(string.Format(Game.instance.text.GetText(_tutorial.intro[0].eventName), _itemUnock));
				_tutorial.Play(data.index, data.hideObjectivesPanel);
			}
			
			return started;
		}

		/// <summary>
		/// A new recipe only sets _siNeeded when it needs an "si" ingredient; otherwise the earlier
		/// state is kept.
		/// </summary>
		void OnUnlockNewRecipe(object sender, NetworkEventDispatcher.EventArgs args)
		{
			UnlockNewRecipeEvent data = args.evt as UnlockNewRecipeEvent;
			InventoryItem ii = Game.instance.user.FindInventoryItemByUid(data.uid);
			_si = GetNeededSi(ii);
			if (_si != null)
			{
				_siNeeded = true;
			}
		}

		public override bool TutorialFinished()
		{
			bool finished = _tutorial.IsFinished;
			if (finished)
				Game.instance.user.ForceCanGoInTavern = false;
			return finished;
		}
	}
}
