/*
 * Builds the city HUD: it clones the boosts and slots panels under itself and wires a back button.
 * Back returns to the tavern or the workshop, depending on which layout was shown before the city.
 * The back badge starts lit when a quest is done (coming from the tavern) or a slot is done
 * (otherwise). Any later child change in the watched collection lights it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace Bellanor
{
  public class CityHudControl : Control
  {
    public ButtonController back;
    public CityBoostsControl boostsPrefab;
    public CitySlotsControl slotsPrefab;
    public Image backNotification;
    ViewLayout _previousView;

    protected override void Start()
    {
      base.Start();

      var boosts = Control.Clone<CityBoostsControl>(this.boostsPrefab, false);
      boosts.SetParent(this);

      var slots = Control.Clone<CitySlotsControl>(this.slotsPrefab, false);
      slots.SetParent(this);

      this.back.onClick.AddListener(OnBack);

      // Captured once in Start; OnDestroy and OnBack branch on this same value, so the handler is
      // removed from the same collection it was added to.
      this._previousView = Game.instance.views.previousLayout;
      if (this._previousView is LayoutTavern)
      {
        this.backNotification.gameObject.SetActive(Game.instance.user.Quests.Where(x => x.State == "done").Count() > 0);
        Game.instance.user.Quests.onChildChange += OnSlotsChanges;
      }
      else
      {
        this.backNotification.gameObject.SetActive(Game.instance.user.Slots.Where(x => x.Done == true).Count() > 0);
        Game.instance.user.Slots.onChildChange += OnSlotsChanges;
      }
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      this.back.onClick.RemoveListener(OnBack);

      if (this._previousView is LayoutTavern)
      {
        Game.instance.user.Quests.onChildChange -= OnSlotsChanges;
      }
      else
      {
        Game.instance.user.Slots.onChildChange -= OnSlotsChanges;
      }
    }

    private void OnSlotsChanges(object sender, CallbackArg e)
    {
      this.backNotification.gameObject.SetActive(true);
    }

    private void OnBack()
    {
      // Back does nothing while the view system is busy.
      if (Game.instance.views.IsIdle())
      {
        if (this._previousView is LayoutTavern)
        {
          Game.instance.gameMachine.TransitionTo<StateTavern>();
          Game.instance.soundManager.PlaySound(eSoundId.eSFX_GoTavern);
        }
        else
        {
          Game.instance.gameMachine.TransitionTo<StateWorkshop>();
          Game.instance.soundManager.PlaySound(eSoundId.eSFX_GoShop);
        }
      }
    }
  }
}
