/*
 * Renders one selectable row of a Facebook friend list from an Info object passed in as data,
 * showing the name, profile picture, checkmark and alternating row materials. The row and its
 * owner share that Info, so selection state written here by OnSelection, or by the owner, lives on
 * the Info rather than in the control. The owner can call forceUpdate to make the row redraw.
 * Start subscribes OnUpdateUI to forceUpdate and OnDestroy unsubscribes it, so data must already
 * hold an Info before Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class CityFacebookFriendControl : SelectableObjectControl
    {
        /// <summary>
        /// Per-row state built by CityFacebookSearchControl.FilterList; index is the position among
        /// the rows matching the current search, not in the full friend list.
        /// </summary>
        public class Info
        {
            public int index;
            public FacebookFriendData friendData;
            public bool isSelected;
            public Texture profilePicture;

            public System.Action forceUpdate;

            public Info(FacebookFriendData fData, int index)
            {
                this.friendData = fData;
                this.index = index;
            }
        }

        public RawImage profilePicture;
        public TMPro.TextMeshProUGUI profileName;
        public Text asianFallbackName;
        public Image checkmark;
        public Image background;
        public Image checkmarkBackground;
        public Material lightMat;
        public Material darkMat;
        public ButtonController selectionButton;

        private bool _isLoaded;
        private WebAssetLoader _waLoader = new WebAssetLoader();

        public override object data
        {
            get => base.data;
            set
            {
                // Only a different object clears _isLoaded, which OnUpdateUI checks before
                // starting a picture download; reassigning the same Info keeps the flag.
                if (data != value)
                {
                    _isLoaded = false;
                }

                base.data = value;
            }
        }

        private FacebookFriendData friendData => data != null ? (data as Info).friendData : null;
        private int index => data != null ? (data as Info).index : 0;
        private bool isSelected
        {
            get => data != null ? (data as Info).isSelected : false;
            set
            {
                if (data != null)
                {
                    (data as Info).isSelected = value;
                }
            }
        }

        protected override void Start()
        {
            base.Start();

            // Micro Events

            selectionButton.onClick.AddListener(OnSelection);
            (data as Info).forceUpdate += OnUpdateUI;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Micro Events

            selectionButton.onClick.RemoveListener(OnSelection);
            (data as Info).forceUpdate -= OnUpdateUI;
        }

        protected override void OnUpdateUI()
        {
            if (friendData != null)
            {
                if (!_isLoaded)
                {
                    _waLoader.Load(friendData.pictureUrl, (www) =>
                    {
                        try
                        {
                            profilePicture.texture = www.texture;
                        }
                        catch (System.Exception) { } // In case picture fails to load
                    });
                }

                // Both text fields are written on either branch, so only one of them ever shows a
                // name.
                if (Game.instance.IsAsianLanguage(friendData.name))
                {
                    profileName.text = string.Empty;
                    asianFallbackName.font = Game.instance.asianFont;
                    asianFallbackName.text = friendData.name;
                }
                else
                {
                    profileName.text = friendData.name;
                    asianFallbackName.text = string.Empty;
                }

                checkmark.gameObject.SetActive(isSelected);

                // Even positions get lightMat and odd ones darkMat: for example, index 0 is light,
                // 1 is dark and 2 is light.
                var odd = (index % 2 == 0);
                background.material = odd ? lightMat : darkMat;
                checkmarkBackground.material = odd ? lightMat : darkMat;
            }
        }

        private void OnSelection()
        {
            // Toggles the flag on the shared Info, then marks the control selected through the
            // base class.
            isSelected = !isSelected;
            selected = true;
        }
    }
}
