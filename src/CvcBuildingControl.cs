/*
 * Drives one selectable building entry in a list. From the bound CvcBuilding it fills the tier
 * icon, building image, title, first-rank reward and the user's city name. It listens for the
 * all-ranks server event to show this building's rank, and redraws when the user's city building
 * collection changes. Selecting the entry fires CvcControl.OnCvcBuildingSelected with the matching
 * data. Its tier and point totals are computed from the members' dp values.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Bellanor
{
public class CvcBuildingControl : SelectableObjectControl
{
	// SUBCONTROLS
	public ButtonController button;
	[UnityEngine.SerializeField]
	private ImageLoader buildingImage;
	[UnityEngine.SerializeField]
	private ImageLoader tierImage;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text asianFallbackCityName;
	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI cityName;
	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI rank;
	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI rankText;

	[UnityEngine.SerializeField]
	private ImageLoader leaderboardRewardImage;
	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI leaderboardRewardName;

	[UnityEngine.SerializeField]
	private UnityEngine.Sprite selectedSprite;
	[UnityEngine.SerializeField]
	private UnityEngine.Sprite unselectedSprite;

	// DATA

	private CvcBuilding cvcBuilding {
		// Null whenever data is not a CvcBuilding; uid below casts the same way but reads a member
		// right away.
		get { return (data as CvcBuilding); }
	}

	public string uid {
		get { return (data as CvcBuilding).uid; }
	}

    void Awake()
    {
		// The rank labels stay hidden until a rank event arrives. Every listener added here is
		// removed in OnDestroy.
		button.onClick.AddListener(OnClick);
		rank.gameObject.SetActive(false);
		rankText.gameObject.SetActive(false);
		Game.instance.serverEventDispatcher.AddListener<GetCvcAllRanksEvent>(OnAllRanks, NetworkEventDispatcher.Priority.Normal);
		onSelectedChange += OnSelectedChange;
		Game.instance.user.City.cvc.onChange += OnCvcChange;
	}

	protected override void Initialize()
	{
		base.Initialize();
	}

	private void OnSelectedChange() {
		// Acts only when the entry becomes selected; deselection sends nothing.
		if (this.selected) {
            var currentCvc = Game.instance.data.FindCvc(cvcBuilding.uid);
            Utils.Fire<CvcData>(CvcControl.OnCvcBuildingSelected, currentCvc);
		}
	}

	/// <summary>
	/// Looks up this building's uid in the event data. A rank of 0 or more shows both labels; -1 or
	/// below hides the number. A missing key, missing building or non-dictionary entry leaves the
	/// labels as they were.
	/// </summary>
	private void OnAllRanks(object sender, NetworkEventDispatcher.EventArgs e) {
		GetCvcAllRanksEvent evt = e.evt as GetCvcAllRanksEvent;

		if (evt.data != null) {
			if (evt.data.ContainsKey(uid)) {
				var buildingData = evt.data[uid] as Dictionary<string, object>;
				if (buildingData != null) {
					if (buildingData.ContainsKey("rank")) {
						long rankVal = (long)buildingData["rank"];
						if (rankVal > -1) {
							rank.gameObject.SetActive(true);
							rankText.gameObject.SetActive(true);
							rank.text = rankVal.ToString();
						} else {
							rank.gameObject.SetActive(false);
						}
					}
				}
			}
		}
	}

	private void OnClick() {
		this.selected = true;
	}

	private void OnCvcChange(object sender, CallbackArg arg) {
		this.OnUpdateUI();
	}

    void OnDestroy()
    {
		button.onClick.RemoveListener(OnClick);
		Game.instance.serverEventDispatcher.RemoveListener<GetCvcAllRanksEvent>(OnAllRanks);
		onSelectedChange -= OnSelectedChange;
		Game.instance.user.City.cvc.onChange -= OnCvcChange;
	}

	protected override void OnUpdateUI() {
		if (data != null) {
			// The tier is taken from a fresh CvcInfo built from the static domination data, not
			// from the currentTier property below.
			var currentCvc = Game.instance.data.FindCvc(cvcBuilding.uid);
            var cvcInfo = new CvcInfo(currentCvc);
			if (cvcInfo.currentTier == cvcInfo.LAST_TIER) {
				tierImage.LoadAsync("icon_tier_endless.$ns");
			} else {
				tierImage.LoadAsync("icon_tier" + cvcInfo.currentTier + ".$ns");
			}
			button.sprite = this.selected ? selectedSprite : unselectedSprite;
			buildingImage.LoadAsync(cvcBuilding.uid);
			button.buttonText.text = Utils.FormatTitle(Game.instance.text.GetText(cvcBuilding.uid), false);

            // The reward shown is the first reward granted to rank 1.
            var rewardData = cvcInfo.cvcData.GetRewardForRank(1).rewards[0];
			this.leaderboardRewardName.text = Game.instance.text.GetItemNameByUid(rewardData.uid);
			leaderboardRewardImage.LoadAsync(rewardData.uid);

			// The user's own city name is shown, switching to the legacy Text field and its font
			// when IsAsianLanguage returns true.
			if (Game.instance.IsAsianLanguage(Game.instance.user.City.name)) {
				cityName.gameObject.SetActive(false);
				asianFallbackCityName.gameObject.SetActive(true);
				asianFallbackCityName.font = Game.instance.asianFont;
				asianFallbackCityName.text = Game.instance.user.City.name;
			} else {
				cityName.gameObject.SetActive(true);
				asianFallbackCityName.gameObject.SetActive(false);
				cityName.text = Game.instance.user.City.name;
			}
		}
	}

    /// <summary>
    /// The sum of every member's dp, or 0 when no building is bound.
    /// </summary>
    public long totalCityDp {
        get {
			long totalCityDp = 0;

            if (cvcBuilding != null)
            {
                foreach (var each in this.cvcBuilding.members)
                {
                    totalCityDp += each.dp;
                }
            }

            return totalCityDp;
        }
    }

    /// <summary>
    /// Counts the levels whose cap the total reaches. With caps 100, 500 and 1000 and a total of
    /// 600, the tier is 2. With no building it is 0.
    /// </summary>
    public long currentTier {
		get {
			int tier = 0;

            if (cvcBuilding != null)
            {
                var list = Game.instance.data.cvcLevels;
                var currentDp = this.totalCityDp;

				tier = 0;
                for (int i = 0; i < list.Count; i++)
                {
                    if (currentDp >= list[i].cap)
                    {
                        tier++;
                    }
                }
            }

			return tier;
		}
	}
}
}
