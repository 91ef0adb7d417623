/*
 * Shows the tavern listing full screen for one hero. The control is created and subscribed at
 * init, unsubscribed at shutdown, and given the hero on each show. Tapping a card creates and
 * shows a ViewQuest carrying that card's quest or adventure data.
 */
using UnityEngine;

namespace Bellanor {
  public class ViewTavernPatron : View {
    public TavernControl tavernPrefab = null;

    private TavernControl tavernControl = null;

    public Customer hero {
      get;
      set;
    }

    protected override void OnViewInit() {
      tavernControl = Control.Clone<TavernControl>(tavernPrefab, false);
      tavernControl.onTavernCardSelected += OnTavernCardSelected;

      WindowManager.instance.SetFullScreenWindow(tavernControl, false);
    }

    protected override void OnViewShutdown() {
      tavernControl.onTavernCardSelected -= OnTavernCardSelected;

      WindowManager.instance.RemoveCurrentFullScreenWindow();
    }

    protected override void OnViewShow() {
      // hero must be set before ViewShow, since it is copied only here.
      tavernControl.hero = hero;
    }

    protected override void OnViewHide() {
    }

    private void OnTavernCardSelected(object cardData) {
      var questView = Game.instance.views.ViewCreate<ViewQuest>();
      if (cardData is QuestData) {
        questView.questData = cardData as QuestData;
      } else {
        // Any card data that is not QuestData is cast to AdventureData; other types yield null.
        questView.adventureData = cardData as AdventureData;
      }
      questView.ViewShow();
    }
  }
}
