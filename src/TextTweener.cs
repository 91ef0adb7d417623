using System;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// Tweens a number shown in a text: by formater if set, else by format ("{0}") of the rounded
	/// value, else as a grouped number.
	/// </summary>
	public class TextTweener : Tweener {
		TextMeshProUGUI _text;
		string _format;

		public Func<double, string> formater { get; set; }

		public TextTweener(TextMeshProUGUI text, double start, string format = null, Func<double, string> formater = null) : base(start) {
			_text = text;
			_format = format;
			this.formater = formater;
			Apply(start);
		}

		protected override bool Apply(double value) {
			if (_text == null) {
				return false;
			}

			if (formater != null) {
				_text.text = formater(value);
			} else if (!string.IsNullOrEmpty(_format)) {
				_text.text = string.Format(_format, (long)Math.Round(value));
			} else {
				_text.text = Utils.FormatNumber((long)Math.Round(value));
			}

			return true;
		}
	}
}
