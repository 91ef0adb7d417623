/*
 * A grid cell variant with two text fields, an image and a content transform.
 */
using UnityEngine;
using TMPro;

namespace Bellanor {
	public class DetailGenericGridSquareControl : DetailGenericGridControl {
		public TextMeshProUGUI topLeftText;
		public TextMeshProUGUI bottomText;
		public ImageLoader image;
		public RectTransform content;
	}
}
