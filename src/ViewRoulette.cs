/*
 * Builds a fresh RouletteControl on each show, parents it under UIContent, and hands it the
 * roulette object, the world camera and the canvas held in uiCamera. Each hide destroys it.
 */
using UnityEngine;

namespace Bellanor {
  public class ViewRoulette : View {
    public RectTransform UIContent = null;
    public RouletteControl roulettePrefab = null;
    private RouletteControl rouletteControl = null;
    public Camera worldCamera = null;
    public Canvas uiCamera = null;
    public RouletteObjControl rouletteObjControl = null;

    protected override void OnViewShow() {
      base.OnViewShow();

      rouletteControl = Control.Clone<RouletteControl>(roulettePrefab, false);

      rouletteControl.SetParent(UIContent);
      rouletteControl.rouletteObjControl = rouletteObjControl;
      rouletteControl.worldCamera = worldCamera;
      rouletteControl.canvas = uiCamera;
    }

    protected override void OnViewHide() {
      base.OnViewHide();

      // Because show creates the control and hide destroys it, the control exists only while the
      // view is visible.
      Control.Destroy(rouletteControl);
    }
  }
}
