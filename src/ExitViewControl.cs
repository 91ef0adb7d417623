/*
 * Closes the assigned view when exitButton is clicked and does nothing if no view is set; the
 * listener is added in Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class ExitViewControl : Control
    {
        public Button exitButton;

        public View view { get; set; }

        protected override void Start()
        {
            base.Start();

            this.exitButton.onClick.AddListener( OnExit);
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.exitButton.onClick.RemoveListener( OnExit);
        }

        private void OnExit()
        {
            if( this.view != null)
            {
                this.view.ViewClose();
            }
        }
    }
}
