/*
 * Implements a login that needs no user input and always succeeds. The identity is the platform
 * target joined to the device's unique identifier. Nothing is written to the cookie, so Save and
 * Load are empty, and the identifier is recomputed on every authentication run.
 */
namespace Bellanor
{
    using UnityEngine;

    public class AuthenticationDevice : Authentication
    {
        public const string TYPE_NAME = "device";

        public const string COOKIE_KEY_DEVICE_ID = "loginTypeDeviceId";

        public AuthenticationDevice()
        {

        }

        public string deviceId { get; private set; }

        public override string name { get { return TYPE_NAME; } }

        public override void Save()
        {

        }
        public override void Load()
        {

        }

        public static string GetDeviceId()
        {
            var target = LoadingUtils.GetTarget(Application.platform);

            // For example, a target that prints as Android and an identifier abc123 give
            // "Android_abc123".
            return string.Format("{0}_{1}", target.ToString(), SystemInfo.deviceUniqueIdentifier);
        }

        public override void ExecuteAuthentication(System.Action resultCallback)
        {
            // deviceId stays null until this runs, so SendServerLogin must be called after
            // ExecuteAuthentication.
            deviceId = GetDeviceId();
            state = AuthenticationState.Success;
            resultCallback();
        }
        public override void SendServerLogin()
        {
            Game.instance.ServerSend("command", "Authorize", "authType", TYPE_NAME, "deviceId", deviceId,
                "version", Bootstrap.instance.buildSettings.GetVersion());
        }

        public override void Link(System.Action<LinkResult> resultCallback, bool forceLink)
        {
            //Nothing to do
        }

        public override string ToString()
        {
            return "deviceId";
        }
    }
}
