/*
 * An energy refill dialog that charges the user's current RefillEnergyCost in gems. The gems
 * button first checks the balance: if it is short, a missing-gems popup opens; otherwise the
 * embedded ConfirmGemsPurchaseControl is shown. On its Confirm, analytics events are logged,
 * Refill is reported and this dialog closes. The cancel button reports Cancel and closes. Start
 * increments refCount and OnDestroy decrements it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class EnergyRefillControl : ObjectControl
    {
        public enum DialogResult
        {
            Refill,
            Cancel
        }

        public TextMeshProUGUI titleText;
        public TextMeshProUGUI bodyText;
        public ButtonController cancelButton;
        public ButtonController gemsButton;
        public ConfirmGemsPurchaseControl confirmControl;
        public MissingGemsControl missingGemsPrefab;
        private MissingGemsControl missingGemsControl;

        public Action<DialogResult> callback { get; set; }
        /// <summary>
        /// GemsCost is read from the user on every access, so the label and the balance check
        /// follow any change in the cost.
        /// </summary>
        public long GemsCost { get { return Game.instance.user.RefillEnergyCost; } }

        /// <summary>
        /// Static, so it is shared by all instances: it counts the dialogs that have started and
        /// are not yet destroyed.
        /// </summary>
        public static int refCount = 0;
        protected override void Start()
        {
            base.Start();

            cancelButton.onClick.AddListener(OnCancelClick);
            gemsButton.onClick.AddListener(OnGemsClick);

            titleText.text = Game.instance.text.GetText("refill_energy_title", true);
            bodyText.text = Game.instance.text.GetText("refill_energy", true);

            refCount++;
            Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen, null, eSoundId.eInvalidSoundId, 1f, 1f);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            cancelButton.onClick.RemoveListener(OnCancelClick);
            gemsButton.onClick.RemoveListener(OnGemsClick);
            callback = null;
            refCount--;
        }

        protected override void OnUpdateUI()
        {
        }

        /// <summary>
        /// Refreshes the price label every frame, because GemsCost can change while the dialog is
        /// open.
        /// </summary>
        void Update()
        {
            gemsButton.buttonText.text = Utils.FormatNumber(GemsCost, ',');
        }

        void OnCancelClick()
        {
            if (callback != null)
            {
                callback(DialogResult.Cancel);
            }

            Close();
        }

        void OnGemsClick()
        {
            if (callback != null)
            {
                // If Gems is 40 and GemsCost is 50, the missing-gems popup opens; at 50 and 50 the
                // purchase confirm is shown.
                if (Game.instance.user.Gems < GemsCost)
                {
                    Analytics.LogEvent(string.Format("Gems:ConfirmFlow:MissingGemsPopup:ShopLevelUp"));

                    missingGemsControl = Clone(missingGemsPrefab);
                    WindowManager.instance.SetPopupWindow(missingGemsControl, true, false);
                }
                else
                {
                    confirmControl.gameObject.SetActive(true);

                    // Only Confirm is handled; a Cancel from the confirm control leaves this
                    // refill dialog open.
                    confirmControl.Init((ConfirmGemsPurchaseControl.DialogResult result) => {
                        if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
                        {
                            // callback is checked again because OnDestroy clears it, and it may
                            // have been cleared between opening the confirm and confirming; in
                            // that case the refusal is logged and no refill is reported.
                            if (callback != null)
                            {
                                Analytics.LogEvent("Gems:Purchase:RefillHearts:{0}", (float)GemsCost);
                                Analytics.LogEvent(string.Format("Gems:ConfirmFlow:ConfirmPopup:Confirmed:RefillHearths:{0}", GemsCost));
                                callback(DialogResult.Refill);
                            }
                            else
                            {
                                Analytics.LogEvent(string.Format("Gems:ConfirmFlow:ConfirmPopup:Refused:RefillHearts:{0}", GemsCost));
                            }

                            Close();
                        }
                    });
                }
            }
            else
            {
                // With no callback set, the gems button simply closes the dialog.
                Close();
            }
        }

        public void Close()
        {
            WindowManager.instance.RemovePopupWindow();
        }
    }
} //namespace
