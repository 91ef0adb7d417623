/*
 * Proficiency icon; DetailHeroEquipmentControl tints its image and loads into it.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace Bellanor
{
	public class DetailHeroItemTypeControl : Control
	{
		public ImageLoader image;
	}
}
