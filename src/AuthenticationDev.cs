/*
 * Implements a username-and-password login whose values are kept in the game cookie. The stored
 * pair is reloaded at construction and again on every authentication run, and a non-empty username
 * is enough for success. After that, SendServerLogin sends the pair together with build and device
 * details. Linking shows a popup, sends a LinkAccount command with the typed name and a hashed
 * password, and maps the server reply to a LinkResult, which is delivered once through the stored
 * callback.
 */
namespace Bellanor
{
    using UnityEngine;

    public class AuthenticationDev : Authentication
    {
        public const string TYPE_NAME = "dev";

        public const string COOKIE_KEY_DEV_USER = "loginTypeDevUser";
        public const string COOKIE_KEY_DEV_PASSWORD = "loginTypeDevPassword";

        public string username { get; private set; }
        public string password { get; private set; }

        public override string name { get { return TYPE_NAME; } }

        private System.Action<LinkResult> _linkResultCallback;

        private ServerCommand _command = new ServerCommand();

        public AuthenticationDev()
        {
            // Loading in the constructor means ToString and SendServerLogin see the stored values
            // even before ExecuteAuthentication has run.
            Load();
        }

        public override void Save()
        {
            Game.instance.gameCookie.SetString(COOKIE_KEY_DEV_USER, username);
            Game.instance.gameCookie.SetString(COOKIE_KEY_DEV_PASSWORD, password);
            Game.instance.gameCookie.Flush();
        }
        public override void Load()
        {
            username = Game.instance.gameCookie.GetString(COOKIE_KEY_DEV_USER, string.Empty);
            password = Game.instance.gameCookie.GetString(COOKIE_KEY_DEV_PASSWORD, string.Empty);
        }

        public override void ExecuteAuthentication(System.Action resultCallback)
        {
            Load();

            // Only the username is checked, so an empty password still gives Success. A missing
            // cookie entry reads as string.Empty and so gives Failed.
            if (string.IsNullOrEmpty(username) == false)
                state = AuthenticationState.Success;
            else
                state = AuthenticationState.Failed;

            // The callback runs synchronously, before ExecuteAuthentication returns.
            resultCallback();
        }
        public override void SendServerLogin()
        {
            Game.instance.ServerSend("command", "Authorize",
                "authType", TYPE_NAME,
                "username", username,
                "password", password,
                "version", Bootstrap.instance.buildSettings.GetVersion(),
                "os", SystemInfo.operatingSystem,
                "device", SystemInfo.deviceModel,
                "platform", LoadingUtils.GetTarget(Application.platform).ToString());
        }

        public override void Link(System.Action<LinkResult> resultCallback, bool forceLink)
        {
            // Only one link may be pending at a time; LinkDone clears the field so that the next
            // link can start.
            Debug.Assert(_linkResultCallback == null);

            _linkResultCallback = resultCallback;

            DevLinkPopupControl.ShowDialog(OnDevLinkPopupControlClose);
        }
        public void LinkDone(LinkResult result)
        {
            // The field is cleared before the callback is invoked, so the callback can start a new
            // Link without tripping the assertion in Link.
            var callback = _linkResultCallback;
            _linkResultCallback = null;
            callback(result);
        }
        private void OnDevLinkPopupControlClose(DevLinkPopupControl popup)
        {
            if (popup.accepted)
            {
                username = popup.userInput.text;
                // The stored password becomes the Md5.Hash result of the typed text, not the text
                // itself. A later Save writes that value, and SendServerLogin sends it.
                password = Md5.Hash(popup.pwInput.text).ToString();

                // The handler is attached just before sending and detached when the response
                // arrives, so it fires once for each link attempt.
                _command.onServerResponseEvent += OnCommandServerResponseEvent;
                _command.Send("command", "LinkAccount", "authType", TYPE_NAME, "name", username, "pw", password);
            }
            else
            {
                LinkDone(LinkResult.Cancelled);
            }
        }

        private void OnCommandServerResponseEvent()
        {
            _command.onServerResponseEvent -= OnCommandServerResponseEvent;

            // A null response is treated as Cancelled. Any result string other than the two
            // checked values counts as Success.
            var response = _command.GetResponseEvent<LinkAccountResultEvent>();

            if (response != null)
            {
                if (response.result == "alreadyLinked")
                    LinkDone(LinkResult.Linked);
                else if (response.result == "linkFailed")
                    LinkDone(LinkResult.Failed);
                else
                    LinkDone(LinkResult.Success);
            }
            else
            {
                LinkDone(LinkResult.Cancelled);
            }
        }

        public override string ToString()
        {
            // For example, a username of bob gives "dev:bob".
            return string.Format("{0}:{1}", TYPE_NAME, username);
        }
    }
}
