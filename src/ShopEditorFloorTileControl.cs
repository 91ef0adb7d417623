/*
 * One button in the editor's floor strip. Its data is the customization shown; OnUpdateUI loads
 * that item's icon when data is set, and a click reports the item through onSelected, which the
 * editor subscribes to.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Bellanor
{
	public class ShopEditorFloorTileControl : ObjectControl
	{
		public bool highlight { get; set; }

		public ButtonController selectionButton;

		public ImageLoader floorImage;

		private ShopCustomizationData cData
		{
			get
			{
				return data as ShopCustomizationData;
			}
		}

		public Action<ShopCustomizationData> onSelected;

		//==========================================
		//
		//==========================================
		protected override void Start()
		{
			base.Start();
			selectionButton.onClick.AddListener(OnSelection);
		}
		//==========================================
		//
		//==========================================
		protected override void OnDestroy()
		{
			base.OnDestroy();
			selectionButton.onClick.RemoveListener(OnSelection);
		}

		protected override void OnUpdateUI()
		{
			if (data != null)
			{
				floorImage.LoadAsync(string.Format("icon_shop{0}", cData.uid));
			}
		}

		private void OnSelection()
		{
			// cData is null when data is not a ShopCustomizationData, and that value is handed to
			// Utils.Fire as it is.
			Utils.Fire(onSelected, cData);
		}
	}
}
