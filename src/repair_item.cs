/*
 * Starts the repair tutorial once any hero has broken equipment. On the first call it clones the
 * tutorial, watches the customer list for changes and searches once, and each change repeats the
 * search. When an item is found, it stops watching and puts the hero's and item's names into the
 * intro text. It also points the tutorial's card and equip events at that hero and item.
 */
using System.Collections.Generic;

namespace Bellanor
{
	public class repair_item : TutorialChecker
	{
		string _brokenItem;
		Customer _hero;

		/// <summary>
		/// Keeps the first broken item found, checking heroes in order and then each hero's
		/// equipment. If nothing is broken, both fields keep their previous values.
		/// </summary>
		void GetBrokenItem()
		{
			foreach (Customer h in Game.instance.user.Customers)
			{
				foreach (KeyValuePair<Customer.EquipmentType, CustomerEquipment> item in h.equipments)
				{
					if (item.Value.broken)
					{
						_brokenItem = item.Value.uid;
						_hero = h;
						return;
					}
				}
			}
		}

		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			if (!_tutorial)
			{
				_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialRepairItem");
				_tutorial.name = "TutorialRepairItem";
				Game.instance.user.Customers.onChildChange += HeroChange;
				GetBrokenItem();
			}
			
			bool started = _brokenItem != null;
			if (started)
			{
				Game.instance.user.Customers.onChildChange -= HeroChange;
				string itemName = Game.instance.data.items[_brokenItem].name;
				_tutorial.intro[0].SetCustomText(string.Format(Game.instance.text.GetText(_tutorial.intro[0].eventName), _hero.data.name, itemName));
				_tutorial.Play(data.index, data.hideObjectivesPanel);
				// These event names are set after Play and built from the hero uid. For example, a
				// uid of "h1" gives "h1Card".
				_tutorial.intro[1].eventName = (string)_hero.Uid + "Card";
				_tutorial.goals[0].eventName = (string)_hero.Uid + "Card";
				_tutorial.goals[1].eventName = "Equip" + _brokenItem;
			}
			
			return started;
		}

		void HeroChange(object sender, CallbackArg e)
		{
			GetBrokenItem();
		}

		public override bool TutorialFinished()
		{
			return _tutorial.IsFinished;
		}
	}
}
