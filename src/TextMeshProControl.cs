using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// A text with named material styles ("normal", "disabled", "gray", "red", "player"...):
	/// SetMaterial(key) puts the style's material on the font. "normal" without an entry restores
	/// the text's own material.
	/// </summary>
	public class TextMeshProControl : TextMeshProUGUI {
		[Serializable]
		public class MaterialStyle {
			public string key;
			public Material material;
		}

		public List<MaterialStyle> materials = new List<MaterialStyle>();

		[NonSerialized]
		Material _normalMaterial;
		[NonSerialized]
		bool _normalSaved;

		public string currentMaterial { get; private set; }

		public void SetMaterial(string key) {
			if (!_normalSaved) {
				_normalMaterial = fontSharedMaterial;
				_normalSaved = true;
			}

			currentMaterial = key;

			foreach (MaterialStyle style in materials) {
				if (style != null && style.key == key && style.material != null) {
					fontSharedMaterial = style.material;
					return;
				}
			}

			if (key == "normal" && _normalMaterial != null) {
				fontSharedMaterial = _normalMaterial;
			}
		}
	}
}
