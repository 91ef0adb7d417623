/*
 * Identifies the player by a device id string made of a platform prefix and an identifier. The
 * same static methods also supply the deviceId and deviceId2 values that the Google Play and
 * Facebook providers here send with their commands. On WebGL the id is generated once and kept in
 * the game cookie. Elsewhere it comes from SystemInfo.deviceUniqueIdentifier, except that on
 * Android a stored custom id, or a native id for two listed identifier values, replaces it.
 * Sign-in never fails; it only computes the id.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Bellanor;
using Bellanor.WebLink;

namespace Bellanor
{
	public class AuthDeviceId : Auth
	{
		const string ANDROID_CUSTOM_DEVICE_ID_KEY = "androidCustomDeviceId";
		public AuthDeviceId()
			: base("device", Flags.Linkable | Flags.UnLinkable | Flags.CannotSignout)
		{ 
		}
		
		public static string GetDeviceId()
        {
            LoadingTarget target = LoadingUtils.GetTarget(Application.platform);
            if (target == LoadingTarget.webgl)
            {
                // The generated id is persisted and reused, and Flush writes it at once, so a page
                // reload returns the same id.
                string uniqueDeviceId = Game.instance.gameCookie.GetString("WEB_GL_DEVICE_ID", string.Empty);
                if(string.IsNullOrEmpty(uniqueDeviceId))
                {
                    System.DateTime timewindow = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);
                    // Counts seconds since 1970-01-01 08:00 UTC. Random.Next adds a value from 0
                    // to 999,999,999, and both numbers are written in hex: a timestamp of 1000 and
                    // a random value of 255 give webgl_3E8FF.
                    double timestamp = (System.DateTime.UtcNow - timewindow).TotalSeconds;
                    System.Random randomValue = new System.Random();
                    uniqueDeviceId = string.Format("webgl_{0:X}{1:X}", System.Convert.ToInt32(timestamp), randomValue.Next(1000000000));
                    Game.instance.gameCookie.SetString("WEB_GL_DEVICE_ID", uniqueDeviceId);
                    Game.instance.gameCookie.Flush();
                }
                return uniqueDeviceId;
            }


            string platType = LoadingUtils.GetTarget(Application.platform).ToString();
            string uniqueId = SystemInfo.deviceUniqueIdentifier;
            // Amazon and Samsung builds replace the platform prefix, giving amazon_<id> or
            // samsung_<id> instead of android_<id>.
            if (BellanorNative.isAmazon)
            {
                platType = "amazon";
            } 
            else if (BellanorNative.isSamsung)
            {
                platType = "samsung";
            }

            if (target == LoadingTarget.android)
            {
                // A previously stored custom id takes precedence, so an id chosen once stays the
                // same on later calls.
                if (!string.IsNullOrEmpty(Game.instance.gameCookie.GetString(ANDROID_CUSTOM_DEVICE_ID_KEY, string.Empty)))
                {
                    uniqueId = Game.instance.gameCookie.GetString(ANDROID_CUSTOM_DEVICE_ID_KEY, string.Empty);
                }
                else if(uniqueId == "cd9e459ea708a948d5c2f5a6ca8838cf" || uniqueId == "21371d265b5711b289344b479f583909")
                {
                    // For the two listed system identifiers, the native device id is used instead
                    // and stored, so later calls take the stored-id branch above.
                    uniqueId = BellanorNative.GetDeviceID();
                    Game.instance.gameCookie.SetString(ANDROID_CUSTOM_DEVICE_ID_KEY, uniqueId);
                    Game.instance.gameCookie.Flush();
                }
            }

            return string.Format("{0}_{1}", platType, uniqueId);
        }

		public static string GetDeviceId2()
		{
            LoadingTarget target = LoadingUtils.GetTarget(Application.platform);
            // On Android the second id is always built from the native device id, without the
            // cookie, as android_<native id>. On other platforms it equals GetDeviceId.
            if (target == LoadingTarget.android)
            {
                string platType = LoadingUtils.GetTarget(Application.platform).ToString();
                string uniqueId = BellanorNative.GetDeviceID();
                return string.Format("{0}_{1}", platType, uniqueId);
            }
            return AuthDeviceId.GetDeviceId();
        }
		
		protected override void AsyncInit()
		{
			AsyncInitDone (true);
		}
		
		public override void Shutdown()
		{
		}
		
		protected override void SignInAsync (bool silent)
		{
			authId = GetDeviceId();
			SignInAsyncDone(true,"signed : " + authId);
		}
		
		public override void SignOut ()
		{
		}
		
		public override void GetCommandParams (Dictionary<string, object> serverParams)
		{
			serverParams.Add ("deviceId", authId);
			serverParams.Add ("deviceId2", GetDeviceId2 ()); 
		}
		
		public override bool IsLinked (User user)
		{
			// Unlike the other providers here, this check does not require signedIn.
			return user.DeviceId == authId;
		}
		
		public override string GetDisplayName ()
		{
			return Game.instance.text.GetText("device",true,true);
		}
		public override Sprite GetIcon ()
		{
			return AuthManager.instance.GetAuthSprite("icon_device");
		}
		public override string ToString ()
		{
			return authId;
		}
	}
}
