/*
 * Draws one cell of a PVP power's target grid from three flags that must be set before UpdateBlock
 * is called. The fill is hidden for a disabled hero cell and uses the ally or opponent sprite.
 * Only an ally hero cell gets the hero outline, and the bottom outline appears only on a hero cell
 * that isn't ally.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class DetailHeroPvpSkillGridBlockControl : Control
	{
		#region Public Variables
		public Image middleImage;
		public Image outlineImage;
		public RectTransform bottomOutline;

		public Sprite allyHeroColor;
		public Sprite allyOutline;
		public Sprite allyColor;
		public Sprite opponentColor;
		#endregion

		#region Properties
		public bool isHero { get; set; }
		public bool isAlly { get; set; }
		public bool disableHero { get; set; }
		#endregion


		#region Public Methods
		public void UpdateBlock()
		{
			middleImage.gameObject.SetActive(!disableHero);
			middleImage.sprite = isAlly ? allyColor : opponentColor;
			outlineImage.sprite = isAlly && isHero ? allyHeroColor : allyOutline;
			bottomOutline.gameObject.SetActive(!isAlly && isHero);
		}
		#endregion

	}
}
