/*
 * Holds one inspector-assigned field per popup control type, grouping references to popup
 * instances and prefabs on a single component. It has no behaviour of its own; names mix
 * capitalised type names with lower-case ones ending in Prefab or Popup, and code reading them
 * must use them exactly.
 */
using UnityEngine;

namespace Bellanor
{
    public class PopupsControls : MonoBehaviour
    {
        public OKPopupControl OKPopupControl;
        public OkCancelPopupControl OkCancelPopupControl;
        public ErrorPopupControl ErrorPopupControl;
        public ItemPopupControl ItemPopupControl;
        public RecipeUnlockPopupControl RecipeUnlockPopupControl;
        public ExceptionnalCraftPopupControl ExceptionnalCraftPopupControl;
        public DailyGemsPopupControl DailyGemsPopupControl;
        public PlayerLevelUpPopupControl playerLevelUpPopupControl;
        public AlertPopupControl AlertPopupPrefab;
        public OfferWallPopupControl OfferWallPopupControl;
        public TradeConfirmation tradeConfirmationPrefab;
        public PvpSeasonRewardsControl pvpSeasonRewardsPrefab;
        public PvpSeasonRewardPopupControl pvpSeasonRewardsPopup;
        public PvpHonorChangedControl pvpHonorChangedPrefab;
        public PvPResultPopupControl pvpResultPopupPrefab;
        public CvCDomResultPopupControl cvcDomResultPopupPrefab;
    }
}
