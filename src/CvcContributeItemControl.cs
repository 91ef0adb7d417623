/*
 * Shows one contribution slot: the item placed in it, its Setup or Completion look, and the
 * inventory picker that fills it. Its state lives in the ContributionInfo held in data, which
 * CvcContribute creates and subscribes to. The iip setter is where the slot's item changes: it
 * adjusts the item's Quantity, fires onChange and redraws, and it does nothing unless the info is
 * in Setup. Clicking an empty slot opens the inventory view; the chosen item either goes into this
 * slot or, with Multicraft on, is passed up through onItemSelected for the owner to place.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Bellanor
{
    public class CvcContributeItemControl : ObjectControl
    {
        /// <summary>
        /// Shared with CvcContribute, which builds it. index is the slot's position, and
        /// itemCategory restricts the inventory picker.
        /// </summary>
        public class ContributionInfo
        {
            public long index;
            public CvcContribute.Mode mode;
            public InventoryItemProxy iip;
            public string itemCategory;
            public Action onChange;
        }

        /// <summary>
        /// Created from itemPrefab on the first OnUpdateUI that has data, then reused.
        /// </summary>
        public ItemControl itemControl { get; set; }

        private long index => (data as ContributionInfo).index;
        private CvcContribute.Mode mode => (data as ContributionInfo).mode;

        private string itemCategory => (data as ContributionInfo).itemCategory;
        public ButtonController button;
        public RectTransform itemContent;
        public ItemControl itemPrefab;
        public Image addImage;
        public Image arrowImage;
        public Image lockImage;
        public TextMeshProUGUI lockText;
        public TextMeshPro mythicText;
        public Image premiumJewel;
        public Image background;
        public Sprite buttonUp;
        public Sprite buttonDown;
        public Sprite buttonDisabled;
        public Sprite buttonItemSelected;
        /// <summary>
        /// Built in Awake: a filled slot uses buttonItemSelected for both pressed and disabled, so
        /// it keeps its selected look.
        /// </summary>
        private SpriteState setupSSUnselected;
        private SpriteState setupSSSelected;
        public Material desaturate;

        public Action<InventoryItemProxy> onItemSelected;
        public Action onItemUnselected;

        public Animation anim;
        public AnimationClip animFloatUp;
        public AnimationClip animFloatIn;
        public AnimationClip animFloatOut;
        public Animator animator;

        /// <summary>
        /// Placing an item in an empty slot lowers its Quantity by one, and emptying a slot raises
        /// it by one; swapping one item for another changes neither. For example, an item with
        /// Quantity 3 drops to 2 when placed and returns to 3 when removed.
        /// </summary>
        public InventoryItemProxy iip
        {
            get
            {
                if (data != null)
                {
                    return (data as ContributionInfo).iip;
                }

                return null;
            }
            set
            {
                // Outside Setup, or without data, the assignment is dropped and onChange does not
                // fire.
                if (mode == CvcContribute.Mode.Setup && data != null)
                {
                    if (iip != null && value == null)
                    {
                        iip.Quantity++;
                    }

                    if (iip == null && value != null)
                    {
                        value.Quantity--;
                    }

                    (data as ContributionInfo).iip = value;
                    // onChange fires on every accepted assignment, even when the value is
                    // unchanged.
                    Utils.Fire((data as ContributionInfo).onChange);
                    UpdateUI();
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            setupSSUnselected = new SpriteState();
            setupSSUnselected.pressedSprite = buttonDown;
            setupSSUnselected.disabledSprite = buttonDisabled;

            setupSSSelected = new SpriteState();
            setupSSSelected.pressedSprite = buttonItemSelected;
            setupSSSelected.disabledSprite = buttonItemSelected;
        }

        protected override void Start()
        {
            base.Start();
            button.onClick.AddListener(OnSelection);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            button.onClick.RemoveListener(OnSelection);
        }

        /// <summary>
        /// A quality above 6 shows the excess as "+n", so a Quality of 8 shows "+2".
        /// </summary>
        protected override void OnUpdateUI()
        {
            if (data != null)
            {
                if (itemControl == null)
                {
                    itemControl = Clone(itemPrefab);
                    itemControl.SetParent(itemContent);
                }

                itemControl.gameObject.SetActive(false);
                mythicText.text = string.Empty;
                if (iip != null)
                {
                    itemControl.gameObject.SetActive(true);
                    itemControl.data = iip;
                    if (iip.Quality > 6)
                    {
                        mythicText.text = String.Format("+{0}", iip.Quality - 6);
                    }
                }
                
                long slots = (long) Game.instance.user.Modifier.value["fusion_slots"];
                bool isLocked = index >= slots;
                isLocked = false;
                lockImage.gameObject.SetActive(isLocked);

                // In Setup the look depends on whether the slot is filled. In Completion the add
                // image is hidden, the Button component is disabled and the arrow is desaturated.
                if (mode == CvcContribute.Mode.Setup)
                {
                    button.interactable = !isLocked;
                    arrowImage.material = isLocked ? desaturate : null;
                    addImage.gameObject.SetActive(!isLocked && iip == null);
                    if (iip == null)
                    {
                        background.sprite = buttonUp;
                        button.spriteState = setupSSUnselected;
                    }
                    else
                    {
                        background.sprite = buttonItemSelected;
                        button.spriteState = setupSSSelected;
                    }
                }
                else
                {
                    addImage.gameObject.SetActive(false);
                    if (isLocked)
                    {
                        button.interactable = false;
                    }
                    else
                    {
                        button.button.enabled = false;
                        background.sprite = buttonItemSelected;
                    }

                    arrowImage.material = desaturate;
                }
            }
        }

        /// <summary>
        /// An empty slot opens the inventory picker restricted to itemCategory. A filled slot is
        /// emptied, which returns the item's Quantity while in Setup, and onItemUnselected is
        /// raised.
        /// </summary>
        void OnSelection()
        {
            if (data != null)
            {
                if (iip == null)
                {
                    var view = Game.instance.views.ViewCreate<ViewInventory>();
                    view.updateCardAfterSelection = true;
                    view.itemRestriction = itemCategory;
                    view.isCityVsCity = true;
                    view.onInventoryItemProxySelected += OnItemSelected;
                    view.ViewShow();
                    Game.instance.soundManager.PlaySound(eSoundId.eSFX_CardListOpen);
                }
                else
                {
                    iip = null;
                    Utils.Fire(onItemUnselected);
                    Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick);
                }
            }
        }

        /// <summary>
        /// With Multicraft on, the view stays open and subscribed so that several items can be
        /// picked; the owner places them and closes the view through UnregisterFromView. Otherwise
        /// the slot unsubscribes, closes the view and takes the item itself.
        /// </summary>
        void OnItemSelected(object data)
        {
            var viewInventory = Game.instance.views.GetView<ViewInventory>();
            if (Game.instance.settingsManager.gameOptionToggles[SettingsManager.GameOption.Multicraft])
            {
                Utils.Fire(onItemSelected, data as InventoryItemProxy);
            }
            else
            {
                viewInventory.onInventoryItemProxySelected -= OnItemSelected;
                WindowManager.instance.RemoveCurrentFullScreenWindow();
                iip = data as InventoryItemProxy;
            }

            Game.instance.soundManager.PlaySound(eSoundId.eSFX_CharacterEquip);
        }

        /// <summary>
        /// Called by the owner on every slot before it closes the inventory view.
        /// </summary>
        public void UnregisterFromView()
        {
            var viewInventory = Game.instance.views.GetView<ViewInventory>();
            viewInventory.onInventoryItemProxySelected -= OnItemSelected;
        }
    }
}
