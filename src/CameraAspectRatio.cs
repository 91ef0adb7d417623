/*
 * Fits the attached camera's viewport to the window manager's forced aspect ratio, centred with
 * bars on the unused sides. Start and OnEnable apply it, OnDisable restores full screen, and the
 * component stays in the bootstrap cache while it exists.
 */
using UnityEngine;

namespace Bellanor
{
    public class CameraAspectRatio : MonoBehaviour
    {
        void Start()
        {
            UpdateRatio(WindowManager.instance.forceApsctRatio);
            Bootstrap.RegisterObject(Bootstrap.ObjectCacheType.ActiveCameraApsectRatio,this);
        }

        void OnDestroy()
        {
            Bootstrap.UnRegisterObject(Bootstrap.ObjectCacheType.ActiveCameraApsectRatio,this, true);
        }

        void OnEnable()
        {
            if(WindowManager.instance)
            {
                UpdateRatio(WindowManager.instance.forceApsctRatio);
            }   
        }

        void OnDisable()
        {
            UpdateRatio(0f);
        }

        public void UpdateRatio(float ratio)
        {
            // A ratio of zero, or the open-ratio flag, gives the full screen.
            if (ratio == 0f || WindowManager.instance.openAspectRatio)
            {
                GetComponent<Camera>().rect = new Rect(0f, 0f, 1f, 1f);
                return;
            }

            var scale = (float) Screen.width / Screen.height;

            if (scale > ratio)
            {
                // Screen wider than the ratio: 1920x1080 (1.778) at 4:3 gives diff 0.25, so x
                // 0.125, width 0.75.
                var diff = (1f - ratio / scale);
                GetComponent<Camera>().rect = new Rect(diff / 2, 0, 1f - diff, 1f);
            }
            else
            {
                // Screen narrower than the ratio trims height instead, with bars top and bottom.
                var diff = (1f - scale / ratio);
                GetComponent<Camera>().rect = new Rect(0, diff / 2, 1f, 1f - diff);
            }
        }
    }
}
