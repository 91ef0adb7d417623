/*
 * Renders one line of a notification or chat feed from a NotificationData holding a broadcast, a
 * display mode and an isOdd flag. OnUpdateUI picks a path by the broadcast's payload. A
 * CityNotification gets a relative timestamp, its formatted message and a styled name of its
 * initiator, while any other broadcast shows the sender name and raw text with no timestamp. Init
 * builds the styled name in _username and sets the background material, fades, width and dot
 * colour for the Promotions or Chat mode. A null broadcast leaves the row as an empty placeholder
 * with no dot.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class LoginNotificationTextControl : SelectableObjectControl
    {
        public class NotificationData
        {
            public Chat.Broadcast broadcast;
            public Bellanor.LoginNotificationTextControl.UIMode mode;
            public bool isOdd;

            /// <summary>
            /// isOdd defaults to false and picks the light material when true.
            /// </summary>
            public NotificationData(Chat.Broadcast broadcast, Bellanor.LoginNotificationTextControl.UIMode mode, bool isOdd = false)
            {
                this.broadcast = broadcast;
                this.mode = mode;
                this.isOdd = isOdd;
            }
        }

        private enum NotificationType
        {
            Building,
            Player,
        }

        public enum UIMode
        {
            Promotions,
            Chat
        }

        public Material lightMat;
        public Material darkMat;
        public Material lightChatMat;
        public Material darkChatMat;
        public Image background;
        public Image fadeLeft;
        public Image fadeRight;
        public Color lightDot;
        public Color darkDot;
        public Image dot;
        public LayoutElement layout;
        public TextMeshProUGUI text;
        public TextMeshProUGUI timestamp;
        private string _nameBuildingTag = StylesUtils.MATERIAL_CHAT_USER_BUILDING;
        private string _namePlayerTag = StylesUtils.MATERIAL_CHAT_USER_PLAYER;
        private string _nameOtherUsers = StylesUtils.MATERIAL_CHAT_OTHER_USER;

        private string _username;

        private bool isOdd => (data as NotificationData).isOdd;
        private Chat.Broadcast broadcast => (data as NotificationData).broadcast;
        private UIMode mode => (data as NotificationData).mode;

        protected override void Initialize()
        {
            base.Initialize();

            text.color = Color.white;

            text.text = string.Empty;
            timestamp.text = string.Empty;
        }

        protected override void OnUpdateUI()
        {
            if (broadcast != null)
            {
                dot.gameObject.SetActive(true);

                if (broadcast.data is CityNotification cityNotification)
                {
                    // score is read as Unix time and shown relative to now in local time.
                    timestamp.text = Utils.FormatTimeAgo(Utils.FromUnixTime(cityNotification.score).ToLocalTime());
                    cityNotification.FormatNotification(true, true);
                    var message = cityNotification.formatedNotification;

                    var name = cityNotification.initName;
                    var nIndex = name.IndexOf('#');

                    if (nIndex >= 0)
                    {
                        // Text from a # onward is dropped, so Bob#12 shows as Bob; when # is the
                        // first character, the whole name is kept.
                        name = nIndex >= 1 ? name.Substring(0, nIndex) : name;
                    }

                    Init(name, cityNotification.notificationType, cityNotification.initName);

                    text.text = $"{_username} {message}";
                }
                else
                {
                    var bIndex = broadcast.senderName.IndexOf('#');
                    var name = broadcast.senderName;

                    if (bIndex >= 0)
                    {
                        // Here the cut is made even at index 0, so #12 becomes an empty name.
                        name = name.Substring(0, bIndex);
                    }

                    Init(name, CityNotification.NotificationType.Player);
                    // The text uses the plain name rather than the styled _username that Init
                    // builds.
                    text.text = $"{name} {broadcast.text}";
                    timestamp.text = string.Empty;
                }
            }
            else
            {
                _username = string.Empty;
                text.text = string.Empty;
                timestamp.text = string.Empty;
                // The placeholder uses lightMat or darkMat even in Chat mode.
                background.material = isOdd ? lightMat : darkMat;
                dot.gameObject.SetActive(false);
            }
        }

        private void Init(string name, CityNotification.NotificationType type, string initName = "")
        {
            // With an empty name, _username is left unchanged, while the mode layout below is
            // still applied.
            if (!string.IsNullOrEmpty(name))
            {
                string nameTag = string.Empty;

                switch (type)
                {
                    case CityNotification.NotificationType.Building:
                        nameTag = _nameBuildingTag;
                        break;
                    case CityNotification.NotificationType.Player:
                    case CityNotification.NotificationType.PlayerInvestment:
                        // Names are compared lowercased against PlayerName, so a match on either
                        // the shown name or the full initName adds the localised notification_you
                        // prefix.
                        if (name.ToLower() == Game.instance.user.PlayerName || initName.ToLower() == Game.instance.user.PlayerName)
                        {
                            name = $"{Game.instance.text.GetText("notification_you")} {name}";
                        }

                        // The player's own entries get the player tag and everyone else's get the
                        // other-users tag; types other than Building, Player and PlayerInvestment
                        // get no tag.
                        var isSender = Game.instance.user.PlayerName == broadcast.senderId || Game.instance.user.PlayerName == initName.ToLower();
                        nameTag = isSender ? _namePlayerTag : _nameOtherUsers;
                        break;
                }

                // The name is wrapped between the chosen tag and MATERIAL_WOBLACK.
                _username = $"{nameTag}{name}{StylesUtils.MATERIAL_WOBLACK}";
            }

            background.enabled = true;

            // Promotions rows are 505 wide, with fades and the light dot; Chat rows are 600 wide,
            // with no fades, the chat materials and the dark dot.
            if (mode == UIMode.Promotions)
            {
                fadeLeft.gameObject.SetActive(true);
                fadeRight.gameObject.SetActive(true);
                layout.preferredWidth = 505.0f;
                background.material = isOdd ? lightMat : darkMat;
                dot.color = lightDot;
            }
            else
            {
                fadeLeft.gameObject.SetActive(false);
                fadeRight.gameObject.SetActive(false);
                layout.preferredWidth = 600.0f;
                background.material = isOdd ? lightChatMat : darkChatMat;
                dot.color = darkDot;
            }
        }
    }
}
