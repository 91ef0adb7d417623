/*
 * Builds a configurable alert popup from a Config object. Show clones the prefab, stores the
 * config and swap flag, and registers the popup with WindowManager as a system, fullscreen or
 * plain popup window. Start runs later: it fills the view from that config and calls InitButton
 * for each supplied button, which maps the button's Mode to one fixed ButtonController and wires
 * its click handling. A click runs the button's action and, with closeOnAction, calls OnExit,
 * which removes the window the same way Show registered it. OnDestroy fires onExit only when no
 * action ran, and Update forwards per-frame callbacks until closing starts.
 */
using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
    public class AlertPopupControl : Control
    {
        /// <summary>
        /// Settings filled in by the caller and read by Show and Start. Left at their defaults,
        /// they give a fullscreen popup with an exit button, the default top image, hideInput set,
        /// and closing after any button action.
        /// </summary>
        public class Config
        {
            /// <summary>
            /// isSystem takes precedence over isFullscreen in both Show and OnExit; with neither
            /// set the popup is registered as a plain popup window.
            /// </summary>
            public bool isSystem = false;
            public bool ignoreBlur;
            public bool ignoreUnselect;
            public bool isFullscreen = true;
            public String name;
            public bool topImageShadow = false;
            public String title;
            public String body;
            public String inputPlaceholder;
            public String inputInfo;
            /// <summary>
            /// Applied to the input field only when Start's content chain reaches the useInput
            /// branch.
            /// </summary>
            public InputField.CharacterValidation inputValidation;
            public int inputLimit;
            /// <summary>
            /// Subscribed to the input field together with the popup's own handlers, which move the
            /// popup up on select and back down on deselect.
            /// </summary>
            public Action onSelect;
            public Action onDeselect;
            public bool useProgress;
            public bool useInput;
            public String topBody;
            public String bottomBody;
            public Material bottomBodyMat;
            public String buttonMiddleText;
            public String middleRightBody;
            public String middleLeftImage;
            /// <summary>
            /// Fired from OnDestroy only when no button action has marked the popup as interacted
            /// with.
            /// </summary>
            public Action onExit;
            public Button button1;
            public Button button2;
            /// <summary>
            /// Start forces this button inactive before setting it up, so its controller is wired
            /// but hidden.
            /// </summary>
            public Button button3;
            public bool showExit = true;
            /// <summary>
            /// When false, Start sets WindowManager.disableClose, CanGoBack returns false, and
            /// OnDestroy clears the flag again.
            /// </summary>
            public bool canExit = true;
            public bool closeOnAction = true;
            /// <summary>
            /// Both update callbacks run every frame from Update until OnExit starts closing;
            /// updateObj receives this popup.
            /// </summary>
            public Action update;
            public Action<AlertPopupControl> updateObj;
            public String topImage = "icon_shopheroes";
            public bool hideInput = true;
            /// <summary>
            /// When set, Start clones this prefab into content and hands it prefabData.
            /// </summary>
            public ObjectControl prefab;
            public object prefabData;
        }

        /// <summary>
        /// Describes one button. InitButton picks the on-screen controller from mode, so two
        /// buttons with the same mode other than Positive end up on one shared controller.
        /// </summary>
        public class Button
        {
            public enum Mode
            {
                Positive,
                Negative,
                Gold,
                Gems,
                Custom,
                Yellow,

                GoldAdvanced,
                GemsAdvanced,
                GemsAdvanced2,
                RVD
            }

            public String name;
            public Mode mode;
            /// <summary>
            /// For non-gem modes this may be null; the click then only closes the popup when
            /// closeOnAction is set, and it does not count as an interaction.
            /// </summary>
            public UnityAction action;
            public String text;
            public String title;
            /// <summary>
            /// Compared with the user's gems when a gem-mode button is clicked; a zero cost with an
            /// action set skips confirmation.
            /// </summary>
            public long gemsCost;
            /// <summary>
            /// Gold and GoldAdvanced buttons are made non-interactable when the user's gold is
            /// below this value at setup time.
            /// </summary>
            public long goldCost;
            public String customImage;
            public String customText;
            public bool showDiscountBanner;
            public String discountText;

            /// <summary>
            /// ANDed into the controller's current state, so it can disable a button but cannot
            /// re-enable one that a cost check disabled.
            /// </summary>
            public bool interactable = true;
            public bool active = true;
        }

        public Config config { get; set; }

        public GameObject innLady;
        public HorizontalLayoutGroup bottomPanelLayout;
        public ImageLoader topImage;
        public Shadow topImageShadow;
        public TextMeshProUGUI title;

        public RectTransform content;
        public TextMeshProUGUI body;

        public TextMeshProUGUI topBody;
        public TextMeshProUGUI bottomBody;

        public TextMeshProUGUI middleRightBody;
        public TextMeshProUGUI InnLadyWatchVideoText;
        public TextMeshProUGUI RVButtonText;
        public Image RVDLoader;
        public TextMeshProUGUI RVReductionPercentage;
        public TextMeshProUGUI CompleteNowText;

        public ImageLoader middleLeftImage;

        public InputFieldController inputField;
        public Text inputPlaceholder;
        public TextMeshProUGUI inputInfo;
        public ButtonController inputInfoClickCatcher;

        public Material[] qualitiesMat;

        public ButtonController exitButton;

        public GameObject customImageLayout;

        public ButtonController RewardedAdButton;

        public ButtonController positiveButton;
        public ButtonController positiveButton2;
        public ButtonController negativeButton;
        public ButtonController goldButton;
        public ButtonController gemsButton;
        public RectTransform gemsButtonPanel;
        public ConfirmGemsPurchaseControl gemsConfirm;

        public ButtonController customButton;
        public ImageLoader customButtonImage;

        public ButtonController yellowButton;

        public ButtonController goldAdvanced;
        public ImageLoader goldAdvancedCustomImage;
        public TextMeshProUGUI goldAdvancedCustomTxt;

        public ButtonController gemsAdvanced;
        public ButtonControllerCurrencyConfirm gemsAdvancedCurrency;

        public ButtonController gemsAdvanced2;
        public ButtonControllerCurrencyConfirm gemsAdvancedCurrency2;
        public TextMeshProUGUI gemAdvancedDiscountTxt;
        public TextMeshProUGUI gemAdvanced2DiscountTxt;

        public GameObject gemAdvancedDiscountBanner;
        public GameObject gemAdvanced2DiscountBanner;

        public TextMeshProUGUI buttonMiddleText;

        public RectTransform progressRect;
        public TextMeshProUGUI progressText;
        public Slider progressBar;
        public TextMeshProUGUI progressDescription;

        public Font defaultFont;

        /// <summary>
        /// Set by OnExit; stops Update from firing the config callbacks.
        /// </summary>
        private bool _isClosing;
        /// <summary>
        /// Set when a button action runs; suppresses config.onExit in OnDestroy.
        /// </summary>
        private bool _hasInteracted;
        /// <summary>
        /// Counts buttons that resolved to a controller; Positive uses it to choose between
        /// positiveButton and positiveButton2.
        /// </summary>
        private int _btnCount;

        [HideInInspector]
        public bool switchedAnims;
        public AnimationClip RVDWinUpAnim;
        public AnimationClip RVDWinDownAnim;



        /// <summary>
        /// Set by Show. When true, Start moves negativeButton to the last sibling so the layout
        /// group places it last.
        /// </summary>
        private bool swapButtons;

        /// <summary>
        /// Start dereferences config, so the popup relies on the assignment made here before its
        /// first frame.
        /// </summary>
        public static AlertPopupControl Show(Config config, bool swapButtons = false)
        {
            // Spawn new popup.
            var newPopup = Control.Clone<AlertPopupControl>(WindowManager.instance.PopupsControls.AlertPopupPrefab);
            newPopup.config = config;
            newPopup.swapButtons = swapButtons;

            if (config.isSystem) {
                WindowManager.instance.SetSystemPopupWindow(newPopup, config.ignoreBlur, config.ignoreUnselect);
            } else if (config.isFullscreen) {
                WindowManager.instance.SetFullScreenWindow(newPopup, config.ignoreBlur, config.ignoreUnselect);
            } else {
                WindowManager.instance.SetPopupWindow(newPopup, config.ignoreBlur, config.ignoreUnselect);
            }

            return newPopup;
        }

        protected override void Start()
        {
            base.Start();

            // Resets the gem panel's vertical anchored position to 0 while keeping x and z.
            gemsButtonPanel.anchoredPosition3D = new Vector3(gemsButtonPanel.anchoredPosition3D.x, 0, gemsButtonPanel.anchoredPosition3D.z);

            // An image loads only when a name is given and LoadingManager is initialized;
            // otherwise the image object is hidden.
            if (!String.IsNullOrEmpty(config.topImage) && LoadingManager.instance.isInitialized())
            {
                topImage.LoadAsync(config.topImage);
            }
            else
            {
                topImage.gameObject.SetActive(false);
            }

            if (!String.IsNullOrEmpty(config.middleLeftImage) && LoadingManager.instance.isInitialized())
            {
                middleLeftImage.LoadAsync(config.middleLeftImage);
            }
            else
            {
                middleLeftImage.gameObject.SetActive(false);
            }

            topImageShadow.enabled = config.topImageShadow;

            title.text = config.title;

            // The middle text is hidden when empty; its text is assigned either way.
            buttonMiddleText.gameObject.SetActive(!String.IsNullOrEmpty(config.buttonMiddleText));
            buttonMiddleText.text = config.buttonMiddleText;

            // Only the first matching branch of this chain is applied, in the order body,
            // progress, input, top/bottom body, middle-right body. A config with both body and
            // useInput therefore never activates the input field.
            if (!String.IsNullOrEmpty(config.body))
            {
                body.text = config.body;
            }
            else if (config.useProgress)
            {
                progressRect.gameObject.SetActive(true);
            }
            else if (config.useInput)
            {
                inputField.gameObject.SetActive(true);
                inputField.characterLimit = config.inputLimit;
                inputField.characterValidation = config.inputValidation;
                inputField.onSelect += config.onSelect;
                inputField.onSelect += OnSelectInputField;
                inputField.onDeselect += config.onDeselect;
                inputField.onDeselect += OnDeselectInputField;
                inputField.hideInput = config.hideInput;
                inputPlaceholder.text = config.inputPlaceholder;

                // The placeholder font follows the game language: the Asian font for Asian
                // languages, otherwise defaultFont.
                if (Game.instance.IsAsianLanguage())
                {
                    inputPlaceholder.font = Game.instance.asianFont;
                }
                else
                {
                    inputPlaceholder.font = defaultFont;
                }

                inputInfo.text = config.inputInfo;
                // Emoji filtering is removed again in OnDestroy.
                inputField.onValidateInput += Utils.FilterEmoji;
            }
            else if (!String.IsNullOrEmpty(config.topBody))
            {
                topBody.text = config.topBody;
                bottomBody.text = config.bottomBody;
                // bottomBodyMat is assigned exactly as given, including null.
                bottomBody.fontSharedMaterial = config.bottomBodyMat;
            }

            else if (!String.IsNullOrEmpty(config.middleRightBody))
            {
                middleRightBody.text = config.middleRightBody;
            }

            if (swapButtons)
            {
                negativeButton.transform.SetAsLastSibling();
            }

            // Buttons are set up in the order button1, button2, button3. This order drives
            // _btnCount and therefore decides which controller a Positive button gets.
            InitButton(config.button1);
            InitButton(config.button2);

            if (config.button3 != null)
            {
                // The third button is always hidden here, whatever active value the caller set.
                config.button3.active = false;
                InitButton(config.button3);
            }

            // Both the exit button and the click catcher over the input info close the popup; both
            // listeners are removed in OnDestroy.
            exitButton.onClick.AddListener(OnExit);
            inputInfoClickCatcher.onClick.AddListener(OnExit);

            // disableClose is a WindowManager-wide flag; OnDestroy resets it only for popups that
            // set it here.
            if (!config.canExit)
            {
                WindowManager.instance.disableClose = true;
            }

            exitButton.gameObject.SetActive(config.showExit);
            inputInfoClickCatcher.gameObject.SetActive(config.showExit);

            // The cloned control receives prefabData and is parented under content.
            if (config.prefab != null)
            {
                var control = Control.Clone<ObjectControl>(config.prefab);
                control.data = config.prefabData;
                control.SetParent(content);
            }

            if (!String.IsNullOrEmpty(config.name))
            {
                gameObject.name = config.name;
            }

            Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
        }

        public override bool CanGoBack()
        {
            return config.canExit;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // WindowManager.instance is checked for null because it may already be gone when this
            // popup is destroyed.
            if (!config.canExit && WindowManager.instance != null)
            {
                WindowManager.instance.disableClose = false;
            }

            // This means that we're exiting the popup without interacting with any of the
            // buttons.
            if (!_hasInteracted)
            {
                // Example: a Negative button with no action and closeOnAction closes the popup
                // without setting _hasInteracted, so onExit still fires.
                Utils.Fire(config.onExit);
            }

            exitButton.onClick.RemoveListener(OnExit);
            inputInfoClickCatcher.onClick.RemoveListener(OnExit);

            inputField.onValidateInput -= Utils.FilterEmoji;
        }

        /// <summary>
        /// Picks the controller for btn.mode and applies the mode-specific setup, then the shared
        /// visibility, text, title, click and name setup. A null btn returns before anything is
        /// counted.
        /// </summary>
        private void InitButton(Button btn)
        {
            if (btn == null)
            {
                return;
            }
            ButtonController buttonCtrl = null;

            switch (btn.mode)
            {
                case Button.Mode.Positive:
                    // Example: button1 Negative then button2 Positive gives _btnCount 1 at this
                    // point, so the Positive button uses positiveButton2.
                    if (_btnCount == 0)
                    {
                        buttonCtrl = positiveButton;
                       
                    }
                    else
                    {
                        buttonCtrl = positiveButton2;
                    }
                    break;

                case Button.Mode.Negative:
                    buttonCtrl = negativeButton;

                    break;

                case Button.Mode.Gold:
                    buttonCtrl = goldButton;
                    // Affordability is checked only here, once, when the button is set up.
                    buttonCtrl.interactable = (long)Game.instance.user.Gold >= btn.goldCost;
                    break;

                case Button.Mode.GoldAdvanced:
                    buttonCtrl = goldAdvanced;
                    buttonCtrl.interactable = (long)Game.instance.user.Gold >= btn.goldCost;

                    if (!String.IsNullOrEmpty(btn.customImage))
                    {
                        // We need to replace this image with the custom image.
                        goldAdvancedCustomImage.gameObject.SetActive(true);
                        goldAdvancedCustomImage.LoadAsync(btn.customImage);
                    }

                    // Custom text is applied only when non-empty; otherwise the prefab text stays.
                    if (!String.IsNullOrEmpty(btn.customText))
                    {
                        goldAdvancedCustomTxt.text = btn.customText;
                    }
                    break;

                case Button.Mode.Gems:
                    buttonCtrl = gemsButton;
                    // Gem modes add their own listener and are skipped by the shared listener
                    // below, so each click runs the action through one handler only.
                    gemsButton.onClick.AddListener(() =>
                    {
                        // A zero cost with an action runs the action immediately. Otherwise an
                        // affordable cost opens gemsConfirm and runs the action only on Confirm,
                        // and an unaffordable cost shows the missing-gems popup.
                        if (btn.gemsCost == 0 && btn.action != null)
                        {
                            _hasInteracted = true;
                            btn.action();
                            if (config.closeOnAction)
                            {
                                OnExit();
                            }
                        }
                        else if ((long)Game.instance.user.Gems >= btn.gemsCost)
                        {
                            gemsConfirm.gameObject.SetActive(true);
                            gemsConfirm.Init((ConfirmGemsPurchaseControl.DialogResult result) => {
                                if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm && btn.action != null)
                                {
                                    _hasInteracted = true;
                                    btn.action();
                                    if (config.closeOnAction)
                                    {
                                        OnExit();
                                    }
                                }
                            });
                        }
                        else
                        {
                            PopupUtils.MissingGemsShow();
                        }
                    });
                    break;

                case Button.Mode.GemsAdvanced:
                    buttonCtrl = gemsAdvanced;

                    gemAdvancedDiscountBanner.SetActive(btn.showDiscountBanner);
                    gemAdvancedDiscountTxt.text = btn.discountText;

                    // Here _hasInteracted is set as soon as the balance covers the cost, before
                    // the currency confirmation completes, so closing the popup after that point
                    // does not fire onExit.
                    buttonCtrl.onClick.AddListener(() =>
                    {
                        if ((long)Game.instance.user.Gems >= btn.gemsCost)
                        {
                            _hasInteracted = true;
                        }

                        // Zero-cost buttons with an action skip the currency confirmation. Any
                        // other case, including a null action, goes through gemsAdvancedCurrency,
                        // whose completion callback runs the action if set and closes the popup
                        // when closeOnAction is set.
                        if (btn.gemsCost == 0 && btn.action != null)
                        {
                            btn.action();
                            if (config.closeOnAction)
                            {
                                OnExit();
                            }
                        }
                        else
                        {
                            gemsAdvancedCurrency.Activate(ButtonControllerCurrencyConfirm.Type.Gems, btn.gemsCost,
                            () =>
                                {
                                    if (btn.action != null)
                                    {
                                        btn.action();
                                    }
                                    if (config.closeOnAction)
                                    {
                                        OnExit();
                                    }
                                });
                        }
                    });
                    break;

                case Button.Mode.GemsAdvanced2:
                    buttonCtrl = gemsAdvanced2;

                    gemAdvanced2DiscountBanner.SetActive(btn.showDiscountBanner);
                    gemAdvanced2DiscountTxt.text = btn.discountText;

                    // Same flow as GemsAdvanced, but using the second gem button, banner, discount
                    // text and currency confirm.
                    buttonCtrl.onClick.AddListener(() =>
                    {
                        if ((long)Game.instance.user.Gems >= btn.gemsCost)
                        {
                            _hasInteracted = true;
                        }

                        if (btn.gemsCost == 0 && btn.action != null)
                        {
                            btn.action();
                            if (config.closeOnAction)
                            {
                                OnExit();
                            }
                        }
                        else
                        {
                            gemsAdvancedCurrency2.Activate(ButtonControllerCurrencyConfirm.Type.Gems, btn.gemsCost,
                            () =>
                                {
                                    if (btn.action != null)
                                    {
                                        btn.action();
                                    }
                                    if (config.closeOnAction)
                                    {
                                        OnExit();
                                    }
                                });
                        }
                    });
                    break;
                case Button.Mode.RVD:
                    // Rewarded-ad buttons get only the shared setup below.
                    buttonCtrl = RewardedAdButton;
                
                 
                    break;

                case Button.Mode.Custom:
                    buttonCtrl = customButton;
                    // customImage is loaded as given.
                    customButtonImage.LoadAsync(btn.customImage);

                    break;

                case Button.Mode.Yellow:
                    buttonCtrl = yellowButton;
                    break;
            }

            // Only buttons that resolved to a controller are counted and configured.
            if (buttonCtrl != null)
            {
                _btnCount++;

                buttonCtrl.gameObject.SetActive(btn.active);
                buttonCtrl.text = btn.text;
                buttonCtrl.title = btn.title;
                if (btn.mode != Button.Mode.Gems && btn.mode != Button.Mode.GemsAdvanced && btn.mode != Button.Mode.GemsAdvanced2)
                {
                    // Shared handler: it marks an interaction only when an action exists, and it
                    // closes the popup when closeOnAction is set, even with no action.
                    buttonCtrl.onClick.AddListener(() => {
                        if (btn.action != null)
                        {
                            _hasInteracted = true;
                            btn.action();
                        }
                        if (config.closeOnAction)
                        {
                            OnExit();
                        }
                    });
                }
                buttonCtrl.interactable &= btn.interactable;

                if (!String.IsNullOrEmpty(btn.name))
                {
                    buttonCtrl.gameObject.name = btn.name;
                }
            }
        }

        /// <summary>
        /// Stops Update's callbacks first, then removes the window to match how Show registered it:
        /// the popup itself for system popups, the current fullscreen window, or null for plain
        /// popups.
        /// </summary>
        private void OnExit()
        {
            _isClosing = true;


            if (config.isSystem) {
                WindowManager.instance.RemovePopupWindow(this);
            } else if (config.isFullscreen) {
                WindowManager.instance.RemoveCurrentFullScreenWindow();
            } else {
                WindowManager.instance.RemovePopupWindow(null);
            }
        }

        /// <summary>
        /// Tracks whether the popup is currently shifted 180 units up. Repeated select or deselect
        /// events therefore move it at most once in each direction; for example, select, select,
        /// deselect leaves a net shift of 0.
        /// </summary>
        private bool _isUp;

        private void OnSelectInputField()
        {
            if (!_isUp)
            {
                _isUp = true;
                transform.localPosition = transform.localPosition + new Vector3(0, 180, 0);
            }
        }
        private void OnDeselectInputField()
        {
            if (_isUp)
            {
                _isUp = false;
                transform.localPosition = transform.localPosition - new Vector3(0, 180, 0);
            }
        }

        /// <summary>
        /// config.update and config.updateObj fire every frame until OnExit sets _isClosing.
        /// </summary>
        private void Update()
        {
            if (!_isClosing)
            {
                Utils.Fire(config.update);
                Utils.Fire(config.updateObj, this);
            }
        }
    }
}
