/*
 * Shows one collective boost of a city improvement as an icon and a value text. Its data is a
 * BoostInfo pairing the CityBoost with one BoostData entry of that improvement. OnUpdateUI picks
 * the icon and text format from the boost type, Update watches the boost's completion time, and a
 * click opens the improvement's detail view.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	//----------------------------------------------------------------------------------------
	public class CityBoostControl : ObjectControl
	{
        /// <summary>
        /// Pairing stored in data; one CityBoost can back several controls, one per BoostData.
        /// </summary>
        public class BoostInfo
        {
            public CityBoost cityBoost;
            public BoostData boostData;

            public BoostInfo(CityBoost cityBoost, BoostData boostData)
            {
                this.cityBoost = cityBoost;
                this.boostData = boostData;
            }
        }

        public ImageLoader boostImage;
        public ImageLoader headImage;
        public ImageLoader disciplineImage;
        public TextMeshProUGUI boostText;
        public ButtonController button;
        private bool _hasEnded;

        /// <summary>
        /// Both return null while data is unset; otherwise data is read as a BoostInfo.
        /// </summary>
        private CityBoost cBoost { get { return data != null ? (data as BoostInfo).cityBoost : null; } }
        private BoostData bData { get { return data != null ? (data as BoostInfo).boostData : null; } }

        //----------------------------------------------------------------
        protected override void Start()
        {
            base.Start();

            button.onClick.AddListener(OnClick);
        }

        //----------------------------------------------------------------
        protected override void OnDestroy()
        {
            base.OnDestroy();
            button.onClick.RemoveListener(OnClick);
        }

        //----------------------------------------------------------------
        protected override void OnUpdateUI()
        {
            // Resets the end flag so that after each refresh Update can mark the boost ended once
            // more.
            _hasEnded = false;

            if (data != null)
            {
                // Only improvements with at least one collective get an icon. All three icons are
                // hidden first, and the matching case shows one.
                if (cBoost.improvementData != null && cBoost.improvementData.collectives.Count > 0)
                {
                    // deactivate all  icons
                    headImage.gameObject.SetActive(false);
                    boostImage.gameObject.SetActive(false);
                    disciplineImage.gameObject.SetActive(false);

                    switch (bData.collectiveBoostType)
                    {
                        case BoostData.CollectiveBoostType.CustomerPower:
                        {
                            headImage.gameObject.SetActive(true);
                            // modifies is split on '.', and its second part is a customer uid. val
                            // is a fraction multiplied by 100, so 0.25 becomes 25 before
                            // formatting.
                            headImage.LoadAsync(Game.instance.user.FindCustomerByUid(bData.modifies.Split(new char[] { '.' })[1]).headTextureName);
                            boostText.text = string.Format("+{0}%", Utils.FormatNumber(bData.val * 100f));
                            break;
                        }
                        case BoostData.CollectiveBoostType.Discipline:
                        case BoostData.CollectiveBoostType.DisciplineCapacity:
						{
							disciplineImage.gameObject.SetActive(true);
                            // The discipline icon is named by modifies itself, and val is shown as
                            // a flat amount.
                            disciplineImage.LoadAsync(bData.modifies);
                            boostText.text = string.Format("+{0}", Utils.FormatNumber(bData.val));
                            break;
                        }
                        case BoostData.CollectiveBoostType.PlayerXp:
                        {
                            boostImage.gameObject.SetActive(true);
                            boostImage.LoadAsync("level_player");
                            boostText.text = string.Format("+{0}"+Game.instance.text.GetText("boost_xp"), Utils.FormatNumber(bData.val));
                            break;
                        }
                        case BoostData.CollectiveBoostType.QuestTime:
                        {
                            boostImage.gameObject.SetActive(true);
                            boostImage.LoadAsync("icon_adventure");
                            // Shows how far val is from 1 as an unsigned percentage; for example,
                            // 0.75 gives 25%.
                            boostText.text = string.Format("{0}%", Mathf.Abs((bData.val-1f) * 100f));
                            break;
                        }
                        case BoostData.CollectiveBoostType.ResourceRate:
                        {
                            boostImage.gameObject.SetActive(true);
                            // The resource icon name is the part of modifies before the first
                            // underscore.
                            boostImage.LoadAsync(bData.modifies.Split(new char[] { '_' })[0]);
							boostText.text = string.Format("+{0}" + Game.instance.text.GetText("boost_per_hour"), Utils.FormatNumber(bData.val));
                            break;
                        }
                        case BoostData.CollectiveBoostType.WorkerXp:
                        {
                            headImage.gameObject.SetActive(true);
                            // The worker uid is the part of modifies before the first underscore.
                            headImage.LoadAsync(Game.instance.user.FindWorkerByUid(bData.modifies.Split(new char[] { '_' })[0]).headTextureName);
							boostText.text = string.Format("+{0}" + Game.instance.text.GetText("boost_xp"), Utils.FormatNumber(bData.val));
                            break;
                        }
                        case BoostData.CollectiveBoostType.Upgrade:
                        {
                            boostImage.gameObject.SetActive(true);
                            boostImage.LoadAsync("icon_upgrade");
                            // The product is shown without number formatting, so 0.5 displays as
                            // 50%.
                            boostText.text = string.Format("{0}%", bData.val * 100f);
                            break;
                        }
                    }
                }
                else
                {
                    // An improvement without collectives shows no boost or head icon and no text.
                    boostImage.gameObject.SetActive(false);
                    headImage.gameObject.SetActive(false);
                    boostText.text = string.Empty;
                }
            }
        }

        private void Update()
        {
            // Once the local completion time has passed, it is set to 0 a single time; _hasEnded
            // stops repeats until OnUpdateUI resets it.
            if (cBoost != null)
            {
                var diff = cBoost.localCompleteAt.Get() - DateTime.Now;
                if (diff.TotalMilliseconds <= 0 && !_hasEnded)
                {
                    _hasEnded = true;
                    cBoost.localCompleteAt.Set(0);
                }
            }
        }

        //------------------------------------------------------
        void OnClick()
        {
            // Opens ViewDetail for the improvement behind this boost.
            if (data != null)
            {
                ViewDetail viewDetail = Game.instance.views.ViewCreate<ViewDetail>();
                viewDetail.building = cBoost.improvementData;
                viewDetail.ViewShow();
            }
        }
	}
}
