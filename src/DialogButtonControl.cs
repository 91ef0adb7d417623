/*
 * Wraps a dialog button that takes clicks, long presses and drags from a LongPress component and
 * feeds them to a percentage bar. Clicks and long presses reach the owner's callbacks only while
 * the button is interactable. Each slider change redraws the icon and background, using the second
 * sprite name once the bar is full. Init must run before the first UI update, because the redraw
 * indexes the background names set there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Bellanor
{
    public class DialogButtonControl : ObjectControl
    {
        public Button button;
        public LongPress longPress;

        public Image buttonBackground;
        public Image buttonImage;

        public Text topText;
        public Text bottomText;

        public DialogPercentageBarControl percentageBarControl;

        public Action onLongPress { get; set; }
        public Action onClick { get; set; }

        /// <summary>
        /// Index 0 is used while the bar is below its maximum and index 1 when it is full.
        /// </summary>
        private readonly string[] _defaultBackgrounds = { "Button_action_neutral", "Button_action_highlight" };

        private bool _interactable = true;
        /// <summary>
        /// This also gates the click and long-press callbacks, not only the Unity button and the
        /// bar.
        /// </summary>
        public bool interactable
        {
            get
            {
                return _interactable;
            }

            set
            {
                _interactable = value;
                percentageBarControl.interactable = _interactable;
                button.interactable = _interactable;
            }
        }

        public bool visible
        {
            // activeInHierarchy is false while a parent is inactive, even right after setting this
            // to true.
            get { return gameObject.activeInHierarchy; }
            set
            {
                gameObject.SetActive(value);
                percentageBarControl.visible = value;
            }
        }

        protected override void Start()
        {
            base.Start();
            // Clicks are routed through OnClickTrigger so the interactable check applies, while
            // drags go straight to the bar.
            longPress.onLongPressStart += OnLongPressStart;
            longPress.onLongPressStart += OnLongPressEnd;

            longPress.onLongPressStart += percentageBarControl.OnLongPressStart;
            longPress.onLongPressEnd += percentageBarControl.OnLongPressEnd;
            longPress.onDragEvent += percentageBarControl.OnDrag;

            longPress.onClickEvent += OnClickTrigger;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // These remove the slider handlers added in Init. Removing a delegate that was never
            // added does nothing.
            percentageBarControl.onSliderValueChange -= UpdateHighlights;
            percentageBarControl.onSliderValueChange -= UpdateBottomText;

            longPress.onLongPressStart -= OnLongPressStart;
            longPress.onLongPressStart -= OnLongPressEnd;

            longPress.onLongPressStart -= percentageBarControl.OnLongPressStart;
            longPress.onLongPressEnd -= percentageBarControl.OnLongPressEnd;
            longPress.onDragEvent -= percentageBarControl.OnDrag;

            longPress.onClickEvent -= OnClickTrigger;
        }

        private string[] _backgrounds = null;
        private string[] _icons = null;

        protected override void OnUpdateUI()
        {
            // The bar counts as full only when its value equals maxValue exactly. Icons are
            // optional, but background names must exist with at least two entries.
            if (percentageBarControl.progressBar.value == percentageBarControl.progressBar.maxValue)
            {
                if (_icons != null) buttonImage.sprite = Game.instance.assets.GetTexture(_icons[1]);
                buttonBackground.sprite = Game.instance.assets.GetTexture(_backgrounds[1]);
            }
            else
            {
                if (_icons != null) buttonImage.sprite = Game.instance.assets.GetTexture(_icons[0]);
                buttonBackground.sprite = Game.instance.assets.GetTexture(_backgrounds[0]);
            }
        }

        public void Init(string topText, string[] icons = null, string[] backgrounds = null, bool isBottomTextPercentage = false, DialogPercentageBarControl.Mode mode = DialogPercentageBarControl.Mode.Slider, float sliderMin = 0, float sliderMax = 1, float sliderValue = 0, bool wholeNumbers = false)
        {
            this.topText.text = topText;
            _icons = icons;
            // Passing null backgrounds falls back to the neutral and highlight pair.
            _backgrounds = (backgrounds != null) ? backgrounds : _defaultBackgrounds;
            if (isBottomTextPercentage)
            {
                // The percentage text is only wired when asked for, and the highlight redraw is
                // always wired.
                percentageBarControl.onSliderValueChange += UpdateBottomText;
            }
            percentageBarControl.onSliderValueChange += UpdateHighlights;
            percentageBarControl.Init(mode, sliderMin, sliderMax, sliderValue, wholeNumbers);
        }

        private void OnLongPressStart()
        {
            // The long press is forwarded only when a callback is set and the button is
            // interactable.
            if (onLongPress != null && interactable) Utils.Fire(onLongPress);
        }

        private void OnLongPressEnd()
        {
        }

        private void OnClickTrigger()
        {
            if (onClick != null && interactable) Utils.Fire(onClick);
        }

        /// <summary>
        /// The value is ignored because the redraw reads the bar's state directly.
        /// </summary>
        void UpdateHighlights(float value)
        {
            UpdateUI();
        }

        void UpdateBottomText(float value)
        {
            // The slider value is printed unscaled, so 40 shows as 40%.
            bottomText.text = value.ToString() + "%";
        }
    }
}
