/*
 * Panel button whose selected setter switches the label's font size, the background material and
 * the select or deselect animation. A click selects it, and Deselect is public so outside code can
 * turn it off. With preSelected set, Start selects it already in its final pose.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class PanelButtonControl : Control
    {
        public TMPro.TextMeshProUGUI    buttonText;
        public Image            backgroundImage;

        public Material         uiSelectedMaterial;
        public Material         uiDeselectedMaterial;

        public Animation        anim;
        public AnimationClip    selectAnim;
        public AnimationClip    deselectAnim;

        public Button           panelButton;

        public bool             preSelected;

        private bool            _selected;

        public bool selected
        {
            get { return _selected; }
            // Applies the look on every set, even with the same value, which is why Select and
            // Deselect check first to avoid replaying a clip.
            set
            {
                _selected = value;

                if (this._selected)
                {
                    buttonText.fontSize    = 24f;
                    backgroundImage.material   = this.uiSelectedMaterial;

                    this.anim.Play( this.selectAnim.name);
                }
                else
                {
                    buttonText.fontSize    = 18f;
                    backgroundImage.material   = this.uiDeselectedMaterial;
                    
                    this.anim.Play( this.deselectAnim.name);
                }
            }
        }

        protected override void Start()
        {
            base.Start();

            this.panelButton.onClick.AddListener( this.Select);

            if( this.preSelected)
            {
                // Cleared so the preselection happens only once.
                this.preSelected = false;
                // The select clip is parked at its full length with speed 0, so the setter's Play
                // shows the end pose; speed is then restored for later plays.
                float time = this.selectAnim.length;
                this.animation[ this.selectAnim.name].time  = time;
                this.animation[ this.selectAnim.name].speed = 0.0f;

                this.selected = true;

                this.animation[ this.selectAnim.name].speed = 1.0f;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.panelButton.onClick.RemoveListener( this.Select);
        }

        private void Select()
        {
            if( !this.selected)
            {
                this.selected = true;
            }
        }

        public void Deselect()
        {
            if (this.selected)
            {
                this.selected = false;
            }
        }
    }
}
