/*
 * On init, clones the avatar prefab and shows it as the full-screen window. The shutdown, show and
 * hide hooks do nothing, so shutdown leaves the window in place.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewAvatar : View
    {
        public AvatarControl avatarPrefab;
        private AvatarControl avatarControl;

        protected override void OnViewInit()
        {
            avatarControl = Control.Clone(avatarPrefab);

            WindowManager.instance.SetFullScreenWindow(avatarControl);
        }

        protected override void OnViewShutdown()
        {

        }

        protected override void OnViewShow()
        {

        }

        protected override void OnViewHide()
        {

        }
    }

}
