/*
 * Drives the options panel shown for a selected game module. The panel shows the module's level,
 * name and speciality figures, and gives move, flip, upgrade, store, refill and cancel buttons.
 * Assigning data unhooks the previous module's resource and bin change events and hooks the new
 * module's, so later resource changes redraw the panel. OnUpdateUI first resets every shared
 * widget, then lets the speciality switch and finally the module state hide or restyle parts of
 * it. Update refreshes the bin timer, progress slider and rate text each frame while the slider is
 * visible.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;

namespace Bellanor
{
    public class ModuleOptionsControl : ObjectControl
    {
        public TextMeshProUGUI levelTxt;
        public TextMeshProUGUI nameTxt;
        public TextMeshProUGUI disciplineTxt;
        public TextMeshProUGUI separationTxt;
        public TextMeshProUGUI capacityTxt;
        public TextMeshProUGUI refillGemsTxt;
        public Image iconImg;
        public ButtonController moveBtn;
        public ButtonController flipBtn;
        public ButtonController refillBtn;
        public ButtonController upgradeBtn;
        public ButtonController storeBtn;
        public ButtonController exitBtn;
        public Slider binProgressSld;
        public TextMeshProUGUI resTimerTxt;
        public TextMeshProUGUI resRateTxt;

        public Material boostedFont;
        public Material unboostedFont;
        public Material redFont;

        public ConfirmGemsPurchaseControl confirmGemsPrefab;
        public MissingGemsControl missingGemsPrefab;
        public ConfirmPopupControl limboPrefab;

        /// <summary>
        /// Resource looked up from the user by the module's specialityUid; set only while a
        /// Resource-speciality module is assigned.
        /// </summary>
        private Resource _resource;
        /// <summary>
        /// The resource's bin whose Id equals the module's Id; both this and _resource raise
        /// OnResourceChange.
        /// </summary>
        private Bin _bin;

        public GameModule gameModule
        {
            get
            {
                return data as GameModule;
            }
        }
        /// <summary>
        /// The setter must detach from the old module before base.data is replaced, because the old
        /// module can only be reached through base.data.
        /// </summary>
        public override object data
        {
            get
            {
                return base.data;
            }
            set
            {
                // Only Resource modules ever subscribed, so only they need unsubscribing; both
                // fields are cleared so Update and OnUpdateUI stop using stale objects.
                if (base.data != null)
                {
                    if ((base.data as GameModule).module.speciality.speciality == ModuleSpecialityData.Speciality.Resource)
                    {
                        if (_bin != null)
                        {
                            _bin.callbackContext.onChanges -= OnResourceChange;
                            _bin = null;
                        }

                        if (_resource != null)
                        {
                            _resource.callbackContext.onChanges -= OnResourceChange;
                            _resource = null;
                        }
                    }
                }

                if (value != null)
                {
                    if ((value as GameModule).module.speciality.speciality == ModuleSpecialityData.Speciality.Resource)
                    {
                        // _resource can stay null if the user has no resource with this uid; the
                        // bin lookup below then also yields null through the ?. operator.
                        _resource = Game.instance.user.FindResourceByUid((value as GameModule).module.speciality.specialityUid);

                        if (_resource != null)
                        {
                            _resource.callbackContext.onChanges += OnResourceChange;
                        }

                        // SingleOrDefault gives null when no bin carries this module's Id, and
                        // throws if more than one does.
                        _bin = _resource?.Bins.SingleOrDefault(x => x.Id == (value as GameModule).module.Id);

                        if (_bin != null)
                        {
                            _bin.callbackContext.onChanges += OnResourceChange;
                        }
                    }
                }

                base.data = value;
            }
        }

        protected override void Start()
        {
            base.Start();

            moveBtn.text = Game.instance.text.GetText("move");
            moveBtn.onClick.AddListener(OnMove);

            flipBtn.text = Game.instance.text.GetText("flip");
            flipBtn.onClick.AddListener(OnFlip);

            upgradeBtn.text = Game.instance.text.GetText("upgrade");
            upgradeBtn.onClick.AddListener(OnUpgrade);

            storeBtn.text = Game.instance.text.GetText("store");
            storeBtn.onClick.AddListener(OnStore);

            exitBtn.text = Game.instance.text.GetText("cancel");
            exitBtn.onClick.AddListener(OnExit);

            refillBtn.text = Game.instance.text.GetText("refill");
            refillBtn.onClick.AddListener(OnRefill);

            // Modifier values feed the discipline amounts, capacities and resource rates, so any
            // modifier change triggers a redraw.
            Game.instance.user.Modifier.onChange += onModifierChange;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            moveBtn.onClick.RemoveListener(OnMove);
            flipBtn.onClick.RemoveListener(OnFlip);
            upgradeBtn.onClick.RemoveListener(OnUpgrade);
            storeBtn.onClick.RemoveListener(OnStore);
            exitBtn.onClick.RemoveListener(OnExit);
            refillBtn.onClick.RemoveListener(OnRefill);
            // Assigning null runs the data setter, which removes the resource and bin handlers
            // added for the current module.
            data = null;
            Game.instance.user.Modifier.onChange -= onModifierChange;
        }

        /// <summary>
        /// Each call starts from a full default layout so that widgets hidden for one speciality or
        /// state do not stay hidden after the panel switches to another module.
        /// </summary>
        protected override void OnUpdateUI()
        {
            if (gameModule != null)
            {
                levelTxt.text = string.Format("{0} {1}", Game.instance.text.GetText("level").FormatTitle(), gameModule.module.Level);
                nameTxt.text = gameModule.module.Data.name;

                levelTxt.gameObject.SetActive(true);
                flipBtn.gameObject.SetActive(true);
                // Upgrade and store start out governed by user-wide permissions; later cases and
                // states may hide them again.
                upgradeBtn.gameObject.SetActive(Game.instance.user.CanUpgradeModule());
                storeBtn.gameObject.SetActive(Game.instance.user.CanPutModuleInLimbo());
                iconImg.gameObject.SetActive(true);

                disciplineTxt.gameObject.SetActive(true);
                separationTxt.gameObject.SetActive(true);
                capacityTxt.gameObject.SetActive(true);

                disciplineTxt.fontSharedMaterial = unboostedFont;
                separationTxt.fontSharedMaterial = unboostedFont;
                capacityTxt.fontSharedMaterial = unboostedFont;

                // hide all resource related controls
                binProgressSld.gameObject.SetActive(false);
                refillBtn.gameObject.SetActive(false);

                // Each case picks the icon and fills the amount, separator and capacity texts;
                // cases that use only the capacity text hide the other two.
                switch (gameModule.module.speciality.speciality)
                {
                    case ModuleSpecialityData.Speciality.Discipline:
                        iconImg.sprite = Game.instance.assets.GetTexture(gameModule.module.speciality.specialityUid);

                        // Modifier.value holds the current amount under the speciality uid and the
                        // cap under the same uid with "_capacity" appended.
                        if (Game.instance.user.Modifier.value.ContainsKey(gameModule.module.speciality.specialityUid))
                        {
                            long moduleAmount = (long)Game.instance.user.Modifier.value[gameModule.module.speciality.specialityUid];
                            long moduleCapacity = (long)Game.instance.user.Modifier.value[gameModule.module.speciality.specialityUid + "_capacity"];
                            disciplineTxt.text = moduleAmount.ToString();

                            // The "mastery" discipline shows only its amount, with no separator or
                            // cap.
                            if (gameModule.module.speciality.specialityUid != "mastery")
                            {
                                separationTxt.text = "/";
                                capacityTxt.text = moduleCapacity.ToString();
                            }
                            else
                            {
                                separationTxt.gameObject.SetActive(false);
                                capacityTxt.gameObject.SetActive(false);
                            }

                            if (gameModule.module.IsBoosted)
                            {
                                disciplineTxt.fontSharedMaterial = boostedFont;
                                separationTxt.fontSharedMaterial = boostedFont;
                                capacityTxt.fontSharedMaterial = boostedFont;
                            }
                            else
                            {
                                disciplineTxt.fontSharedMaterial = unboostedFont;
                                separationTxt.fontSharedMaterial = unboostedFont;
                                capacityTxt.fontSharedMaterial = unboostedFont;
                            }

                            // Checked after the boost styling so an overflow always shows red.
                            // Example: amount 12 with capacity 10 turns the amount red whether
                            // boosted or not.
                            if (moduleAmount > moduleCapacity)
                            {
                                disciplineTxt.fontSharedMaterial = redFont;
                            }
                        }

                        break;
                    case ModuleSpecialityData.Speciality.EnergyBonus:
                        iconImg.sprite = Game.instance.assets.GetTexture("icon_energy");

                        disciplineTxt.gameObject.SetActive(false);
                        separationTxt.text = "+";
                        capacityTxt.text = gameModule.module.Data.energyBonus.ToString();
                        break;

                    case ModuleSpecialityData.Speciality.Appeal:
                        levelTxt.gameObject.SetActive(false);
                        upgradeBtn.gameObject.SetActive(false);
                        iconImg.gameObject.SetActive(false);
                        disciplineTxt.gameObject.SetActive(false);
                        separationTxt.gameObject.SetActive(false);
                        capacityTxt.gameObject.SetActive(false);
                        break;

                    case ModuleSpecialityData.Speciality.Resource:
                        iconImg.sprite = Game.instance.assets.GetTexture(gameModule.module.speciality.specialityUid);

                        // The progress slider appears only while the bin is below the module's
                        // capacity. For example, quantity 40 with capacity 50 shows it, and
                        // quantity 50 hides it.
                        binProgressSld.gameObject.SetActive(_bin != null
                            && _bin.Quantity < gameModule.module.Data.capacity);

                        if (_resource != null
                            && _bin != null)
                        {
                            // Refill means topping the resource up to its storage limit. For
                            // example, Storage 500 with Stored 320 gives 180 units, priced in gems
                            // by GemCost.
                            var refillAmount = _resource.Storage - _resource.Stored;
                            refillGemsTxt.text = _resource.GemCost(refillAmount).FormatNumber();

                            // The button stays hidden when storage is already full or when the
                            // stored amount is above the limit.
                            refillBtn.gameObject.SetActive(refillAmount > 0);

                            disciplineTxt.text = _bin.Quantity.ToString();
                            separationTxt.text = "/";
                            capacityTxt.text = gameModule.module.Data.capacity.ToString();

                            // A bin holding more than the module's capacity shows its quantity in
                            // red.
                            if (_bin.Quantity > gameModule.module.Data.capacity)
                            {
                                disciplineTxt.fontSharedMaterial = redFont;
                            }

                        }
                        break;

                    case ModuleSpecialityData.Speciality.Storage:
                        iconImg.sprite = Game.instance.assets.GetTexture("icon_chest");

                        disciplineTxt.gameObject.SetActive(false);
                        separationTxt.gameObject.SetActive(false);
                        capacityTxt.text = gameModule.module.Data.storage.ToString();
                        break;

                    case ModuleSpecialityData.Speciality.EnergyCapacity:
                        // Energy capacity modules cannot be stored, so the store button is hidden
                        // after the generic permission check.
                        storeBtn.gameObject.SetActive(false);

                        iconImg.sprite = Game.instance.assets.GetTexture("icon_energy");

                        disciplineTxt.gameObject.SetActive(false);
                        separationTxt.gameObject.SetActive(false);
                        capacityTxt.text = gameModule.module.Data.energyCapacity.ToString();
                        break;

                    case ModuleSpecialityData.Speciality.Fusion:
                        iconImg.sprite = Game.instance.assets.GetTexture("icon_fusion");

                        disciplineTxt.gameObject.SetActive(false);
                        separationTxt.gameObject.SetActive(false);
                        capacityTxt.text = gameModule.module.Data.fusionMax.ToString();
                        break;

                }

                // State checks run after the switch so they override anything a speciality case
                // turned on.
                if (gameModule.state == GameModule.State.Preview)
                {
                    levelTxt.gameObject.SetActive(false);
                    upgradeBtn.gameObject.SetActive(false);
                    storeBtn.gameObject.SetActive(false);
                    binProgressSld.gameObject.SetActive(false);
                }

                if (gameModule.state == GameModule.State.NewLimbo)
                {
                    upgradeBtn.gameObject.SetActive(false);
                    storeBtn.gameObject.SetActive(false);
                    binProgressSld.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Runs every frame, but does work only while the bin slider is visible, which OnUpdateUI
        /// allows only for Resource modules with a bin below capacity.
        /// </summary>
        private void Update()
        {
            if (binProgressSld.gameObject.activeInHierarchy)
            {
                // update timer and progress
                if (_resource != null)
                {
                    // The hourly rate is read from the modifier table under the speciality uid
                    // with "_rate" appended.
                    var rateKey = gameModule.module.speciality.specialityUid + "_rate";
                    resRateTxt.text = ((long)Game.instance.user.Modifier.value[rateKey]).FormatNumber() + Game.instance.text.GetText("boost_per_hour");

                    if (_resource.IsBoosted)
                    {
                        resRateTxt.fontSharedMaterial = boostedFont;
                    }
                    else
                    {
                        resRateTxt.fontSharedMaterial = unboostedFont;
                    }
                }

                if (_bin != null)
                {
                    var ts = _bin.LocalNextAt.Get() - DateTime.Now;
                    var ms = ts.TotalMilliseconds;
                    // End.value - Begin.value is used as the bin's cycle length in milliseconds.
                    // Example: a 3,600,000 ms cycle with 900,000 ms remaining gives 1 - 0.25 =
                    // 0.75.
                    var progress = 1d - ms / (_bin.End.value - _bin.Begin.value);

                    binProgressSld.value = (float)progress;

                    // Only the timer text is clamped, so the display reads zero once the next time
                    // has passed.
                    if (ms <= 0)
                    {
                        ts = new TimeSpan();
                    }

                    resTimerTxt.text = ts.FormatTimeSpan();
                }
            }
        }

        /// <summary>
        /// Toggles moving: a second press returns the module to Still. isClickMove is set only when
        /// entering Move mode.
        /// </summary>
        public void OnMove()
        {
            if (gameModule.moveMode == GameModule.MoveMode.Move)
            {
                gameModule.moveMode = GameModule.MoveMode.Still;
            }
            else
            {
                gameModule.moveMode = GameModule.MoveMode.Move;
                gameModule.isClickMove = true;
            }
        }

        public void OnFlip()
        {
            gameModule.OnFlipClick();
        }

        public void OnUpgrade()
        {
            // Upgrading goes through the module detail view rather than happening directly here.
            ViewDetail viewDetail = Game.instance.views.ViewCreate<ViewDetail>();
            viewDetail.module = gameModule.module;
            viewDetail.ViewShow();
        }

        /// <summary>
        /// Does nothing when there is no resource. Otherwise it asks for confirmation when the user
        /// has enough gems, and shows the missing-gems popup when they do not.
        /// </summary>
        public void OnRefill()
        {
            if (_resource != null)
            {
                // Recomputed at click time in the same way OnUpdateUI computes it, so the amount
                // and price sent match what the user agrees to.
                long refillAmount = _resource.Storage - _resource.Stored;
                var refillGems = _resource.GemCost(refillAmount);

                if (Game.instance.user.Gems >= refillGems)
                {
                    var confirmRefillWindow = Control.Clone(confirmGemsPrefab, false);

                    confirmRefillWindow.Init((ConfirmGemsPurchaseControl.DialogResult result) =>
                    {
                        // On confirmation the button is hidden at once, and the server gets the
                        // amount and the expected gem cost captured when the dialog opened.
                        if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
                        {
                            refillBtn.gameObject.SetActive(false);
                            Game.instance.ServerSend("command", "RefillResource", "resource", _resource.Uid, "amount", refillAmount, "gemsPrediction", refillGems);
                        }
                    });

                    WindowManager.instance.SetPopupWindow(confirmRefillWindow, true, true);
                }
                else
                {
                    var missingGemsWindow = Control.Clone(missingGemsPrefab, false);
                    WindowManager.instance.SetPopupWindow(missingGemsWindow, true, true);
                }
            }
        }

        public void OnStore()
        {
            var confirmWindow = Control.Clone(limboPrefab, false);
            var labelMessage = Game.instance.text.GetText("place_module_in_limbo_confirmation1") + "\n" +
                string.Format(Game.instance.text.GetText("place_module_in_limbo_confirmation2"), gameModule.module.Data.name);
            var labelOk = Game.instance.text.GetText("place_module_in_limbo");
            var labelTop = Game.instance.text.GetText("place_module_in_limbo_top");
            // Captured locally so that confirming acts on the module shown when the dialog opened,
            // even if the panel's data changes before the user answers.
            var gm = gameModule;

            confirmWindow.Init(labelTop, labelMessage, labelOk, (ConfirmPopupControl.DialogResult result) =>
              {
                  if (result == ConfirmPopupControl.DialogResult.Confirm)
                  {
                      gm.OnLimboClick();
                      Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericItemRelease);
                  }
              });

            WindowManager.instance.SetPopupWindow(confirmWindow, false, false);
        }

        public void OnExit()
        {
            // The recall sound plays only when a module in Normal state is deselected, not for
            // preview or limbo modules or when nothing is assigned.
            bool playRecallSound = gameModule != null && gameModule.state == GameModule.State.Normal;
            GameModule.UnselectCurrent(playRecallSound);
        }

        private void onModifierChange(object sender, CallbackArg e)
        {
            UpdateUI();
        }

        private void OnResourceChange(object sender, CallbackArgs e)
        {
            UpdateUI();
        }
    }
}
