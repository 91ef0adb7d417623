/*
 * Shows one chest or key image chosen by the string held in data, hiding all six image loaders
 * first on every UI update. A name starting with "key" goes to the single key image, an exact
 * chest name picks its matching loader, and any other name leaves every image hidden.
 */
using System;
using UnityEngine;

namespace Bellanor
{
	public class ItemChestControl : ObjectControl
	{
		#region Fields

		public ImageLoader chestWoodImage;
		public ImageLoader chestLeatherImage;
		public ImageLoader chestIronImage;
		public ImageLoader chestGoldImage;
		public ImageLoader chestMagicImage;
		public ImageLoader keyImage;

		#endregion

		#region Internal
		/// <summary>
		/// Reads data as a string, so data of any other type reads as null here.
		/// </summary>
		private string chestName => data as string;
        #endregion
        #region Internal
        protected override void OnUpdateUI()
		{
			// Every loader is reset to hidden first, so a previous chest's image does not stay
			// visible when data changes or becomes null.
			chestWoodImage.gameObject.SetActive(false);
			chestLeatherImage.gameObject.SetActive(false);
			chestIronImage.gameObject.SetActive(false);
			chestGoldImage.gameObject.SetActive(false);
			chestMagicImage.gameObject.SetActive(false);
			keyImage.gameObject.SetActive(false);

			if (data != null)
			{
				// Keys are matched by prefix, so for example "key_gold" would load its own sprite
				// into the one key image.
				if (chestName.StartsWith("key"))
				{
					keyImage.gameObject.SetActive(true);
					keyImage.LoadAsync(chestName);
				}
				else
				{
					switch (chestName)
					{
						case "chest_wood":
							chestWoodImage.gameObject.SetActive(true);
							chestWoodImage.LoadAsync(chestName);
							break;
						case "chest_leather":
							chestLeatherImage.gameObject.SetActive(true);
							chestLeatherImage.LoadAsync(chestName);
							break;
						case "chest_iron":
							chestIronImage.gameObject.SetActive(true);
							chestIronImage.LoadAsync(chestName);
							break;
						case "chest_gold":
							chestGoldImage.gameObject.SetActive(true);
							chestGoldImage.LoadAsync(chestName);
							break;
						case "chest_magic":
							chestMagicImage.gameObject.SetActive(true);
							chestMagicImage.LoadAsync(chestName);
							break;
						// Unknown names show nothing, since all images were hidden above.
						default:
							break;
					}
				}
			}
		}

		#endregion
	}
}
