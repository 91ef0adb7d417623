/*
 * Card list panel with a context area and exit buttons; on Start it clears the current GameModule
 * selection. CloseMenu starts the close clip that matches mode and reports whether the animation
 * is still playing, so it can be polled each frame until closing ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class CardsListControl : Control
    {
        /// <summary>
        /// Selects which open and close clip pair is used; mode starts as Bottom, the first value.
        /// </summary>
        public enum AnimMode
        {
            Bottom,
            LeftBottom
        }

        public RectTransform    cardsPanel;
        public RectTransform    contextPanel;
        public ImageLoader      contextImage;
        public Transform        hdRoot;
        public RectTransform    contextTextContainer;
        public TMPro.TextMeshProUGUI contextText;
        public Button           contextTextButton;
        public ButtonController backgroundExitButton;
        public ButtonController exitButton;

        public Animation        anim;
        public AnimationClip    bottomOpen;
        public AnimationClip    bottomClose;
        public AnimationClip    leftBottomOpen;
        public AnimationClip    leftBottomClose;
        
        public TMPro.TextMeshProUGUI  infoTextCount;
        public TMPro.TextMeshProUGUI  infoTextSeparation;
        public TMPro.TextMeshProUGUI  infoTextMaxSlots;
        public TMPro.TextMeshProUGUI  infoText;


        /// <summary>
        /// Keeps CloseMenu from restarting the close clip on repeated calls.
        /// </summary>
        private bool            _hasStartedClosing;

        public View             view { get; set; }
        public AnimMode         mode { get; set; }

        protected override void Start()
        {
            base.Start();

            GameModule.UnselectCurrent( true);
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private bool CloseMenu()
        {
            if( !this._hasStartedClosing)
            {
                this._hasStartedClosing = true;

                switch( this.mode)
                {
                    case AnimMode.Bottom:
                        this.anim.Play( this.bottomClose.name);
                                        break;
                    case AnimMode.LeftBottom:
                        this.anim.Play( this.leftBottomClose.name);
                                        break;
                }
                
            }

            // True while the close clip still runs; later calls only report this and never replay
            // the clip.
            return this.anim.isPlaying;
        }
    }
}
