/*
 * Drives an inn character offering free gems. Enabling hides her and, if the user's offer wall is
 * enabled, asks the ad networks manager whether free offers exist; the answer sets _offerAvailable
 * and her visibility. Clicking the gem bubble while an offer is available opens the offer wall
 * popup. Its onFree callback shows the offers, and when they finish they are requested again, so
 * the cycle repeats.
 */
using UnityEngine;
using System.Collections;
using Bellanor;

namespace Bellanor
{
public class InnLady : InputBehaviour {

    #region Public Members
    public GameObject crytallBall;
    public GameObject crytallBallCover;
    public GameObject lady;
    public Animation anims;
    public AnimationClip ladyPopIn;
    public AiBubble gemBubble;
    public SpriteRendererLoader gemImage;
    public TMPro.TextMeshPro gemBubbleText;
    #endregion

    #region Private members
    bool _canPlayVideo;
    bool _offerAvailable;
    #endregion

    #region MonoBehaviour implementation

    protected override void Start()
    {
        base.Start();
        gemImage.LoadAsync("icon_gem");
        gemBubble.OnClick += OnClick;
    }

    void OnEnable()
    {
        ShowLady(false);
        if (Game.instance.user.OfferWallEnabled)
            Game.instance.adNetworksManager.RequestFreeOffers(OnCanShowOffers);
        
        gemBubbleText.text = Game.instance.text.GetText("free", true, true, false);
    }

    void OnDestroy()
    {
        gemBubble.OnClick -= OnClick;
        // When Game.instance is null the callback reset is skipped.
        if (Game.instance != null)
            Game.instance.adNetworksManager.ResetCallbacks();
    }
    #endregion
    
    #region FUNCTIONS

    private void OnCanShowVideo(bool canShow)
    {
        _canPlayVideo = canShow;
        ShowLady(canShow);
    }

    private void OnClick()
    {
        if (_offerAvailable)
        {
            OfferWallPopupControl popup = OfferWallPopupControl.Clone<OfferWallPopupControl>(WindowManager.instance.PopupsControls.OfferWallPopupControl, false);
            popup.onFree = OnShowFreeOffer;
            WindowManager.instance.SetFullScreenWindow(popup, false, false);
        }
    }

    public void OnShowFreeOffer()
    {
        // Cleared before the offers are shown so another click cannot reopen the popup while they
        // run; only a later OnCanShowOffers result sets it again.
        _offerAvailable = false;
        ShowLady(false);
        Game.instance.adNetworksManager.ShowFreeOffers(OnShowFreeOfferFinished);
    }

    private void OnShowFreeOfferFinished()
    {
        Game.instance.adNetworksManager.RequestFreeOffers(OnCanShowOffers);
    }

    private void OnCanShowOffers(bool canShowOffers)
    {
        _offerAvailable = canShowOffers;
        ShowLady(canShowOffers);
    }

    /// <summary>
    /// Pairs with OnVideoFinished: the disconnectMode increment here is undone by the decrement
    /// there, and UnLock releases the 0.8 second input block.
    /// </summary>
    private void OnGetFreeGems()
    {
        gemBubble.ScaleOut();
        WindowManager.instance.systemInputBlocker.BlockAll(0.8f);
        _canPlayVideo = false;
        ShowLady(false);
        Game.instance.disconnectMode++;
    }
    #endregion

    #region COROUTINE

    IEnumerator HackFadeInLady()
    {
        yield return new WaitForSeconds(2.0f);
        ShowLady(true);
    }

    /// <summary>
    /// Hides her after 5 seconds, then HackFadeInLady shows her 2 seconds later, so she reappears 7
    /// seconds after the start.
    /// </summary>
    IEnumerator HackFadeOutLady()
    {
        yield return new WaitForSeconds(5.0f);
        ShowLady(false);
        StartCoroutine(HackFadeInLady());
    }

    #endregion

    #region BUTTON METHODS

    bool IsAvailable() { return _canPlayVideo; }

    void OnVideoFinished()
    {
        WindowManager.instance.systemInputBlocker.UnLock();
        Game.instance.disconnectMode--;
    }
    #endregion

    #region UTIL

    void ShowLady(bool visible)
    {
        // When BellanorNative.isAmazon is set, every call takes the hide branch.
        if (BellanorNative.isAmazon)
            visible = false;

        if (visible)
        {
            // An already active lady returns early, so the pop-in animation and bubble are not
            // replayed.
            if (lady.activeSelf)
                return;
            anims.Play(ladyPopIn.name);
            gemBubble.PopIn();
        }
        else
        {
            // Hiding covers the crystal ball and deactivates the lady, the bubble's parent and the
            // ball itself.
            crytallBallCover.SetActive(true);
            lady.SetActive(false);
            gemBubble.transform.parent.gameObject.SetActive(false);
            crytallBall.SetActive(false);
        }
    }

    #endregion
}
}
