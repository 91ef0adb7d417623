namespace Bellanor
{
	/// <summary>
	/// Draws a skeleton greyed out (fully desaturated), as for an unavailable hero.
	/// </summary>
	public class SpineSaturateMaterialChanger : SpineMaterialChanger
	{
		public float saturation = 1.0f;

		protected override string materialToSet
		{
			get { return "Custom/SpineDesaturate"; }
		}

		protected override void UpdateMaterial()
		{
			_mat.SetFloat("_Amount", saturation);
			_mat.SetColor("_Color", color);
		}
	}
}
