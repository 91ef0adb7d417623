/*
 * Holds the references for a half-size card list with info, context and repair buttons. Its only
 * behaviour is clearing the current GameModule selection on Start, besides the base lifecycle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class CardsListHalfControl : Control
    {
        public RectTransform    cardsPanel;
        public TMPro.TextMeshProUGUI contextText;
        public Button           backgroundExitButton;
        public Button           exitButton;
        
        public RectTransform    infoContent;
        public TMPro.TextMeshProUGUI  infoTextCount;
        public TMPro.TextMeshProUGUI  infoText;
        public ButtonController infoButton;
        public ButtonController contextButton;
        public ButtonController repairGoldButton;

        protected override void Start()
        {
            base.Start();

            GameModule.UnselectCurrent( true);

        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
