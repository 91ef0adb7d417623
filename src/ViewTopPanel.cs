/*
 * Adds the player HUD control to the window manager's HUD once at init. Show and hide only toggle
 * its active state, without rebuilding it, and shutdown destroys it.
 */
using UnityEngine;

namespace Bellanor {
  public class ViewTopPanel : View {
    public PlayerHudControl playerInfoPrefab = null;
    private PlayerHudControl playerInfoControl = null;

    protected override void OnViewInit() {
      playerInfoControl = Control.Clone<PlayerHudControl>(playerInfoPrefab, false);

      WindowManager.instance.AddUIHudControl(playerInfoControl);
    }

    protected override void OnViewShow() {
      playerInfoControl.gameObject.SetActive(true);
    }

    protected override void OnViewShutdown() {
      Control.Destroy(playerInfoControl);
    }

    protected override void OnViewHide() {
      playerInfoControl.gameObject.SetActive(false);
    }
  }
}
