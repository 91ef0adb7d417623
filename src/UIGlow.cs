/*
 * Keeps a glow material on the sibling Image or SpriteRenderer and feeds the public glow settings
 * into it as shader properties. Update compares the cached component, sprite and sampling type
 * with the current ones. When any of them differ, UpdateShader re-reads the components and assigns
 * a new material built from the shader that samplingType selects. UpdateShaderParams then writes
 * the color, intensity, offsets, flags and texture size every frame. Shaders are looked up once
 * into a static dictionary that all instances share, and OnDisable clears the material.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// ExecuteInEditMode makes Start, Update and OnDisable run in the editor too, so inspector
	/// edits reach the material outside play mode.
	/// </summary>
	[ExecuteInEditMode]
	public class UIGlow : MonoBehaviour {
#region Member variables
		/// <summary>
		/// The component and sprite the current material was built for; Update compares them with
		/// the live ones to detect a swap.
		/// </summary>
		private Image _image;
		private SpriteRenderer _spriteRenderer;
		private Sprite _sprite;

		public Color color = Color.white;

		[Range (1f, 10f)]
		public float samplingOffset = 2f;

		[Range (0f, 10f)]
		public float intensity = 1f;

		[Range (-1f, 1f)]
		public float brightness = 0;

		[Range (-1f, 3f)]
		public float saturation = 0;

		[Range (-1f, 3f)]
		public float contrast = 0;

		[Range (0f, 1f)]
		public float alpha = 1f;

		public enum SamplingType
		{
			None = 0,
			Cross = 1,
			_3x3 = 2,
			_5x5 = 3
		}
		public SamplingType samplingType = SamplingType.Cross;
		private SamplingType _oldSamplingType;
		public bool innerGlow = true;
		public bool outerGlow = true;

		public bool overlay = false;
		public bool cached = false;

		/// <summary>
		/// Factor applied to the texture width and height sent to the shader, so a 256-pixel
		/// texture with scale 2 sends 512. Setting it re-sends every parameter at once.
		/// </summary>
		private float _scale = -1f;
		public float scale
		{
			get
			{
				return _scale;
			}

			set
			{
				_scale = value;
				UpdateShaderParams();
			}
		}

		/// <summary>
		/// Filled on first access and shared by every instance. A name Shader.Find cannot resolve
		/// is stored with a null value.
		/// </summary>
		private static Dictionary<string, Shader> _shaders = null;
		public static Dictionary<string, Shader> shaders
		{
			get
			{
				if (_shaders == null)
				{
					_shaders = new Dictionary<string, Shader>();
					_shaders.Add("Sprites/Default", Shader.Find("Sprites/Default"));
					_shaders.Add("Bellanor/Glow_cross", Shader.Find("Bellanor/Glow_cross"));
					_shaders.Add("Bellanor/Glow_3x3", Shader.Find("Bellanor/Glow_3x3"));
					_shaders.Add("Bellanor/Glow_5x5", Shader.Find("Bellanor/Glow_5x5"));
				}
				return _shaders;
			}
		}

		/// <summary>
		/// Reads prefer the Image when both components exist, while writes go to each one present.
		/// </summary>
		private Material material
		{
			get
			{
				if(_image != null)
				{
					return _image.material;
				}
				else if(_spriteRenderer != null)
				{
					return _spriteRenderer.material;
				}
				return null;
			}

			set
			{
				if(_image)
				{
					_image.material = value;
				}
				if(_spriteRenderer)
				{
					// A null assignment gets a new default sprite material instead, so the
					// SpriteRenderer is not left without one.
					if(value == null)
					{
						_spriteRenderer.material = new Material(shaders["Sprites/Default"]);
					}
					else
					{
						_spriteRenderer.material = value;
					}
				}
			}
		}

		private Sprite sprite
		{
			get
			{
				if(_image != null)
				{
					return _image.sprite;
				}
				else if(_spriteRenderer != null)
				{
					return _spriteRenderer.sprite;
				}
				return null;
			}
		}
#endregion

#region Methods
		private void Start() {
			UpdateShader();
			UpdateShaderParams();			
		}

		private void Update() {
			if(_image != GetComponent<Image>() || _spriteRenderer != GetComponent<SpriteRenderer>() || _sprite != sprite || _oldSamplingType != samplingType)
			{
				UpdateShader();
			}
			UpdateShaderParams();
		}

		/// <summary>
		/// Components are re-read first so the material setter reaches the current ones. Nulling
		/// _sprite makes the next Update see a mismatch and rebuild the glow material after
		/// re-enabling.
		/// </summary>
		private void OnDisable()
		{
			_image = GetComponent<Image>();
			_spriteRenderer = GetComponent<SpriteRenderer>();
			_sprite = null;
			material = null;
		}

		private string shaderName
		{
			get
			{
				switch(samplingType)
				{
				// default shares the None branch, so an unknown enum value falls back to the plain
				// sprite shader.
				default:
				case SamplingType.None:
					return "Sprites/Default";
				case SamplingType.Cross:
					return "Bellanor/Glow_cross";
				case SamplingType._3x3:
					return "Bellanor/Glow_3x3";
				case SamplingType._5x5:
					return "Bellanor/Glow_5x5";
				}
			}
		}

		public void UpdateShader()
		{
			_image = GetComponent<Image>();
			_spriteRenderer = GetComponent<SpriteRenderer>();
			_sprite = sprite;
			_oldSamplingType = samplingType;

			material = new Material(shaders[shaderName]);
		}

		public void UpdateShaderParams()
		{
			if (material != null && sprite != null) {
				if (samplingType == SamplingType.None)
				{
					material.SetColor("_Color", Color.white);
				}
				else
				{
					material.SetColor("_Color", color);
				}
				material.SetFloat("_Intensity", intensity);
				material.SetFloat("_Brightness", brightness);
				// Contrast and saturation are stored offset by -1 so that the inspector's 0 is
				// neutral; contrast 0.5 is sent as 1.5.
				material.SetFloat("_Contrast", contrast + 1f);
				material.SetFloat("_Saturation", saturation + 1f);
				material.SetFloat("_Alpha", alpha);
				material.SetFloat("_SamplingOffset", samplingOffset);
				material.SetFloat("_Inner", innerGlow ? 1f : 0f);
				material.SetFloat("_Outer", outerGlow ? 1f : 0f);
				material.SetFloat("_Overlay", overlay ? 1f : 0f);
				material.SetFloat("_TextureWidth", sprite.texture.width * scale);
				material.SetFloat("_TextureHeight", sprite.texture.height * scale);
			}
		}

		public void CopyGlow(UIGlow glow)
		{
			color = glow.color;
			samplingOffset = glow.samplingOffset;
			intensity = glow.intensity;
			brightness = glow.brightness;
			saturation = glow.saturation;
			contrast = glow.contrast;
			alpha = glow.alpha;
			samplingType = glow.samplingType;
			innerGlow = glow.innerGlow;
			outerGlow = glow.outerGlow;
			overlay = glow.overlay;
			cached = glow.cached;
		}
#endregion
	}
}
