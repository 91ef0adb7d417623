/*
 * Base card that plays a down clip on press and an up clip on release. While the card is held,
 * Update counts time and fires onLongPress once after more than one second. The timer and sent
 * flag reset whenever the pointer is up, so each press fires at most once.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Bellanor
{
    public abstract class CardControl : SelectableObjectControl, IPointerDownHandler, IPointerUpHandler
    {
        public Animation    anim;
        public AnimationClip cardDown;
        public AnimationClip cardUp;
        public UnityEngine.UI.Button selectionButton;
        
        public Action       onLongPress;

        private bool        _isPressed;
        private float       _currentTime;
        private bool        _eventSent;

        protected override void Initialize()
        {
            base.Initialize();

            // Putting the up clip at its end before playing shows the card in its released pose
            // from the start.
            this.anim[ this.cardUp.name].normalizedTime = 1.0f;
			this.anim.Play( this.cardUp.name);
        }

        public virtual void OnPointerDown (PointerEventData eventData)
        {
            // Any running clip is stopped first so the press clip takes over at once.
            if( this.anim.isPlaying)
            {
                this.anim.Stop();
            }

            this.anim.Play( this.cardDown.name);
            this._isPressed = true;
        }

        public virtual void OnPointerUp (PointerEventData eventData)
        {
            if( this.anim.isPlaying)
            {
                this.anim.Stop();
            }

            this.anim.Play( this.cardUp.name);
            this._isPressed = false;
        }

        private void Update()
        {
            if( this._isPressed)
            {
                this._currentTime += Time.deltaTime;
                if( !this._eventSent && this._currentTime > 1f)
                {
                    this._eventSent = true;
                    // _eventSent is already set, so with the selection button disabled this press
                    // never fires, even if the button is enabled while still held.
                    if( this.selectionButton.enabled)
                    {
                        Utils.Fire( this.onLongPress);
                    }
                }
            }
            else
            {
                this._eventSent     = false;
                this._currentTime   = 0;
            }
        }
    }
}
