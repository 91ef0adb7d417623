/*
 * Holds inspector-assigned references to one image loader and three text fields that other code
 * fills.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
	public class DetailBuildingIndividualBoostControl : Control {
		public ImageLoader image;
		public TextMeshProUGUI title;
		public TextMeshProUGUI boost;
		public TextMeshProUGUI description;
	}
}
