/*
 * One leaderboard row. Refresh fills the rank, name and score and picks a name material. Clicking
 * the row passes the stored name to requireUserInfo.
 */
using UnityEngine;
using System;
using TMPro;
using System.Linq;

namespace Bellanor
{
	public class RankingControl : Control
	{
		public TextMeshProUGUI scoreTxt;
		public TextMeshProUGUI rankTxt;
		public TextMeshProUGUI nameTxt;
		public Material otherNameMaterial;
		public Material selfNameMaterial;
		public Material cityNameMaterial;
		public string fullname;
		public ButtonController selectionButton;
		public Action<string> requireUserInfo;

		string _name;

		protected override void Start()
		{
			base.Start();

			selectionButton.onClick.AddListener(OnSelection);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			selectionButton.onClick.RemoveListener(OnSelection);
		}

		void OnSelection()
		{
			requireUserInfo.Fire(_name);
		}

		public void Refresh(long rank, string name, long score, bool isCityRanking)
		{
			_name = name;

			// Rank 0 marks an empty row, and clearing fullname lets the list tell filled rows from
			// blank ones.
			if (rank == 0)
			{
				rankTxt.text = string.Empty;
				scoreTxt.text = string.Empty;
				nameTxt.text = string.Empty;
				fullname = null;
			}
			else
			{
				rankTxt.text = Utils.FormatNumber(rank) + ".";
				fullname = name;

				// City rows highlight the user's own city by a case-insensitive match. Player rows
				// show only the text before '#' and highlight the user first, then members of the
				// user's city, with the default material otherwise.
				if (isCityRanking)
				{
					nameTxt.text = Bellanor.City.GetName(name);

					if (Game.instance.user.City.name.value != null && name.ToLower() == Game.instance.user.City.name.value.ToLower())
					{
						nameTxt.fontSharedMaterial = selfNameMaterial;
					}
					else
					{
						nameTxt.fontSharedMaterial = otherNameMaterial;
					}
				}
				else
				{
					nameTxt.text = name.Split(new char[]{'#'})[0];

					if (Game.instance.user.PlayerName != null && 
						string.IsNullOrEmpty(Game.instance.user.PlayerName.value) == false && 
						name.ToLower() == Game.instance.user.PlayerName.value.ToLower())
					{
						nameTxt.fontSharedMaterial = selfNameMaterial;
					}
					else
					{
						// Members are matched against the lowercased name, and SingleOrDefault
						// throws if more than one member matches.
						CityMember cm = Game.instance.user.City.members.SingleOrDefault(x => x.playername == name.ToLower());
						if (cm != null)
						{
							nameTxt.fontSharedMaterial = cityNameMaterial;
						}
						else
						{
							nameTxt.fontSharedMaterial = otherNameMaterial;
						}
					}
				}

				scoreTxt.text = Utils.abreviateNumber(score);
			}
		}
	}
}
