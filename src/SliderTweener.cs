/*
 * A Tweener that writes each tweened value into a Slider, setting the start value immediately on
 * construction.
 */
using UnityEngine.UI;

namespace Bellanor {
	/// <summary>
	/// Tweens a slider's value.
	/// </summary>
	public class SliderTweener : Tweener {
		Slider _slider;

		public SliderTweener(Slider slider, double start) : base(start) {
			_slider = slider;
			Apply(start);
		}

		protected override bool Apply(double value) {
			if (_slider == null) {
				return false;
			}

			_slider.value = (float)value;
			return true;
		}
	}
}
