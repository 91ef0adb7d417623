/*
 * Hands the base changer a desaturating Spine shader and sets its amount, contrast and tint;
 * UpdateContrast later changes only the amount, once a material exists.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

namespace Bellanor {
	public class PvPSpineMaterialChanger : SpineMaterialChanger {
		public float saturate = 0.0f;
		public float contrast = 1.0f;
		
		protected override string materialToSet {
			get {
				return "Custom/SpineDesaturate";
			}
		}
		protected override void UpdateMaterial() {
			_mat.SetFloat( "_Amount", 0f );
			_mat.SetFloat( "_Contrast", contrast );
			_mat.SetColor( "_Color", color );
		}
		
		public void UpdateContrast(float value){
			if( _mat != null ){
				_mat.SetFloat("_Amount", value );
			}
		}
	}
}
