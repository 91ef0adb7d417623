/*
 * Groups toggles so that one is on at a time. Start subscribes to each toggle's onToggle and, if
 * selected is preset, applies it. OnToggle switches the given toggle on and every other one off,
 * records it as selected and fires OnChange.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor
{
    public class ButtonsToggleController : UIBehaviour
    {
        public ButtonToggleController[] toggles;
        public ButtonToggleController selected;

        public Action OnChange;

        protected override void Start()
        {
            base.Start();

            for (int i = 0; i < toggles.Length; i++)
            {
                toggles[i].onToggle += OnToggle;
            }

            if (selected != null)
            {
                this.OnToggle(selected);
            }
        }

        protected override void OnDestroy()
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                toggles[i].onToggle -= OnToggle;
            }

            selected = null;
        }

        public void OnToggle( ButtonToggleController instance)
        {
            foreach ( ButtonToggleController toggle in toggles)
            {
                // If instance is not in the array, every toggle ends up off and selected keeps its
                // old value.
                if( toggle != instance)
                {
                    toggle.isToggled = false;
                }
                else
                {
                    toggle.isToggled = true;
                    selected = toggle;
                }
            }

            Utils.Fire( OnChange);
        }
    }
}
