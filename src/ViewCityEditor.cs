/*
 * Clones the city editor prefab on init and shows it full screen with the extra true flag; the
 * other hooks are empty.
 */
using UnityEngine;

namespace Bellanor
{
    public class ViewCityEditor : View
    {
        public CityEditorControl editorPrefab;
		CityEditorControl editorControl;

		protected override void OnViewInit()
        {
			editorControl = Control.Clone(editorPrefab);
			WindowManager.instance.SetFullScreenWindow(editorControl, true);
		}

		protected override void OnViewShutdown()
        {
		}

		protected override void OnViewShow ()
        {
		}

		protected override void OnViewHide ()
        {
		}
	}
}
