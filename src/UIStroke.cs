/*
 * Gives the required Image its own material built from the Stroke shader and writes the outline
 * color, sampling offset and sprite texture size into it. Start builds the material and sends the
 * parameters once. Update only rebuilds when the Image reference changes, so later edits to color
 * or samplingOffset need an explicit UpdateShaderParams call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	/// <summary>
	/// Outline for an Image using the Bellanor/Stroke shader with its own material instance.
	/// </summary>
	[RequireComponent(typeof(Image))]
	public class UIStroke : MonoBehaviour {
#region Member variables
		private Image _image;

		private Shader _shader;

		public Color color = Color.white;

		public int samplingOffset = 2;
#endregion

		private void Start() {
			_shader = Shader.Find("Bellanor/Stroke");
			_image = GetComponent<Image>();
			_image.material = new Material(_shader);
			
			UpdateShaderParams();
		}

		private void Update() {
			if(_image != GetComponent<Image>())
			{
				_image = GetComponent<Image>();
				_image.material = new Material(_shader);
				UpdateShaderParams();
			}
		}

		public void UpdateShaderParams()
		{
			if (enabled && _image != null && _image.sprite != null) {
				_image.material.SetColor("_Color", color);
				_image.material.SetFloat("_SamplingOffset", samplingOffset);
				_image.material.SetFloat("_TextureWidth", _image.sprite.texture.width);
				_image.material.SetFloat("_TextureHeight", _image.sprite.texture.height);
			}
		}
	}
}
