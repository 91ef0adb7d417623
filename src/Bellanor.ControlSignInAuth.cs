/*
 * One provider button in the sign-in screen's list, bound to a single Auth. SetAuth stores the
 * auth and renames the GameObject after it. UIUpdate chooses the icon and the normal and pressed
 * button sprites from the auth's name, and a click fires OnClick with that auth. Initialize and
 * Shutdown add and remove the underlying button listener.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Bellanor
{
    public class ControlSignInAuth : Control
    {
        public ButtonController button;
        public Image image;

        /// <summary>
        /// Null until SetAuth; GetSprites, UIUpdate and OnButton all use it, so SetAuth must be
        /// called first.
        /// </summary>
        Auth _auth;
        public Auth auth
        {
            get
            {
                return _auth;
            }
        }

        public Sprite defaultButtonUp;
        public Sprite defaultButtonDown;

        public Sprite facebookButtonUp;
        public Sprite facebookButtonDown;
        public Sprite facebookIcon;

        public Sprite kongregateButtonUp;
        public Sprite kongregateButtonDown;
        public Sprite kongregateIcon;

        public Sprite googleplayButtonUp;
        public Sprite googleplayButtonDown;
        public Sprite googleplayIcon;

        public Sprite gamecenterButtonUp;
        public Sprite gamecenterButtonDown;
        public Sprite gamecenterIcon;

        public Sprite steamButtonUp;
        public Sprite steamButtonDown;
        public Sprite steamIcon;

        public Sprite miniclipButtonUp;
        public Sprite miniclipButtonDown;
        public Sprite miniclipIcon;

        public Sprite u77ButtonUp;
        public Sprite u77ButtonDown;
        public Sprite u77Icon;

        public Sprite armorGamesButtonUp;
        public Sprite armorGamesButtonDown;
        public Sprite armorGamesIcon;

        public Action<Auth> OnClick;

        protected override void Initialize()
        {
            button.onClick.AddListener(OnButton);
        }

        protected override void Shutdown()
        {
            button.onClick.RemoveListener(OnButton);
        }

        public void SetAuth(Auth a)
        {
            _auth = a;
            // Names the GameObject after the provider, for example "steam".
            gameObject.name = _auth.name;
        }


        /// <summary>
        /// Matches the exact, case-sensitive name, and every branch assigns all three refs.
        /// "kongregate" and "kongregateMobile" share one sprite set. Any unlisted name, such as
        /// "device", uses the auth's own icon with the default button sprites.
        /// </summary>
        private void GetSprites(ref Sprite icon, ref Sprite buttonDown, ref Sprite buttonUp)
        {
            if(_auth.name == "facebook")
            {
                icon = facebookIcon;
                buttonDown = facebookButtonDown;
                buttonUp = facebookButtonUp;
            }
            else if(_auth.name == "kongregate" || _auth.name == "kongregateMobile")
            {
                icon = kongregateIcon;
                buttonDown = kongregateButtonDown;
                buttonUp = kongregateButtonUp;
            }
            else if(_auth.name == "googleplay")
            {
                icon = googleplayIcon;
                buttonDown = googleplayButtonDown;
                buttonUp = googleplayButtonUp;
            }
            else if(_auth.name == "gamecenter")
            {
                icon = gamecenterIcon;
                buttonDown = gamecenterButtonDown;
                buttonUp = gamecenterButtonUp;
            }
            else if(_auth.name == "steam")
            {
                icon = steamIcon;
                buttonDown = steamButtonDown;
                buttonUp = steamButtonUp;
            }
            else if(_auth.name == "miniclip")
            {
                icon = miniclipIcon;
                buttonDown = miniclipButtonDown;
                buttonUp = miniclipButtonUp;
            }
            else if(_auth.name == "u77")
            {
                icon = u77Icon;
                buttonDown = u77ButtonDown;
                buttonUp = u77ButtonUp;
            }
            else if(_auth.name == "armorgames")
            {
                icon = armorGamesIcon;
                buttonDown = armorGamesButtonDown;
                buttonUp = armorGamesButtonUp;
            }
            else
            {
                icon = _auth.GetIcon();
                buttonDown = defaultButtonDown;
                buttonUp = defaultButtonUp;
            }
        }

        public void UIUpdate()
        {
            Sprite icon = null, buttonUp = null, buttonDown = null;
            
            // The argument order, pressed before normal, matches GetSprites' parameter order.
            GetSprites(ref icon, ref buttonDown, ref buttonUp);
            image.sprite = icon;
            button.image.sprite = buttonUp;
            // A new SpriteState sets only the pressed sprite, so the highlighted and disabled
            // sprites are cleared.
            button.spriteState = new SpriteState(){pressedSprite = buttonDown};
        }

        void OnButton()
        {
            // Sends the bound auth, so one handler can serve every button.
            OnClick.Fire(_auth);
        }
    }
}
