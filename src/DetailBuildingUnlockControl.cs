/*
 * Holds inspector-assigned references for one unlock row: a highlight colour, a background image,
 * an image loader and four text fields.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
	public class DetailBuildingUnlockControl : Control {
		public Color newUnlockColor;
		public Image backgroundImage;
		public ImageLoader image;
		public TextMeshProUGUI unlockName;
		public TextMeshProUGUI currentLevel;
		public TextMeshProUGUI nextLevel;
		public TextMeshProUGUI description;
	}
}
