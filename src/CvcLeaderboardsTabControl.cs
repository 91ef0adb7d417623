/*
 * Shows the top rankings for one CvcInfo event, plus a separate panel for the player's own city.
 * Opening the tab, or any change to the city's cvc list while the tab is open, sends a
 * CvcGetTopRankings request for the event uid. The reply comes back through the server event
 * dispatcher to OnRankingsEvent, which rebuilds the list. That handler also stores the city's own
 * rank dictionary in gameCookie under "cvcMyRank" plus the uid, where CvcRewards reads it back.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class CvcLeaderboardsTabControl : ObjectControl
	{
		public ListView listView;
		public TextMeshProUGUI indexText;
		public TextMeshProControl cvcCityName;
		public Text cvcCityNameAsianFalbback;
		public TextMeshProUGUI cvcCityDp;
		public ImageLoader emblemImage;
		public RectTransform playerCityPanel;

		/// <summary>
		/// One command object is reused for every rankings request this tab sends.
		/// </summary>
		private ServerCommand _command = new ServerCommand();

		/// <summary>
		/// Null when data is not a CvcInfo. OnEnable dereferences it, so data must be assigned
		/// before the object is activated, which CvcRewards.OnToggleChange does.
		/// </summary>
		private CvcInfo cInfo
		{
			get
			{
				return (data as CvcInfo);
			}
		}

		private void Start()
		{
			Game.instance.user.City.cvc.onChange += OnCvcChange;
			Game.instance.serverEventDispatcher.AddListener<GetCvcTopRankingsEvent>(OnRankingsEvent, NetworkEventDispatcher.Priority.Normal);
		}

		private void OnCvcChange(object sender, CallbackArg e)
		{
			// A hidden tab skips the request, because OnEnable sends a fresh one when the tab is
			// shown again.
			if (enabled)
			{
				_command.Send("command", "CvcGetTopRankings", "uid", cInfo.cvcData.uid);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Game.instance.user.City.cvc.onChange -= OnCvcChange;

			Game.instance.serverEventDispatcher.RemoveListener<GetCvcTopRankingsEvent>(OnRankingsEvent);
		}

		private void OnEnable()
		{
			_command.Send("command", "CvcGetTopRankings", "uid", cInfo.cvcData.uid);
		}


		private void OnRankingsEvent(object sender, NetworkEventDispatcher.EventArgs e)
		{
			// Rows are cleared first so that each reply replaces the list instead of appending to
			// it.
			listView.DeleteAll();

			GetCvcTopRankingsEvent evt = e.evt as GetCvcTopRankingsEvent;

			if (evt.rankings != null)
			{
				for (int i = 0; i < evt.rankings.Count; i++)
				{
					Dictionary<string, object> ranking = evt.rankings[i] as Dictionary<string, object>;

					string name = ranking["name"] as string;
					// Unboxing with a (long) cast needs the boxed value to be exactly a long, so a
					// boxed int here throws InvalidCastException.
					long index = (long)ranking["rank"];
					long totalDp = (long)ranking["score"];
					// The emblem key is optional and defaults to 0.
					long emblem = ranking.ContainsKey("emblem") ? (long)ranking["emblem"] : 0;

					CvcRewardLeaderboardsControl.TopPlayerData data = new CvcRewardLeaderboardsControl.TopPlayerData(name, index, totalDp, emblem);
					listView.AddItem(data);
				}
			}
			if (evt.city != null)
			{
				Dictionary<string, object> city = evt.city as Dictionary<string, object>;

				// The dictionary is cached before the Count check, so an empty one is stored too.
				// CvcRewards.UpdateUI treats an empty entry as having no rank.
				Game.instance.gameCookie.SetDictionary("cvcMyRank"+cInfo.cvcData.uid, city);
				Game.instance.gameCookie.Flush();

				if (city.Count > 0)
				{
					long index = (long)city["rank"];
					long emblem = city.ContainsKey("emblem") ? (long)city["emblem"] : 0;
					long totalDp = (long)city["score"];

					Field<string> cityName = Game.instance.user.City.name;

					// A rank of -1 means the city has no place on the board, so its panel is
					// hidden.
					if (index == -1)
					{
						playerCityPanel.gameObject.SetActive(false);
					}
					else
					{
						playerCityPanel.gameObject.SetActive(true);

						indexText.text = string.Format("{0}.", Utils.FormatNumber(index, ','));

						// Emblems are zero-based while asset names start at 01, so emblem 0 loads
						// "clan_emblem_01" and emblem 9 loads "clan_emblem_10".
						emblemImage.LoadAsync(string.Format("clan_emblem_{0:D2}", emblem + 1));

						// Names in an Asian script are shown in the legacy Text using asianFont,
						// and the TextMeshPro label is hidden.
						if (Game.instance.IsAsianLanguage(cityName))
						{
							cvcCityNameAsianFalbback.gameObject.SetActive(true);

							cvcCityNameAsianFalbback.font = Game.instance.asianFont;
							cvcCityNameAsianFalbback.text = cityName;

							cvcCityName.gameObject.SetActive(false);
						}
						else
						{
							cvcCityNameAsianFalbback.gameObject.SetActive(false);
							cvcCityName.gameObject.SetActive(true);

							cvcCityName.text = cityName;

							if (cityName == Game.instance.user.City.name)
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

		protected override void OnUpdateUI()
		{
		}
	}
}
