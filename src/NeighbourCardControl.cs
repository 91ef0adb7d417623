/*
 * Renders one card in the city neighbours list: a member's name, level, gold, investor grade,
 * online status and shopkeeper head, or an invite prompt for an empty slot. Its data is a boxed
 * CardInfo whose null cityMember marks an empty slot. The card redraws when its member changes or
 * when the city's member list or members change. A mouse press outside the UI clears the card's
 * selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;

namespace Bellanor
{
    public class NeighbourCardControl : CardControl
    {
        /// <summary>
        /// Item stored as the card's data; slotIndex numbers the empty slots and is left at 0 for
        /// member cards.
        /// </summary>
        public struct CardInfo
        {
            public CityMember cityMember;
            public int slotIndex;

            public CardInfo(CityMember cityMember,
                            int slotIndex = 0)
            {
                this.cityMember = cityMember;
                this.slotIndex = slotIndex;
            }
        }

        public RectTransform mayorCrown;
        public TextMeshProUGUI playerName;
        public TextMeshProUGUI playerLevel;
        public TextMeshProUGUI playerRating;
        public TextMeshProUGUI playerGold;
        public Image playerLevelBackground;
        public Image playerRatingBackground;
        public Material normalBackground;
        public Material playerBackground;
        public Material mayorBackground;
        public RectTransform headRoot;
        public Image statusImage;
        public Sprite onlineSprite;
        public Sprite offlineSprite;
        public Image background;
        public Sprite cardNormal;
        public Sprite cardPlayer;
        public Sprite cardMayor;

        public RectTransform cityMemberContent;
        public RectTransform emptyContent;

        public TextMeshProUGUI emptyCallToActionText;
        public TextMeshProUGUI emptyExtraInfoText;

        /// <summary>
        /// The cityMember getter reads data, so the old member must be unhooked before base.data
        /// changes and the new one hooked afterwards.
        /// </summary>
        public override object data
        {
            get
            {
                return base.data;
            }
            set
            {
                if (cityMember != null)
                {
                    cityMember.callbackContext.onChanges -= OnCityMemberChange;
                }

                base.data = value;

                if (cityMember != null)
                {
                    cityMember.callbackContext.onChanges += OnCityMemberChange;
                }
            }
        }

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

        /// <summary>
        /// These subscriptions are paired with the removals in Shutdown; both listen to the city's
        /// member collection rather than to this card's member.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            Game.instance.user.City.members.onChange += OnCityMembersChange;
            Game.instance.user.City.members.onChildChange += OnCityMembersChange;
            Game.instance.inputManager.onMouseDownNotOverUi += OnUnselection;
        }

        protected override void Shutdown()
        {
            base.Shutdown();
            // The spawned head is destroyed here so a reused card does not keep the previous
            // member's shopkeeper.
            headRoot.DestroyChildren(true);
            Game.instance.user.City.members.onChange -= OnCityMembersChange;
            Game.instance.user.City.members.onChildChange -= OnCityMembersChange;
            Game.instance.inputManager.onMouseDownNotOverUi -= OnUnselection;
            // Assigning null runs the data setter, which unhooks the member handler.
            data = null;
        }

        private void OnCityMembersChange(object sender, CallbackArg e)
        {
            UpdateUI();
        }

        private void OnCityMemberChange(object sender, CallbackArgs e)
        {
            UpdateUI();
        }

        private CityMember cityMember
        {
            get
            {
                if (data != null)
                {
                    return ((CardInfo)data).cityMember;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the current user's city whenever any data is set, including empty-slot cards, so
        /// empty slots are still drawn.
        /// </summary>
        private City city
        {
            get
            {
                if (data != null)
                {
                    return Game.instance.user.City;
                }
                return null;
            }
        }

        /// <summary>
        /// Locks the isometric camera while the card is pressed, presumably to stop drag input from
        /// also moving the camera; skipped when no camera is active.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            if (IsoCamera.currentIsoCam == null)
            {
                return;
            }
            IsoCamera.currentIsoCam.cameraMode = IsoCamera.CameraMode.Locked;
        }

        protected override void OnUpdateUI()
        {
            if (city != null)
            {
                string mayorId = city.mayorId;

                if (cityMember != null)
                {
                    cityMemberContent.gameObject.SetActive(true);
                    emptyContent.gameObject.SetActive(false);
                    background.color = Color.white;

                    // The local player's card uses the user's own live level, gold and name
                    // instead of the values stored on the member record.
                    if (Game.instance.user.Id == cityMember.id)
                    {
                        playerLevel.text = Game.instance.user.Level.value.ToString();
                        playerGold.text = Utils.abreviateNumber((long)Game.instance.user.AchievementStats.gold);
                        playerName.text = Game.instance.user.Name;
                    }
                    else
                    {
                        playerLevel.text = cityMember.currentLevel.ToString();
                        playerGold.text = Utils.abreviateNumber((long)cityMember.currentAchievementStats.gold);
                        playerName.text = cityMember.name;
                    }

                    mayorCrown.gameObject.SetActive(cityMember.id == mayorId);

                    // The mayor check comes first, so a player who is also mayor gets the mayor
                    // styling.
                    if (cityMember.id == mayorId)
                    {
                        background.sprite = cardMayor;
                        playerLevelBackground.material = mayorBackground;
                        playerRatingBackground.material = mayorBackground;
                    }
                    else if (Game.instance.user.Id == cityMember.id)
                    {
                        background.sprite = cardPlayer;
                        playerLevelBackground.material = playerBackground;
                        playerRatingBackground.material = playerBackground;
                    }
                    else
                    {
                        background.sprite = cardNormal;
                        playerLevelBackground.material = normalBackground;
                        playerRatingBackground.material = normalBackground;
                    }

                    // The investor ratio compares the member's share of all investments with an
                    // equal share. Example: 4 members gives 0.25; 500 of 1000 invested gives 0.5,
                    // a ratio of 2.
                    float evenScore = 1f / city.members.Count;
                    float score = (float)(long)cityMember.currentAchievementStats.investor / (float)city.totalInvestments;
                    var investorRatio = score / evenScore;

                    UpdateInvestorText(investorRatio);

                    // Online means the last sign-in is later than the last sign-out. A missing
                    // sign-out copies the sign-in, and missing both leaves MinValue for each, so
                    // both cases show offline.
                    DateTime signin = DateTime.MinValue;
                    if (!string.IsNullOrEmpty(cityMember.signin)) signin = Convert.ToDateTime(cityMember.signin);
                    DateTime signout = signin;
                    if (!string.IsNullOrEmpty(cityMember.signout)) signout = Convert.ToDateTime(cityMember.signout);
                    statusImage.sprite = signin > signout ? onlineSprite : offlineSprite;

                    // The head is rebuilt only when there is none, when the member has no current
                    // shopkeeper, or when the gender changed; otherwise the existing skeleton's
                    // parts are updated in place.
                    if (headRoot.childCount == 0)
                    {
                        SpawnShopkeeper();
                    }
                    else
                    {
                        var headSkeleton = headRoot.GetComponentInChildren<SkeletonAnimation>();
                        if (headSkeleton != null)
                        {
                            var shopKeeperPartContainer = headSkeleton.GetComponent<ShopkeeperPartsContainer>();
                            if (cityMember.currentShopkeeper == null)
                            {
                                SpawnShopkeeper();
                            }
                            else if (shopKeeperPartContainer.shopKeeper != null && shopKeeperPartContainer.shopKeeper.gender != cityMember.currentShopkeeper.gender)
                            {
                                SpawnShopkeeper();
                            }
                            else
                            {
                                shopKeeperPartContainer.shopKeeper = cityMember.currentShopkeeper;
                                shopKeeperPartContainer.UpdateShopkeeperParts();
                            }
                        }
                    }
                }
                else
                {
                    cityMemberContent.gameObject.SetActive(false);
                    emptyContent.gameObject.SetActive(true);
                    background.sprite = cardNormal;
                    emptyCallToActionText.text = Game.instance.text.GetText("call_to_action_invite");
                    emptyExtraInfoText.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Clears any existing head before cloning the front-facing skeleton for the shopkeeper's
        /// gender; "m" picks the male asset and any other value picks female.
        /// </summary>
        private void SpawnShopkeeper()
        {
            headRoot.DestroyChildren(true);

            // Creates a Shopkeeper when the member's shopkeeper is null, before
            // currentShopkeeper's gender is read below.
            if (cityMember.shopkeeper == null)
            {
                cityMember.shopkeeper = new Shopkeeper();
            }

            var gender = (string)cityMember.currentShopkeeper.gender == "m" ? "male" : "female";
            var head = Game.instance.assets.CloneGameObject<SkeletonAnimation>("shop_keeper_" + gender + "_front");
            var headPartsContainer = head.GetComponent<ShopkeeperPartsContainer>();

            headPartsContainer.shopKeeper = cityMember.currentShopkeeper;
            head.transform.SetParent(headRoot, false);
        }

        private void OnSelection()
        {
            selected = true;
            Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
        }

        /// <summary>
        /// Runs on every mouse press outside the UI and clears only an existing selection.
        /// </summary>
        private void OnUnselection()
        {
            if (selected)
            {
                selected = false;
            }
        }

        /// <summary>
        /// Maps the ratio to a coloured grade, checking from the highest threshold down so the
        /// first match wins. Example: 2 gives A, 0.5 gives C and 0.005 gives E.
        /// </summary>
        private void UpdateInvestorText(float investorRatio)
        {
            if (investorRatio >= 30f)
            {
                playerRating.text = "<#ff00a1>SSS</color>";
            }
            else if (investorRatio >= 15)
            {
                playerRating.text = "<#00ffde>SSS</color>";
            }
            else if (investorRatio >= 10)
            {
                playerRating.text = "<#79fffa>SS</color>";
            }
            else if (investorRatio >= 5)
            {
                playerRating.text = "<#c0f7ff>S</color>";
            }
            else if (investorRatio >= 1)
            {
                playerRating.text = "<#0acd00>A</color>";
            }
            else if (investorRatio >= 0.75)
            {
                playerRating.text = "<#ffe400>B</color>";
            }
            else if (investorRatio >= 0.25)
            {
                playerRating.text = "<#ff7e00>C</color>";
            }
            else if (investorRatio >= 0.01)
            {
                playerRating.text = "<#ff3600>D</color>";
            }
            else
            {
                playerRating.text = "<#c30900>E</color>";
            }
        }
    }
}
