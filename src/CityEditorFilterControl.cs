/*
 * Exposes a filter key, taken from the GameObject name, on its toggle button.
 */
using UnityEngine;

namespace Bellanor
{
    public class CityEditorFilterControl : Control
    {
        public ButtonToggleController selectionButton;

        /// <summary>
        /// Takes the part after the first underscore, so an object named Filter_town gives town; a
        /// name without an underscore throws.
        /// </summary>
        public string filter { get { return name.Split('_')[1]; } }

        protected override void Awake()
        {
            base.Awake();
            selectionButton.userData = filter;
        }
    }
}
