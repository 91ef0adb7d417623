/*
 * A grid cell variant with left and right text fields and an image.
 */
using UnityEngine;
using TMPro;

namespace Bellanor {
	public class DetailGenericGridLineControl : DetailGenericGridControl {
		public TextMeshProUGUI leftText;
		public TextMeshProUGUI rightText;
		public ImageLoader image;
	}
}
