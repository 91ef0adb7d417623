/*
 * Popup describing a package. OnUpdateUI fills the title, a how-to-exit hint and the description
 * from data as StarterPackageData, and leaves the texts unchanged without such data. Clicking
 * exitPanel asks the WindowManager to remove the popup window; the listener is added in Start and
 * removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class StarterPackageInfoControl : ObjectControl
    {
        public TMPro.TextMeshProUGUI    title;
        public TMPro.TextMeshProUGUI    howToExit;
        public TMPro.TextMeshProUGUI    description;
        public Button                   exitPanel;

        private StarterPackageData package  { get { return this.data as StarterPackageData; } }

        protected override void Start()
        {
            base.Start();

            this.exitPanel.onClick.AddListener( OnExit);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.exitPanel.onClick.RemoveListener( OnExit);
        }

        protected override void OnUpdateUI()
        {
            if (this.package != null)
            {
                title.text          = this.package.name;
                howToExit.text      = Game.instance.text.GetText( "dialog_how_to_exit", true);
                description.text    = this.package.description;
            }
        }

        private void OnExit()
        {
            WindowManager.instance.RemovePopupWindow( null);
        }
    }
}
