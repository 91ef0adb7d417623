/*
 * The neighbours panel. Start builds a cards list from a prefab, places the neighbour cards in its
 * panel, and subscribes to card selection and city changes; OnDestroy removes those subscriptions
 * and closes the ViewNeighbours view if one exists. Selecting a card without a cityMember opens a
 * text-input popup to invite someone by name, and selecting an occupied card opens ViewDetail for
 * that member. The info line shows the city's pop and cap and is refreshed on every city change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class NeighbourControl : Control
    {
        public CardsListHalfControl cardsListPrefab;
        private CardsListHalfControl cardsList;

        public NeighbourCardsControl neighbourCardsPrefab;
        private NeighbourCardsControl neighbourCards;

        public TextInputPopupControl textInputPrefab;


        protected override void Start()
        {
            base.Start();
            cardsList = Clone(cardsListPrefab);
            cardsList.SetParent(this);
            // Both the background and the exit button close the ViewNeighbours view rather than
            // this control directly.
            cardsList.backgroundExitButton.onClick.AddListener(OnCloseClick);
            cardsList.exitButton.onClick.AddListener(OnCloseClick);

            neighbourCards = Clone(neighbourCardsPrefab);
            neighbourCards.SetParent(cardsList.cardsPanel);

            neighbourCards.onNeighbourCardSelected += OnNeighbourCardSelected;
            Game.instance.user.City.callbackContext.onChanges += OnCityChanges;
            // Fills the count once at start; the handler ignores its arguments, so nulls are
            // enough.
            OnCityChanges(null, null);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // GetView can return null here, so the view is closed only when it still exists.
            var view = Game.instance.views.GetView<ViewNeighbours>();
            if (view != null)
                view.ViewClose();

            cardsList.backgroundExitButton.onClick.RemoveListener(OnCloseClick);
            cardsList.exitButton.onClick.RemoveListener(OnCloseClick);

            neighbourCards.onNeighbourCardSelected -= OnNeighbourCardSelected;
            Game.instance.user.City.callbackContext.onChanges -= OnCityChanges;
        }

        void OnCloseClick()
        {
            Game.instance.views.GetView<ViewNeighbours>().ViewClose();
        }

        void OnNeighbourCardSelected(object data)
        {
            // Null selections are ignored; any other data must be a CardInfo, or the cast throws
            // InvalidCastException.
            if (data != null)
            {

                NeighbourCardControl.CardInfo info = (NeighbourCardControl.CardInfo)data;
                if (info.cityMember == null)
                {
                    var popup = Clone(textInputPrefab);

                    // Any character is allowed in the invite name, up to 26 characters.
                    popup.inputField.characterValidation = UnityEngine.UI.InputField.CharacterValidation.None;
                    popup.inputField.characterLimit = 26;

                    popup.topText.text = Game.instance.text.GetText("invite_a_friend", true);
                    popup.infoText.text = Game.instance.text.GetText("invite_need_id", true);
                    popup.inputPlaceholder.text = Game.instance.text.GetText("invite_ask_friend_name", true);
                    popup.acceptButton.text = Game.instance.text.GetText("invite", true);
                    popup.callback += (TextInputPopupControl.Result result) =>
                    {
                        if (result.action == TextInputPopupControl.Result.Action.Accept)
                        {
                            Analytics.LogEvent("City:Invite:Sent");
                            // The name is lowercased before sending, so "Ab" is sent as "ab"; the
                            // popup is removed on either result.
                            Game.instance.ServerSend("command", "InviteCityMember", "memberName", result.inputText.ToLower());
                        }
                        WindowManager.instance.RemovePopupWindow();
                    };

                    WindowManager.instance.SetPopupWindow(popup, false, false);
                }
                else
                {
                    ViewDetail detail = Game.instance.views.ViewCreate<ViewDetail>();
                    detail.shopkeeper = ((NeighbourCardControl.CardInfo)data).cityMember;
                    detail.ViewShow();
                }

            }
        }

        void OnCityChanges(object sender, CallbackArgs e)
        {
            // With pop 3 and cap 10 this shows "3 / 10".
            cardsList.infoTextCount.text = string.Format("{0} / {1}",
                                Game.instance.user.City.pop.ToString(),
                                Game.instance.user.City.cap.ToString());
            cardsList.infoText.text = Game.instance.text.GetText("players", true);
        }
    }
}
