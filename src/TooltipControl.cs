/*
 * Tooltip that follows a parent rect. Init sets the text, registers the tooltip with the
 * WindowManager HUD and finds the cameras that render the parent and the tooltip. Update destroys
 * the tooltip while the primary mouse button is held and otherwise calls UpdatePosition.
 * UpdatePosition projects both rects to screen space and hangs the tooltip below the parent's
 * bottom-left corner, moving it to a screen edge when it would leave the view.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor
{
    public class TooltipControl : Control
    {
        public TMPro.TextMeshProUGUI tooltip;

        private Camera          _parentCamera;
        private Camera          _camera;
        private RectTransform   _parent;
        /// <summary>
        /// True until the first placement; during that placement a parent past the left edge still
        /// positions the tooltip at the parent rather than at the screen's left edge.
        /// </summary>
        private bool            initOffset;

        /// <summary>
        /// Last positions seen; the two start values differ, so unless both positions happen to
        /// equal them, the first call places the tooltip.
        /// </summary>
        private Vector3         _lastParentPos = Vector3.zero;
        private Vector3         _lastPos       = Vector3.one;

        public void Init( RectTransform parent, string text)
        {
            this.tooltip.text = text;
            // Rebuilds the text mesh at once so its geometry matches the new text before
            // placement.
            this.tooltip.ForceMeshUpdate();
            this._parent    = parent;

            WindowManager.instance.AddUIHudControl( this);

            this._parentCamera  = WindowManager.FindCamera( parent.transform);
            this._camera        = WindowManager.FindCamera( this.transform);

            this.initOffset     = true;
        }

        private void Update()
        {
            // Holding the primary mouse button in any frame destroys the tooltip.
            if( Input.GetMouseButton( 0))
            {
                Control.Destroy( this);
            }
            else if( this._parent != null && tooltip != null)
            {
                UpdatePosition();
            }
        }

        private void UpdatePosition()
        {
            // Skips the work unless the parent or the tooltip moved in x or y beyond the 0.001
            // tolerance since the last placement.
            if (!Utils.InaccurateEquals((Vector2)_lastParentPos, (Vector2)_parent.position, 0.001f) || 
                !Utils.InaccurateEquals((Vector2)_lastPos, (Vector2)rectTransform.position, 0.001f))
            {
                this._lastParentPos = _parent.position;
                this._lastPos       = rectTransform.position;

                Vector3[] v    = new Vector3[4];
                this._parent.GetWorldCorners(v);
                // Corner 0 is bottom-left and corner 2 is top-right.
                Vector3 blB    = v[0];
                Vector3 trB    = v[2];

                Vector3 bl     = this._parentCamera.WorldToScreenPoint(blB);
                Vector3 tr     = this._parentCamera.WorldToScreenPoint(trB);
                // A viewport x below 0 or above 1 means that edge lies off screen.
                Vector3 blVP   = this._parentCamera.ScreenToViewportPoint(bl);
                Vector3 trVP   = this._parentCamera.ScreenToViewportPoint(tr);

                this.rectTransform.GetWorldCorners(v);
                blB    = v[0];
                trB    = v[2];

                Vector3 aBl    = this._camera.WorldToScreenPoint(blB);
                Vector3 aTr    = this._camera.WorldToScreenPoint(trB);
                Vector3 aBlVP  = this._camera.ScreenToViewportPoint(aBl);
                Vector3 aTrVP  = this._camera.ScreenToViewportPoint(aTr);

                Vector3 screenPos   = Vector3.zero;
                Vector2 pivot       = Vector2.zero;
                // Tooltip width in screen pixels, used to test for overflow past the right edge.
                float horizontalWidth = aTr.x - aBl.x;

                // Right overflow of either rect takes priority: the tooltip's top-right is pinned
                // to the screen's right edge at the parent's bottom y.
                if( aTrVP.x > 1 || trVP.x > 1)
                {
                    screenPos = new Vector3( this._camera.pixelWidth, bl.y, bl.z);
                    pivot     = new Vector2( 1.0f, 1.0f);
                }
                else if( aBlVP.x < 0 || blVP.x < 0)
                {
                    if( !this.initOffset)
                    {
                        screenPos = new Vector3( 0, bl.y, bl.z);
                        pivot     = new Vector2( 0.0f, 1.0f);
                    }
                    else
                    {
                        screenPos = bl;
                        pivot     = new Vector2( 0.0f, 1.0f);

                        // Same right-edge flip as in the default case below.
                        if( screenPos.x + horizontalWidth > this._camera.pixelWidth)
                        {
                            screenPos = new Vector3( this._camera.pixelWidth, bl.y, bl.z);
                            pivot     = new Vector2( 1.0f, 1.0f);
                        }
                    }
                }
                else
                {
                    screenPos = bl;
                    pivot     = new Vector2( 0.0f, 1.0f);

                    // Example: pixelWidth 1080, bl.x 900 and width 300 give 1200 > 1080, so the
                    // tooltip switches to pivot (1,1) at x 1080 and its right edge meets the
                    // screen edge.
                    if( screenPos.x + horizontalWidth > this._camera.pixelWidth)
                    {
                        screenPos = new Vector3( this._camera.pixelWidth, bl.y, bl.z);
                        pivot     = new Vector2( 1.0f, 1.0f);
                    }
                }

                // The screen point is converted with the tooltip's own camera, though bl.z came
                // from the parent camera's projection.
                screenPos = this._camera.ScreenToWorldPoint( screenPos);

                this.rectTransform.pivot        = pivot;
                // z is fixed at -1 whatever the conversion gives.
                this.rectTransform.transform.position = new Vector3(screenPos.x, screenPos.y, -1);

                this.initOffset = false;
            }
        }
    }
}
