/*
 * Holds the references for a short card list with context text, an arrow and an Animator. Its only
 * behaviour is clearing the current GameModule selection on Start, besides the base lifecycle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class CardsListShortControl : Control
    {
        public RectTransform    cardsPanel;
        public ButtonController backgroundExitButton;
        public ButtonController exitButton;
        public RectTransform    contextTextContainer;
        public TMPro.TextMeshProUGUI contextText;
        public Button           contextTextButton;
        public RectTransform    hdRoot;
        public UnityEngine.UI.Image nextBubbleArrow;
        public Animator         animator;
        public RectTransform    contextContainer;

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
