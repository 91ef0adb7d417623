/*
 * Draws one row of the cvc top-rankings list from a TopPlayerData item that
 * CvcLeaderboardsTabControl adds to its ListView. It writes the rank, emblem, city name and score,
 * and shades the row background by whether the rank is even or odd.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class CvcRewardLeaderboardsControl : SelectableObjectControl
	{
		/// <summary>
		/// Holds one server ranking entry. rank is the server's rank, not the row's position in the
		/// list.
		/// </summary>
		public class TopPlayerData
		{
			public string name;
			public long rank;
			public long score;

			public long emblem;

			public TopPlayerData(string name, long rank, long score, long emblem)
			{
				this.name = name;
				this.rank = rank;
				this.score = score;
				this.emblem = emblem;
			}
		}

		public TextMeshProUGUI indexText;
		public TextMeshProControl cvcCityName;
		public Text cvcCityNameAsianFalbback;
		public TextMeshProUGUI cvcCityDp;
		public ImageLoader emblemImage;

		public Image background;

		public Material light;
		public Material dark;

		private string cityName
		{
			// Each accessor returns null or 0 when no data is bound. OnUpdateUI only reads them
			// once data is set.
			get { return data != null ? (data as TopPlayerData).name : null; }
		}

		private long totalDp
		{
			get { return data != null ? (data as TopPlayerData).score : 0; }
		}

		private long index
		{
			get { return data != null ? (data as TopPlayerData).rank : 0; }
		}

		private long emblem
		{
			get { return data != null ? (data as TopPlayerData).emblem : 0; }
		}

		protected override void OnUpdateUI()
		{
			if (data != null)
			{
				indexText.text = string.Format("{0}.", Utils.FormatNumber(index, ','));

				// The zero-based emblem is shifted by one and padded to two digits, so 4 becomes
				// "clan_emblem_05".
				emblemImage.LoadAsync(string.Format("clan_emblem_{0:D2}", (emblem + 1)));

				// Rows alternate by rank, so rank 4 gets light and rank 5 gets dark.
				// SetMaterialDirty makes the Image rebuild with the new material.
				if (index % 2 == 0)
				{
					background.material = light;
					background.SetMaterialDirty();
				}
				else
				{
					background.material = dark;
					background.SetMaterialDirty();
				}

				// Asian-script names switch to the legacy Text with asianFont, and the TextMeshPro
				// label is hidden.
				if (Game.instance.IsAsianLanguage(cityName))
				{
					cvcCityNameAsianFalbback.gameObject.SetActive(true);
					cvcCityNameAsianFalbback.text = cityName;
					cvcCityNameAsianFalbback.font = Game.instance.asianFont;

					cvcCityName.gameObject.SetActive(false);
				}
				else
				{
					cvcCityNameAsianFalbback.gameObject.SetActive(false);
					cvcCityName.gameObject.SetActive(true);
					cvcCityName.text = cityName;

					if(cityName == Game.instance.user.City.name)
					{
						cvcCityName.SetMaterial("player");
					}
					else
					{
						cvcCityName.SetMaterial("user");
					}
				}

				cvcCityDp.text = Utils.FormatNumber(totalDp, ',');
			}
		}
	}
}
