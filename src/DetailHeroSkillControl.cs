/*
 * Holds a skill entry's references for hero details: two image loaders, a panel image, and labels
 * for the skill, unlock level and description.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace Bellanor
{
	public class DetailHeroSkillControl : Control
	{
		public ImageLoader            background;
		public ImageLoader            image;
		public Image                  panel;
		public TextMeshProUGUI        skill;
		public TextMeshProUGUI        unlockLevel;
		public TextMeshProUGUI        description;
	}
}
