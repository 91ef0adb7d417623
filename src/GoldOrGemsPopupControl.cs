/*
 * Builds a popup that lets the player pay a price in gold or in gems, or cancel, and reports the
 * choice through a callback. Init must be called after cloning: it sets the texts and both prices,
 * enables the gold button only when the user has enough gold, and stores the callback and an
 * optional per-frame action. The gems path first checks CanPayWithGems. With enough gems it opens
 * the embedded confirmation panel, and the callback fires only when that panel returns Confirm.
 * Otherwise it opens the missing-gems popup. Every path that sends a result then closes the popup
 * through WindowManager.
 */
using System;
using UnityEngine;

namespace Bellanor {
public class GoldOrGemsPopupControl : Control {
    public ButtonController cancelButton;
    public ButtonController goldButton;
    public ButtonController gemsButton;
    /// <summary>
    /// Kept so OnGemsClick can compare it with the user's gem balance at click time.
    /// </summary>
    public long gemsAmount;
    public long goldAmount;

    public TMPro.TextMeshProUGUI topText;
    public TMPro.TextMeshProUGUI middleText;

    public enum DialogResult {
        Gold,
        Gems,
        Cancel,
    }

    private Action<DialogResult> callback;
    /// <summary>
    /// Optional action fired every frame by Update until Close starts.
    /// </summary>
    private Action update;
    public ConfirmGemsPurchaseControl confirmControl;

    public MissingGemsControl missingGemsPrefab;
    private MissingGemsControl _missingGemsControl;

    // Use this for initialization
    protected override void Start() {
        base.Start();
        cancelButton.onClick.AddListener(this.OnCancelClick);
        goldButton.onClick.AddListener(this.OnGoldClick);
        gemsButton.onClick.AddListener(this.OnGemsClick);
        Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        cancelButton.onClick.RemoveListener(OnCancelClick);
        goldButton.onClick.RemoveListener(OnGoldClick);
        gemsButton.onClick.RemoveListener(OnGemsClick);
        // Destroying the popup without a click sends no result, because the callback is dropped
        // here.
        callback = null;
    }

    public void Init(string topText, string middleText, long gold, long gems,
        Action<DialogResult> callback, Action update = null) {
        this.topText.text = topText;
        this.middleText.text = middleText;
        goldButton.text = Utils.abreviateNumber(gold, 1);
        goldButton.buttonText.ForceMeshUpdate();
        // Example: a price of 500 gold with 300 in the user's balance disables the gold button, so
        // OnGoldClick cannot fire.
        goldButton.interactable = Game.instance.user.Gold.value >= gold;
        gemsAmount = gems;
        goldAmount = gold;
        gemsButton.text = Utils.abreviateNumber(gems, 1);
        gemsButton.buttonText.ForceMeshUpdate();
        this.callback = callback;
        this.update = update;
    }

    private void OnGoldClick() {
        if (callback != null) {
            callback(DialogResult.Gold);
        }
        Close();
    }

    private void OnGemsClick() {
        if (!Game.instance.user.CanPayWithGems()) {
            return;
        }
        // The balance is checked again at click time, not only in Init, so gems spent meanwhile
        // send the player to the missing-gems popup instead.
        if (Game.instance.user.Gems >= gemsAmount) {
            confirmControl.gameObject.SetActive(true);
            // Only Confirm sends Gems and closes. Any other result leaves this popup open so the
            // player can choose again.
            confirmControl.Init(result => {
                if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm) {
                    if (callback != null) {
                        callback(DialogResult.Gems);
                    }
                    Close();
                }
            });
        } else {
            // The missing-gems popup is opened on top, and this popup stays open without sending
            // any result.
            _missingGemsControl = Clone(missingGemsPrefab);
            WindowManager.instance.SetPopupWindow(_missingGemsControl, true);
        }
    }

    private void OnCancelClick() {
        if (callback != null) {
            callback(DialogResult.Cancel);
        }
        Close();
    }

    /// <summary>
    /// Set by Close so the per-frame action stops while the popup is being removed.
    /// </summary>
    private bool _isClosing;

    void Update() {
        if (!_isClosing) {
            Utils.Fire(update);
        }
    }

    void Close() {
        _isClosing = true;
        WindowManager.instance.RemovePopupWindow();
    }
}
}
