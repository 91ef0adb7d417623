/*
 * Drives a panel for investing gold or gems into a city building. SetCvcInfo supplies the CvcInfo
 * whose costs and invested totals fill the labels, and refreshes happen on enable and on every
 * change to the city's cvc list. Start subscribes to the user's gold, gems and cvc change events,
 * and OnDestroy removes the same handlers. Each invest button sends a CvcInvestment command
 * through one shared ServerCommand, with a per-currency flag and a disabled button blocking repeat
 * sends until the response handler clears them. Gems go through a confirmation dialog first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
  public class CvcInvest : Control
  {
    public ButtonController investGemsButton;
    public ButtonController investGoldButton;
    public TextMeshProUGUI dpGainedByGold;
    public TextMeshProUGUI dpGainedByGems;
    public TextMeshProUGUI gold;
    public TextMeshProUGUI gems;
    public TextMeshProUGUI goldInvested;
    public TextMeshProUGUI gemsInvested;
    public TextMeshProUGUI goldInvestedByCity;
    public TextMeshProUGUI gemsInvestedByCity;
    public ImageLoader buildingImage;
    public TextMeshProUGUI buildingName;

    private CvcInfo _cvcInfo;
    /// <summary>
    /// Shared by gold and gems requests. Each response handler detaches itself from
    /// onServerResponseEvent when it runs.
    /// </summary>
    private ServerCommand _command = new ServerCommand();

    private Tweener _goldTweener;
    private Tweener _gemsTweener;

    public ImageLoader cityGoldEmblem;
    public ImageLoader cityGemsEmblem;

    public Button buttonGems;
    public ConfirmGemsPurchaseControl confirmGemsControl;

    /// <summary>
    /// Set when a request is sent and cleared only by its response handler, so clicks during a
    /// pending request are ignored.
    /// </summary>
    private bool isGemsInvestRequestSent = false;
    private bool isGoldInvestRequestSent = false;

    private void Start()
    {
      investGoldButton.onClick.AddListener( OnGoldInvestButton );
      investGemsButton.onClick.AddListener( OnGemsInvestButton );
      buttonGems.onClick.AddListener(OnButtonGems);

      Game.instance.user.Gold.onChange += OnGoldChange;
      Game.instance.user.Gems.onChange += OnGemsChange;
      Game.instance.user.City.cvc.onChange += OnCvcChange;

      // Animates the gold label. Values of one billion or more are abbreviated, and smaller ones
      // are rounded and grouped with ','.
      _goldTweener = new TextTweener(gold, Game.instance.user.Gold.value, null,
        (double value) => 
        {
          if(value >= 1000000000)
            return Utils.abreviateNumber(value);
          return Utils.FormatNumber(Utils.RealRound(value), ',');
        });

      _gemsTweener = new TextTweener(gems, Game.instance.user.Gems.value);

      // The handlers ignore their arguments, so passing null here just pushes the current balances
      // into the tweeners.
      OnGemsChange(null, null);
      OnGoldChange(null, null);

      // The emblem index is shown one-based and zero-padded to two digits, so emblem 0 loads
      // clan_emblem_01.
      cityGoldEmblem.LoadAsync(string.Format("clan_emblem_{0:D2}", Game.instance.currentCity.emblem + 1));
      cityGemsEmblem.LoadAsync(string.Format("clan_emblem_{0:D2}", Game.instance.currentCity.emblem + 1));

      confirmGemsControl.gameObject.SetActive(false);
    }

    private void OnCvcChange(object sender, CallbackArg e)
    {
      // Disabled panels skip the refresh, and OnEnable repaints them when they are shown again.
      if (enabled)
      {
        UpdateUI();
      }
    }

    public void SetCvcInfo(CvcInfo cvcInfo)
    {
      _cvcInfo = cvcInfo;
      buildingName.text = Utils.FormatTitle(Game.instance.text.GetText(_cvcInfo.cvcData.uid), false);
      buildingImage.LoadAsync(_cvcInfo.cvcData.uid);

      UpdateUI();
    }

    private void OnEnable()
    {
      UpdateUI();
    }

    private void UpdateUI()
    {
      // There is nothing to show before SetCvcInfo, and hidden panels wait for OnEnable.
      if (_cvcInfo == null || enabled == false)
      {
        return;
      }

      if (_cvcInfo.isEnded)
      {
        investGemsButton.interactable = false;
        investGoldButton.interactable = false;
      }

      // Buttons show the price of the next click, which repeats the last table price once the
      // table is used up.
      investGemsButton.buttonText.text = Utils.abreviateNumber(_cvcInfo.gemsInvestCost);
      investGoldButton.buttonText.text = Utils.abreviateNumber(_cvcInfo.goldInvestCost);
      dpGainedByGold.text = Game.instance.data.cvcConstants.cvcInvestPointsGold.ToString();
      dpGainedByGems.text = Game.instance.data.cvcConstants.cvcInvestPointsGems.ToString();

      goldInvested.text = Utils.abreviateNumber(_cvcInfo.goldInvested);
      gemsInvested.text = Utils.abreviateNumber(_cvcInfo.gemsInvested);
      goldInvestedByCity.text = Utils.abreviateNumber(_cvcInfo.goldInvestedByCity);
      gemsInvestedByCity.text = Utils.abreviateNumber(_cvcInfo.gemsInvestedByCity);
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();

      investGoldButton.onClick.RemoveListener( OnGoldInvestButton );
      investGemsButton.onClick.RemoveListener( OnGemsInvestButton );
      buttonGems.onClick.RemoveListener(OnButtonGems);

      Game.instance.user.Gold.onChange -= OnGoldChange;
      Game.instance.user.Gems.onChange -= OnGemsChange;
      Game.instance.user.City.cvc.onChange -= OnCvcChange;
    }

    private void OnGoldInvestButton()
    {
      if (isGoldInvestRequestSent)
      {
        return;
      }

      // Affordability is checked locally against the next click's cost, and the command is sent
      // only when it passes.
      if((long)Game.instance.user.Gold >= _cvcInfo.goldInvestCost)
      {
        // The flag and the button lock are set before sending, so a second click is rejected until
        // the response handler runs.
        _command.onServerResponseEvent += OnCvcInvestmentGoldResponse;
        investGoldButton.interactable = false;
        isGoldInvestRequestSent = true;
        _command.Send("command", "CvcInvestment", "useGems", false, "uid", _cvcInfo.cvcData.uid);
      }
      else
      {
        Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("cvc_warning_missing_gold"), InfoPanel.MessageType.Error);
      }
    }

    private void OnCvcInvestmentGemsResponse()
    {
      // Unlocks regardless of what the response holds; this handler reads nothing from it.
      isGemsInvestRequestSent = false;
      investGemsButton.interactable = true;
      _command.onServerResponseEvent -= OnCvcInvestmentGemsResponse;
    }

    private void OnCvcInvestmentGoldResponse()
    {
      isGoldInvestRequestSent = false;
      investGoldButton.interactable = true;
      _command.onServerResponseEvent -= OnCvcInvestmentGoldResponse;
    }

    private void OnGemsInvestButton()
    {
      if (isGemsInvestRequestSent)
      {
        return;
      }

      if((long)Game.instance.user.Gems >= _cvcInfo.gemsInvestCost)
      {
        confirmGemsControl.gameObject.SetActive(true);
        // The request is sent only on Confirm. The lock flag is set inside the callback, so it
        // stays clear while the dialog is open.
        confirmGemsControl.Init((ConfirmGemsPurchaseControl.DialogResult result) => {
          if(result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
          {
            _command.onServerResponseEvent += OnCvcInvestmentGemsResponse;
            isGemsInvestRequestSent = true;
            investGemsButton.interactable = false;
            _command.Send("command", "CvcInvestment", "useGems", true, "uid", _cvcInfo.cvcData.uid);
          }
        });
        
      }
      else
      {
        PopupUtils.MissingGemsShow();
      }
    }

    private void OnButtonGems()
    {
      // The first-gems popup needs all three conditions: first gems not yet had, no firstGems
      // promotion left, and ShowTutorialGemPackage off. Otherwise the packages view opens.
      if (Game.instance.user.firstGems == false && Game.instance.user.Promotions.firstGems <= 0 && !Game.instance.user.ShowTutorialGemPackage)
      {
         PopupUtils.FirstGemsPopup();
      }
      else
      {
        // Opening is skipped when a packages view already exists, so no second view or sound is
        // created.
        if(Game.instance.views.GetView<ViewGemPackages>() == null)
        {
          var viewGemPackages = Game.instance.views.ViewCreate<ViewGemPackages>();
          viewGemPackages.ViewShow();

          Game.instance.soundManager.PlaySound( eSoundId.eSFX_CardListOpen );
        }
      }
    }

    private void OnGoldChange( object sender, CallbackArg arg )
    {
      _goldTweener.TweenTo(Game.instance.user.Gold.value);
    }

    private void OnGemsChange( object sender, CallbackArg arg )
    {
      _gemsTweener.TweenTo(Game.instance.user.Gems.value);
    }
  }
}
