/*
 * Renders one item from data, which may be one of several item or trade types that each supply a
 * uid and sometimes a quality. A UI update loads the item sprite and its shadow, shows a recipe
 * overlay in Recipe mode, sets up a glow colored by quality and clones a quality effect prefab.
 * Each display setting stores its new value and refreshes only the parts it affects, and only once
 * data is set. Sprite, overlay and shadow scales come from the shorter side of the rect and are
 * reapplied when it resizes. Shutdown clears data and puts the settings back to their starting
 * values.
 */
using System;
using UnityEngine;

namespace Bellanor
{
	public class ItemControl : ObjectControl
	{
		#region Constants & Nested Types

		public enum Size
		{
			Regular = 0,
			Icon,
			Small
		}

		public enum Mode
		{
			Regular = 0,
			Recipe
		}

		public enum Style
		{
			Regular = 0,
			Desaturate,
			NoGlow,
			NoFx,
			NoGlowNoFx,
		}

		public enum FxSize
		{
			Tiny = 0,
			Small,
			Regular,
			Big,
		}

		#endregion

		#region Fields

		public SpriteRendererLoader itemSpriteImage;
		public SpriteRendererLoader shadowSpriteImage;
		public RectTransform qualityFxContent;
		/// <summary>
		/// One effect prefab for each quality 1 to 5, read at index quality minus 1 by GetFx; there
		/// is one array per FxSize.
		/// </summary>
		public GameObject[] qualitiesFxTiny = new GameObject[5];
		public GameObject[] qualitiesFxSmall = new GameObject[5];
		public GameObject[] qualitiesFxRegular = new GameObject[5];
		public GameObject[] qualitiesFxBig = new GameObject[5];
		public SpriteRendererLoader recipeImage;
		public UIGlow glow;
		/// <summary>
		/// Glow colors indexed directly by quality; UpdateGlow reads this array only for quality
		/// above zero.
		/// </summary>
		public Color[] qualitiesColor = new Color[6];

		#endregion

		#region Properties

		private Mode _mode;
		/// <summary>
		/// Setting an equal value does nothing; a change runs a full UpdateUI only once data is
		/// set.
		/// </summary>
		public Mode mode
		{
			get
			{
				return _mode;
			}
			set
			{
				if (_mode != value)
				{
					_mode = value;
					if (data != null)
					{
						UpdateUI();
					}
				}
			}
		}

		private Size _size;
		public Size size
		{
			get
			{
				return _size;
			}
			set
			{
				if (_size != value)
				{
					_size = value;
					if (data != null)
					{
						UpdateUI();
					}
				}
			}
		}

		private Style _style;
		/// <summary>
		/// A change refreshes only the glow and the effects.
		/// </summary>
		public Style style
		{
			get
			{
				return _style;
			}
			set
			{
				if (_style != value)
				{
					_style = value;
					if (data != null)
					{
						UpdateGlow();
						UpdateFX();
					}
				}
			}
		}

		private int _quality;
		/// <summary>
		/// Used as the glow and effect level only when data does not carry its own quality (see
		/// imageQuality).
		/// </summary>
		public int quality
		{
			get
			{
				return _quality;
			}
			set
			{
				if (_quality != value)
				{
					_quality = value;
					if (data != null)
					{
						UpdateGlow();
						UpdateFX();
					}
				}
			}
		}

		private FxSize _fxSize = FxSize.Regular;
		public FxSize fxSize
		{
			get
			{
				return _fxSize;
			}
			set
			{
				if (_fxSize != value)
				{
					_fxSize = value;
					if (data != null)
					{
						UpdateFX();
					}
				}
			}
		}

		/// <summary>
		/// Cross sampling is the default, and Shutdown restores it.
		/// </summary>
		private UIGlow.SamplingType _glowSamplingType = UIGlow.SamplingType.Cross;
		public UIGlow.SamplingType glowSamplingType
		{
			get
			{
				return _glowSamplingType;
			}
			set
			{
				if (_glowSamplingType != value)
				{
					_glowSamplingType = value;
					if (data != null)
					{
						UpdateGlow();
					}
				}
			}
		}

		/// <summary>
		/// The loader of the item's sprite.
		/// </summary>
		public SpriteLoader itemImage
		{
			get
			{
				return itemSpriteImage;
			}
		}

		private bool _hasEffects = true;
		/// <summary>
		/// False shows no quality effect.
		/// </summary>
		public bool hasEffects
		{
			get
			{
				return _hasEffects;
			}
			set
			{
				if (_hasEffects != value)
				{
					_hasEffects = value;
					if (data != null)
					{
						UpdateFX();
					}
				}
			}
		}

		/// <summary>
		/// A blueprint is shown as a recipe.
		/// </summary>
		public bool isBlueprint
		{
			get
			{
				// Maps onto mode, so setting this goes through the mode setter and its refresh.
				return mode == Mode.Recipe;
			}
			set
			{
				mode = value ? Mode.Recipe : Mode.Regular;
			}
		}

		private bool _isHalfDesaturated;
		public bool isHalfDesaturated
		{
			get
			{
				return _isHalfDesaturated;
			}
			set
			{
				if (_isHalfDesaturated != value)
				{
					_isHalfDesaturated = value;
					if (data != null)
					{
						UpdateGlow();
					}
				}
			}
		}

		private bool _isMaskable = true;
		/// <summary>
		/// Whether the item's graphics are clipped by a mask above them.
		/// </summary>
		public bool isMaskable
		{
			get
			{
				return _isMaskable;
			}
			set
			{
				_isMaskable = value;
				// Applied at once to every child graphic, inactive ones included, whether or not
				// data is set. There is no equality check, so every set walks the hierarchy.
				foreach (UnityEngine.UI.MaskableGraphic graphic in GetComponentsInChildren<UnityEngine.UI.MaskableGraphic>(true))
				{
					graphic.maskable = value;
				}
			}
		}

		float scaleFactor
		{
			get
			{
				// With a 128x100 rect, minRectSize is 100, giving 39.0625 in Regular mode and
				// 23.4375 in Recipe mode (factor 0.6).
				return minRectSize * 0.390625f * (mode < Mode.Recipe ? 1 : 0.6f);
			}
		}

		float scaleFactorRecipe
		{
			get
			{
				// Regular size uses 0.48 of the shorter side and Icon or Small use 1.4; rc stays 0
				// for any other value.
				float rc = 0;
				switch (size)
				{
					case Size.Regular:
						rc = 0.48f;
						break;
					case Size.Icon:
					case Size.Small:
						rc = 1.4f;
						break;
				}

				return minRectSize * rc;
			}
		}

		float minRectSize
		{
			get
			{
				return Mathf.Min(rectTransform.rect.width, rectTransform.rect.height);
			}
		}

		float shadowOffset
		{
			get
			{
				// The shadow shifts right and down by 5.33% of the sprite scale; a scaleFactor of
				// 39.0625 gives about 2.08.
				return scaleFactor * 0.0533f;
			}
		}

		private string imageName
		{
			get
			{
				// The type checks run in order; any other data type returns null, which hides the
				// sprite, the overlay and the shadow.
				if (data is ItemData)
				{
					return (data as ItemData).uid;
				}
				else if (data is InventoryItem)
				{
					return (data as InventoryItem).Uid;
				}
				else if (data is InventoryItemProxy)
				{
					return (data as InventoryItemProxy).Uid;
				}
				else if (data is TradeItemData)
				{
					return (data as TradeItemData).ItemUid;
				}
				else if (data is TradeData)
				{
					return (data as TradeData).Uid;
				}

				return null;
			}
		}

		private int imageQuality
		{
			get
			{
				// Only the proxy and trade types carry a quality; ItemData, InventoryItem and
				// other data fall back to the quality property.
				if (data is InventoryItemProxy)
				{
					return (data as InventoryItemProxy).Quality;
				}
				else if (data is TradeItemData)
				{
					return Convert.ToInt32((data as TradeItemData).Quality);
				}
				else if (data is TradeData)
				{
					return Convert.ToInt32((data as TradeData).Quality);
				}

				return quality;
			}
		}

		#endregion

		#region Internal
		protected override void Initialize()
		{
			base.Initialize();
		}

		/// <summary>
		/// Writes the backing fields directly, so no setter triggers a refresh during teardown;
		/// isMaskable keeps its current value.
		/// </summary>
		protected override void Shutdown()
		{
			base.Shutdown();

			_glowSamplingType = UIGlow.SamplingType.Cross;
			_quality = 0;
			_mode = Mode.Regular;
			_size = Size.Regular;
			_style = Style.Regular;
			_fxSize = FxSize.Regular;
			_hasEffects = true;
			_isHalfDesaturated = false;
			data = null;
		}

		/// <summary>
		/// Each step works out the name and quality from data on its own.
		/// </summary>
		protected override void OnUpdateUI()
		{
			UpdateImage();
			UpdateShadow();
			UpdateGlow();
			UpdateFX();
		}

		/// <summary>
		/// All three transforms derive their size from the shorter rect side, so they are rescaled
		/// on every resize.
		/// </summary>
		protected override void OnRectTransformDimensionsChange()
		{
			base.OnRectTransformDimensionsChange();

			itemSpriteImage.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);
			recipeImage.transform.localScale = new Vector3(scaleFactorRecipe, scaleFactorRecipe, 1);
			shadowSpriteImage.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);
			shadowSpriteImage.transform.localPosition = new Vector3(shadowOffset, -shadowOffset, 0.1f);
		}

		private void UpdateImage()
		{
			string imageName = this.imageName;

			if (!string.IsNullOrEmpty(imageName))
			{
				itemSpriteImage.gameObject.SetActive(true);

				switch (size)
				{
					case Size.Regular:
						// For uid "sword", this passes "sword" and then "sword_icon" to the
						// loader.
						itemSpriteImage.LoadAsync(imageName, string.Format("{0}_icon", imageName));
						break;
					case Size.Icon:
					case Size.Small:
						// Icon and Small sizes pass "sword_icon" with an empty second name.
						itemSpriteImage.LoadAsync(string.Format("{0}_icon", imageName), string.Empty);
						break;
				}

				switch (mode)
				{
					case Mode.Regular:
						recipeImage.gameObject.SetActive(false);
						break;
					case Mode.Recipe:
						recipeImage.gameObject.SetActive(true);
						switch (size)
						{
							case Size.Regular:
								recipeImage.LoadAsync("recipe");
								break;
							case Size.Icon:
							case Size.Small:
								recipeImage.LoadAsync("recipe_small");
								break;
						}

						break;
				}

				// Scale is reapplied because mode changes the factor (0.6 in Recipe mode).
				itemSpriteImage.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);
				recipeImage.transform.localScale = new Vector3(scaleFactorRecipe, scaleFactorRecipe, 1);
			}
			else
			{
				recipeImage.gameObject.SetActive(false);
				itemSpriteImage.gameObject.SetActive(false);
				// Loads "invisible" into the hidden loader instead of an item name.
				itemSpriteImage.LoadAsync("invisible");
			}
		}

		private void UpdateShadow()
		{
			string imageName = this.imageName;

			if (!string.IsNullOrEmpty(imageName))
			{
				switch (style)
				{
					// The Desaturate style hides the shadow entirely.
					case Style.Desaturate:
						shadowSpriteImage.gameObject.SetActive(false);
						break;
					default:
						shadowSpriteImage.gameObject.SetActive(true);
						switch (size)
						{
							case Size.Regular:
								shadowSpriteImage.LoadAsync(imageName, string.Format("{0}_icon", imageName));
								break;
							case Size.Icon:
							case Size.Small:
								shadowSpriteImage.LoadAsync(string.Format("{0}_icon", imageName), string.Empty);
								break;
						}
						shadowSpriteImage.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);
						shadowSpriteImage.transform.localPosition = new Vector3(shadowOffset, -shadowOffset, 1);
						break;
				}
			}
			else
			{
				shadowSpriteImage.gameObject.SetActive(false);
				shadowSpriteImage.LoadAsync("invisible");
			}
		}

		private void UpdateGlow()
		{
			int imageQuality = this.imageQuality;

			// Quality 0 or below falls to the else branch, which turns glow sampling off.
			if (imageQuality > 0)
			{
				switch (style)
				{
					// The NoGlow styles keep colors plain and turn sampling off, whatever the
					// quality.
					case Style.NoGlow:
					case Style.NoGlowNoFx:
						glow.alpha = 1;
						glow.saturation = 0;
						glow.samplingType = UIGlow.SamplingType.None;
						break;
					default:
						switch (mode)
						{
							case Mode.Regular:
								switch (style)
								{
									// Regular-mode Desaturate changes only saturation and leaves
									// alpha as an earlier update set it.
									case Style.Desaturate:
										glow.saturation = -1;
										break;
									default:
										glow.alpha = 1;
										glow.saturation = 0;
										break;
								}
								break;
							case Mode.Recipe:
								switch (style)
								{
									case Style.Desaturate:
										glow.alpha = 0.65f;
										glow.saturation = -0.25f;
										break;
									default:
										glow.alpha = 1;
										glow.saturation = 0;
										break;
								}
								break;
						}

						// The index equals the quality, so quality 3 reads qualitiesColor[3].
						Color color = qualitiesColor[imageQuality];
						glow.color = color;
						glow.samplingType = glowSamplingType;

						// _5x5 sampling uses offset 2 and intensity 1.25 at every size; other
						// types use offset 3 for Regular or 1 for Icon and Small, with intensity
						// 1.5.
						if (glowSamplingType == UIGlow.SamplingType._5x5)
						{
							glow.samplingOffset = 2;
							glow.innerGlow = true;
							glow.intensity = 1.25f;
						}
						else
						{
							switch (size)
							{
								case Size.Regular:
									glow.samplingOffset = 3;
									break;
								case Size.Icon:
								case Size.Small:
									glow.samplingOffset = 1;
									break;
							}

							glow.innerGlow = true;
							glow.intensity = 1.5f;
						}
						break;
				}
			}
			else
			{
				glow.alpha = 1;
				glow.saturation = 0;
				glow.samplingType = UIGlow.SamplingType.None;
			}

			// Applied last, so half-desaturation overrides any saturation set above, including in
			// the NoGlow and zero-quality cases.
			if (_isHalfDesaturated)
			{
				glow.saturation = -0.5f;
			}
		}

		private void UpdateFX()
		{
			int imageQuality = this.imageQuality;

			// Old effect instances are destroyed first, so each call leaves at most one effect,
			// and none when effects are off.
			Utils.DestroyChildren(qualityFxContent, true);

			if (!_hasEffects)
			{
				return;
			}

			// An effect appears only for Regular size, a style without NoFx and a quality above
			// zero.
			switch (style)
			{
				case Style.NoFx:
				case Style.NoGlowNoFx:
					break;
				default:
					switch (size)
					{
						case Size.Regular:
							if (imageQuality > 0)
							{
								GameObject fx = GetFx(imageQuality);
								GameObject go = Instantiate(fx) as GameObject;
								// The parent is set with worldPositionStays false, so the clone
								// takes its local placement under qualityFxContent.
								go.transform.SetParent(qualityFxContent, false);
							}
							break;
						default:
							break;
					}

					break;
			}
		}

		private GameObject GetFx(int quality)
		{
			// Quality 1 to 5 maps to index 0 to 4; quality 2 with FxSize.Big returns
			// qualitiesFxBig[1].
			switch (fxSize)
			{
				case FxSize.Tiny:
					return qualitiesFxTiny[quality - 1];
				case FxSize.Small:
					return qualitiesFxSmall[quality - 1];
				case FxSize.Regular:
					return qualitiesFxRegular[quality - 1];
				case FxSize.Big:
					return qualitiesFxBig[quality - 1];
			}

			return null;
		}

		#endregion
	}
}
