/*
 * Fills one leaderboard row from a ContributeItem. On each update, the emblem image is loaded by
 * the item's inventory uid and the fallback city-name text is cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
  public class CvcLeaderboardsListItemControl : SelectableObjectControl
  {
    [SerializeField]
    private ImageLoader emblemImage;
    [SerializeField]
    private TextMeshProUGUI cityName;
    [SerializeField]
    private Text cityNameAsianFallback;
    [SerializeField]
    private TextMeshProUGUI dpObtained;
    [SerializeField]
    private TextMeshProUGUI rank;

    private ContributeItem item
    {
      // Null when data holds any other type.
      get { return data as ContributeItem; }
    }

    /// <summary>
    /// Both overrides only forward to the base class.
    /// </summary>
    protected override void Initialize()
    {
      base.Initialize();
    }

    protected override void Shutdown()
    {
      base.Shutdown();
    }

    protected override void OnUpdateUI()
    {
      if (data != null)
      {
        emblemImage.LoadAsync(item.iip.Uid);

        cityNameAsianFallback.text = string.Empty;
      }
    }

    public class ContributeItem
    {
      public InventoryItemProxy iip;
    }
  }
}
