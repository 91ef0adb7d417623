/*
 * Creates the tavern HUD control once at init, parents it under contentPanel, and destroys it at
 * shutdown; show and hide do nothing, so the control lives as long as the view.
 */
using UnityEngine;

namespace Bellanor {
  public class ViewTavernHud : View {
    public TavernHudControl tavernHudControlPrefab = null;
    public RectTransform contentPanel = null;

    private TavernHudControl tavernControl = null;

    protected override void OnViewInit() {
      tavernControl = Control.Clone<TavernHudControl>(tavernHudControlPrefab, false);

      tavernControl.SetParent(contentPanel);
    }

    protected override void OnViewShutdown() {
      Control.Destroy(tavernControl);
    }

    protected override void OnViewShow() {
    }

    protected override void OnViewHide() {
    }
  }
}
