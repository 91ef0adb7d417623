/*
 * Fills a shop card from its GemPackageData, showing an image loaded by uid, the gem amount, a
 * localized name and a USD price. Clicking the card's button marks it selected. For the "offer0"
 * package, Update rewrites a countdown every frame until the user's daily-gems completion time has
 * passed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

namespace Bellanor
{
    public class GemPackageCardControl : CardControl
    {
        public ImageLoader packageImage;
        public Image background;
        public TextMeshProUGUI packageAmount;
        public TextMeshProUGUI packageName;
        public TextMeshProUGUI packagePrice;
        public TextMeshProUGUI fountainTimeRemaining;

        GemPackageData gemPackageData { get { return data as GemPackageData; } }

        protected override void Initialize()
        {
            base.Initialize();
            selectionButton.onClick.AddListener(OnSelection);
        }
        protected override void Shutdown()
        {
            base.Shutdown();
            selectionButton.onClick.RemoveListener(OnSelection);
        }
        protected override void OnUpdateUI()
        {
            if (gemPackageData != null)
            {
                fountainTimeRemaining.text = string.Empty;
                packageImage.LoadAsync(gemPackageData.uid);
                // Packages lasting more than one day use the daily text: the total and a per-day
                // amount of gems / 30, each in its own colour tag, with "30" as the day count. For
                // example, 3000 gems shows 100 per day.
                if (gemPackageData.days > 1)
                {
                    packageAmount.text = string.Format(Game.instance.text.GetText("daily_gems_content"), "<#DDDDDD>" + Utils.FormatNumber(gemPackageData.gems, ',') + "</color>", "<#F9AA10>" + Utils.FormatNumber(gemPackageData.gems / 30, ',') + "</color>", "30");
                }
                else
                {
                    packageAmount.text = string.Format(Utils.FormatNumber(gemPackageData.gems, ','));
                }
                packageName.text = Game.instance.text.GetGemPackagesText(gemPackageData);
                packagePrice.text = string.Format("${0} USD", gemPackageData.usd);
            }
        }

        private void OnSelection()
        {
            selected = true;
        }

        private void Update()
        {
            if(gemPackageData != null)
            {
                if ( gemPackageData.uid == "offer0" )
                {
                    // A positive remainder is shown through timespan_remaining; once it reaches
                    // zero, the text is cleared.
                    var timeLeft = ((DateTime) Game.instance.user.dailyGemsLocalCompletedAt - DateTime.Now);
                    if( timeLeft.TotalMilliseconds > 0)
                    {
                        fountainTimeRemaining.text = string.Format( Game.instance.text.GetText("timespan_remaining"), Utils.FormatTimeSpan(timeLeft) );
                    }
                    else
                    {
                        fountainTimeRemaining.text = string.Empty;
                    }
                }
            }
        }
    }
}
