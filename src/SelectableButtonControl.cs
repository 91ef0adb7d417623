/*
 * Press feedback for selectable objects: pointer down plays buttonDown and pointer up plays
 * buttonUp, each first stopping any running clip so the new one takes over. Unlike CardControl,
 * there is no long-press timing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Bellanor
{
    public abstract class SelectableButtonControl : SelectableObjectControl, IPointerDownHandler, IPointerUpHandler
    {
        public Animation    anim;
        public AnimationClip buttonDown;
        public AnimationClip buttonUp;
        public UnityEngine.UI.Button selectionButton;

        public void OnPointerDown (PointerEventData eventData)
        {
            if( this.anim.isPlaying)
            {
                this.anim.Stop();
            }

            this.anim.Play( this.buttonDown.name);
        }

        public void OnPointerUp (PointerEventData eventData)
        {
            if( this.anim.isPlaying)
            {
                this.anim.Stop();
            }

            this.anim.Play( this.buttonUp.name);
        }
    }
}
