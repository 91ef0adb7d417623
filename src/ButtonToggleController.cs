/*
 * Turns ButtonController into a toggle whose isToggled setter drives the sprite, toggle animation
 * and font material. A click either flips the state (isSingleToggle) or only switches it on,
 * leaving switching off to outside code such as ButtonsToggleController. Awake captures the up and
 * pressed sprites for sprite-swap buttons. onToggle fires before the state changes and onToggled
 * after it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class ButtonToggleController : ButtonController
    {
        /// <summary>
        /// Both are captured in Awake from the image sprite and the Button's pressed sprite; the
        /// setter swaps between them only when both are set.
        /// </summary>
        private Sprite      _up;
        private Sprite      _down;

        public AnimationClip    animUp;
        public AnimationClip    animDown;
        public Material         selectedFont;
        public Material         unselectedFont;
        public bool             isSingleToggle;

        private bool _isToggled;
        private bool _isEnabled;

        public Action<ButtonToggleController>   onToggle;
        public Action                           onToggled;
        public Action                           onEnabled;

        public bool isToggled
        {
            get { return _isToggled; }
            set
            {
                // For single toggles the visuals are reapplied even when the value is unchanged.
                if (_isToggled != value || this.isSingleToggle == true)
                {
                    _isToggled = value;
                    
                    if( _button.transition == Selectable.Transition.SpriteSwap && _down != null && _up != null)
                    {
                        this.sprite = _isToggled ? _down : _up;
                    }
                    
                    if( this.animUp != null && this.animDown != null)
                    {
                        // StopAll cancels any running clip, including the opposite toggle clip.
                        this._animation.Play( _isToggled ? this.animDown.name : this.animUp.name, PlayMode.StopAll);
                    }
                    
                    if( buttonText != null)
                    {
                        buttonText.fontSharedMaterial = _isToggled ? this.selectedFont : this.unselectedFont;
                    }
                }
            }
        }

        /// <summary>
        /// The sprite shown while not toggled; shown at once if the button is not toggled now.
        /// </summary>
        public Sprite spriteUp
        {
            get { return _up; }
            set
            {
                _up = value;
                if (!_isToggled && value != null)
                {
                    this.sprite = value;
                }
            }
        }

        public bool isEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                // Fires on every set, even when the value does not change.
                Utils.Fire( onEnabled);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if( _button.transition == Selectable.Transition.SpriteSwap)
            {
                _up = this.sprite;
                _down = this._button.spriteState.pressedSprite;
            }
        }

        protected override void OnClick()
        {
            base.OnClick();

            // This fires before the local change, so a group listener that sets isToggled runs
            // first, and a single toggle then flips the value that listener left.
            Utils.Fire<ButtonToggleController>( onToggle, this);

            // Single toggles flip, while the others can only be switched on by a click, never off.
            if( this.isSingleToggle)
            {
                this.isToggled  = !this._isToggled;
            }
            else if (!this.isToggled)
            {
                this.isToggled = true;
            }

            Utils.Fire( onToggled);
        }
    }
}
