/*
 * Wraps two Unity sliders as one dialog bar. In ProgressBar mode, progressBar carries the value
 * and raises onProgressBarValueChange only when it reaches its maximum. In Slider mode, the user
 * drags percentageSlider, whose value is echoed into percentageText and raised through
 * onSliderValueChange. Listeners are added in Start and removed in OnDestroy, so changes made
 * before Start reach neither the text nor the callbacks.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Bellanor
{
    public class DialogPercentageBarControl : ObjectControl
    {
        public Slider progressBar;
        public Slider percentageSlider;
        public Text percentageText;
        /// <summary>
        /// Gates only this class's drag and long-press forwarding; the Slider components keep their
        /// own interactable flags.
        /// </summary>
        private bool _interactable = true;

        public enum Mode
        {
            ProgressBar,
            Slider
        }

        public Mode mode { get; set; }

        public Action<float> onSliderValueChange { get; set; }
        public Action<float> onProgressBarValueChange { get; set; }
        public bool interactable
        {
            get { return _interactable; }
            set { _interactable = value; }
        }

        /// <summary>
        /// Reads and writes progressBar only, whatever the mode.
        /// </summary>
        public float value
        {
            get { return progressBar.value; }
            set { progressBar.value = value; }
        }

        public bool visible
        {
            set { gameObject.SetActive(value); }
        }

        protected override void Start()
        {
            base.Start();
            percentageSlider.onValueChanged.AddListener(OnSliderValueChange);
            progressBar.onValueChanged.AddListener(OnProgressBarValueChange);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            percentageSlider.onValueChanged.RemoveListener(OnSliderValueChange);
            progressBar.onValueChanged.RemoveListener(OnProgressBarValueChange);
        }
        /// <summary>
        /// Each refresh in Slider mode flips the slider's active state from activeInHierarchy, so a
        /// long-press start and end pair returns it to its state before the press. It then re-sends
        /// the current value so the text and callback match.
        /// </summary>
        protected override void OnUpdateUI()
        {
            if (mode == Mode.Slider)
            {
                bool activeInHierarchy = percentageSlider.gameObject.activeInHierarchy;
                percentageSlider.gameObject.SetActive(!activeInHierarchy);
                OnSliderValueChange(percentageSlider.value);
            }
        }
        /// <summary>
        /// Sets range, value and rounding on percentageSlider only; progressBar keeps its own
        /// range.
        /// </summary>
        public void Init(Mode mode, float min = 0, float max = 1, float value = 0, bool wholeNumbers = false)
        {
            this.mode = mode;
            percentageSlider.minValue = min;
            percentageSlider.maxValue = max;
            percentageSlider.value = value;
            percentageSlider.wholeNumbers = wholeNumbers;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (mode == Mode.Slider && interactable)
            {
                percentageSlider.OnDrag(eventData);
            }
        }

        public void OnLongPressStart()
        {
            if (mode == Mode.Slider && interactable)
            {
                UpdateUI();
            }
        }
        public void OnLongPressEnd()
        {
            if (mode == Mode.Slider && interactable)
            {
                UpdateUI();
            }
        }

        void OnSliderValueChange(float value)
        {
            if (onSliderValueChange != null)
            {
                Utils.Fire(onSliderValueChange, value);
            }
            // The value is shown unscaled: with Init's default 0 to 1 range, a value of 0.5 reads
            // "0.5%".
            percentageText.text = value + "%";
        }

        void OnProgressBarValueChange(float value)
        {
            if (progressBar.value == progressBar.maxValue)
            {
                if (onProgressBarValueChange != null)
                {
                    Utils.Fire(onProgressBarValueChange, value);
                }
            }
        }
    }
}
