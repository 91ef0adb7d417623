/*
 * A single filter button that takes its filter key from its GameObject name and stores it as the
 * button's userData. The button is interactable only while enabled, and it refreshes whenever it
 * reports being enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Bellanor
{
    public class ModuleFilterControl : ObjectControl
    {
        public Image filterImage;
        public ButtonToggleController selectionButton;

        public Sprite selectedBackground;
        public Sprite unselectedBackground;

        /// <summary>
        /// The segment after the first underscore, so a name of Filter_floor gives floor; a name
        /// without an underscore throws IndexOutOfRangeException.
        /// </summary>
        public string filter { get { return name.Split('_')[1]; } }

        protected override void Awake()
        {
            base.Awake();

            selectionButton.userData = filter;
            selectionButton.onEnabled += OnButtonEnabled;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            filterImage.sprite = null;
            selectionButton.onEnabled -= OnButtonEnabled;
        }

        protected override void OnUpdateUI()
        {
            selectionButton.interactable = selectionButton.isEnabled;
        }

        private void OnButtonEnabled()
        {
            UpdateUI();
        }
    }
}
