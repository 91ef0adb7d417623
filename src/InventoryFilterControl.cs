/*
 * A single filter button whose key comes from its GameObject name and whose image is drawn with a
 * desaturating material while its toggle is disabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class InventoryFilterControl : ObjectControl
	{
		public Image filterImage;
		public ButtonToggleController selectionButton;
		public Sprite selectedBackground;
		public Sprite unselectedBackground;

		public Color transparent;

		public Material desaturate;
		Material _desaturate = null;

		public string filter
		{
			get
			{
				// Takes the part after the first underscore, so "Filter_w" gives "w"; a name with
				// no underscore throws.
				return name.Split('_')[1];
			}
		}

		protected override void Awake()
		{
			base.Awake();
			selectionButton.userData = filter;
			selectionButton.onEnabled += OnButtonEnabled;

			if (_desaturate == null)
			{
				// Instantiate copies the material, so setting _Color changes only this button and
				// not the shared asset.
				_desaturate = Instantiate(desaturate) as Material;
				_desaturate.SetColor("_Color", transparent);
			}
			
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			filterImage.sprite = null;
			selectionButton.onEnabled -= OnButtonEnabled;
		}

		protected override void OnUpdateUI()
		{
			// modify material
			if (selectionButton.isEnabled)
			{
				filterImage.material = null;
			}
			else
			{
				filterImage.material = _desaturate;
			}

			// The button can be clicked only while its toggle is enabled.
			selectionButton.interactable = selectionButton.isEnabled;
		}

		void OnButtonEnabled()
		{
			UpdateUI();
		}

	}
}
