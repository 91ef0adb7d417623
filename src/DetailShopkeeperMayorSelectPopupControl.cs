/*
 * Confirmation popup for promoting a city member to mayor: Start formats the confirmation text
 * with cityMemberName, and the claim, cancel and close buttons answer through resultCallback with
 * Confirm or Cancel. cityMemberName must be set before Start runs, since it is read only there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
    public class DetailShopkeeperMayorSelectPopupControl : Control
    {
        #region
        public enum DialogResult { Confirm, Cancel }
        public Action<DialogResult> resultCallback { get; set; }
        #endregion

        #region the editor members
        public TextMeshProUGUI topTitle;
        public TextMeshProUGUI contentText;
        public Text contentAsianFallback;
        public ButtonController claimButton;
        public ButtonController cancelButton;
        public ButtonController closeButton;
        public ListView listView;

        public RectTransform control;
        public DetailShopkeeperMayorSelectItemControl itemPrefab;
        public string cityMemberName;
		#endregion

        #region MonoBehaviour callbacks
        protected override void Start()
        {
            base.Start();

            cancelButton.onClick.AddListener(OnClose);
            closeButton.onClick.AddListener(OnClose);
            claimButton.onClick.AddListener(OnClaim);

            var contentText = Game.instance.text.GetText("city_promote_new_mayor_confirm");

            // Names detected as Asian-language text go to the fallback Text component with the
            // Asian font, and the TextMeshPro label is hidden.
            if(Game.instance.IsAsianLanguage(cityMemberName))
            {
                this.contentAsianFallback.gameObject.SetActive(true);
                this.contentAsianFallback.text = string.Format(contentText, cityMemberName);
                this.contentAsianFallback.font = Game.instance.asianFont;
                this.contentText.gameObject.SetActive(false);
            }
            else
            {
                this.contentAsianFallback.gameObject.SetActive(false);
                this.contentText.gameObject.SetActive(true);
                // The name is wrapped in a styled font tag closed by "</font>", and the field
                // itself is overwritten with the wrapped value.
                cityMemberName = StylesUtils.MATERIAL_WOBLACK + cityMemberName + "</font>";
                this.contentText.text = string.Format(contentText, cityMemberName);
            }
        }

        private void UpdateUI()
        {
            listView.DeleteAll();
            // Each list row gets its position in the city member list, starting at 0.
            var idx = 0;
            foreach(var member in Game.instance.user.City.members )
            {
                listView.AddItem(new DetailShopkeeperMayorSelectItemControl.MemberData(idx++, member ));
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            claimButton.onClick.RemoveListener(OnClaim);
            closeButton.onClick.RemoveListener(OnClose);
        }
        #endregion

        #region jobs
        private void OnClaim()
        {
            // Confirm is fired only when a callback is set, and the callback is cleared afterwards
            // so later presses do nothing.
            if(resultCallback != null)
            {
                Utils.Fire(resultCallback, DialogResult.Confirm);
                resultCallback = null;
            }
        }

        /// <summary>
        /// Cancel clears the callback the same way, so only one answer is delivered.
        /// </summary>
        private void OnClose()
        {
            Utils.Fire(resultCallback, DialogResult.Cancel);
            resultCallback = null;
        }

        #endregion
    }
}
