/*
 * Holds inspector-assigned references to three text fields and two materials that other code sets
 * and applies.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
	public class DetailBuildingInvestorControl : Control {
		public TextMeshProUGUI rank;
		public TextMeshProUGUI username;
		public TextMeshProUGUI amount;

		public Material cityMember;
		public Material cityMayor;
	}
}
