using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor
{
    /// <summary>
    /// Tooltip placed on screen beside its parent; any mouse or touch press destroys it.
    /// </summary>
    public class TooltipControl : Control
    {
        public TMPro.TextMeshProUGUI tooltip;

        private Camera          _parentCamera;
        private Camera          _camera;
        private RectTransform   _parent;
        private bool            initOffset;

        private Vector3         _lastParentPos = Vector3.zero;
        private Vector3         _lastPos       = Vector3.one;

        public void Init( RectTransform parent, string text)
        {
            this.tooltip.text = text;
            this.tooltip.ForceMeshUpdate();
            this._parent    = parent;

            WindowManager.instance.AddUIHudControl( this);

            // Parent and tooltip can use different cameras, so each side is projected with its own
            // camera.
            this._parentCamera  = WindowManager.FindCamera( parent.transform);
            this._camera        = WindowManager.FindCamera( this.transform);

            // Lets the first placement keep the parent position even when the parent runs off the
            // left edge.
            this.initOffset     = true;
        }

        private void Update()
        {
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
            // Repositions only when the parent or the tooltip has moved by more than 0.001 in x or
            // y. The starting values differ from real positions, so the first frame always runs.
            if (!Utils.InaccurateEquals((Vector2)_lastParentPos, (Vector2)_parent.position, 0.001f) || 
                !Utils.InaccurateEquals((Vector2)_lastPos, (Vector2)rectTransform.position, 0.001f))
            {
                this._lastParentPos = _parent.position;
                this._lastPos       = rectTransform.position;

                Vector3[] v    = new Vector3[4];
                this._parent.GetWorldCorners(v);
                // Corner 0 is bottom-left and corner 2 is top-right, despite the tl and br names.
                Vector3 tlB    = v[0];
                Vector3 brB    = v[2];

                Vector3 tl     = this._parentCamera.WorldToScreenPoint(tlB);
                Vector3 br     = this._parentCamera.WorldToScreenPoint(brB);
                Vector3 tlVP   = this._parentCamera.ScreenToViewportPoint(tl);
                Vector3 brVP   = this._parentCamera.ScreenToViewportPoint(br);

                this.rectTransform.GetWorldCorners(v);
                tlB    = v[0];
                brB    = v[2];

                Vector3 aTl    = this._camera.WorldToScreenPoint(tlB);
                Vector3 aBr    = this._camera.WorldToScreenPoint(brB);
                Vector3 aTlVP  = this._camera.ScreenToViewportPoint(aTl);
                Vector3 aBrVP  = this._camera.ScreenToViewportPoint(aBr);

                Vector3 screenPos   = Vector3.zero;
                Vector2 pivot       = Vector2.zero;
                float horizontalWidth = aBr.x - aTl.x;

                // Past the right edge, the tooltip is pinned to the right side of the screen with
                // a right-hand pivot.
                if( aBrVP.x > 1 || brVP.x > 1)
                {
                    screenPos = new Vector3( this._camera.pixelWidth, tl.y, tl.z);
                    pivot     = new Vector2( 1.0f, 1.0f);
                }
                else if( aTlVP.x < 0 || tlVP.x < 0)
                {
                    if( !this.initOffset)
                    {
                        screenPos = new Vector3( 0, tl.y, tl.z);
                        pivot     = new Vector2( 0.0f, 1.0f);
                    }
                    else
                    {
                        screenPos = tl;
                        pivot     = new Vector2( 0.0f, 1.0f);

                        // Too wide to fit from the parent's corner, so it is pinned to the right
                        // edge.
                        if( screenPos.x + horizontalWidth > this._camera.pixelWidth)
                        {
                            screenPos = new Vector3( this._camera.pixelWidth, tl.y, tl.z);
                            pivot     = new Vector2( 1.0f, 1.0f);
                        }
                    }
                }
                else
                {
                    screenPos = tl;
                    pivot     = new Vector2( 0.0f, 1.0f);

                    if( screenPos.x + horizontalWidth > this._camera.pixelWidth)
                    {
                        screenPos = new Vector3( this._camera.pixelWidth, tl.y, tl.z);
                        pivot     = new Vector2( 1.0f, 1.0f);
                    }
                }

                screenPos = this._camera.ScreenToWorldPoint( screenPos);

                this.rectTransform.pivot        = pivot;
                // The z value is fixed at -1 so the tooltip sits in front.
                this.rectTransform.transform.position = new Vector3(screenPos.x, screenPos.y, -1);

                this.initOffset = false;
            }
        }
    }
}
