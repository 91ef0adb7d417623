/*
 * Keeps one persistent Unity object that owns the Fizz client. Open picks the dev or production
 * credentials, normalizes the locale and connects. Update pumps the client every frame, and Close
 * or application quit disconnects it. IsConnected turns true only in the open callback when no
 * exception is reported, and false again in the close callback. The tracking methods send chat and
 * purchase events to the client's ingestion through the static Instance, and do nothing while Fizz
 * is disabled.
 */
using System;
using Fizz.Common;
using Spline;
using UnityEngine;

namespace Fizz
{
    public class FizzService : MonoBehaviour, IFizzSessionProvider
    {
        public static FizzService Instance { get; private set; }
        public IFizzClient Client { get { return fizzClient; } }
        public bool IsConnected { get; private set; }
        public bool IsTranslationEnabled { get; private set; }
        public string UserId { get; private set; }
        public string UserName { get; private set; }

        private static string APP_ID = "YOUR_APP_ID";
        private static string APP_SECRET = "YOUR_APP_SECRET";

        private static string DEV_APP_ID = "YOUR_DEV_APP_ID";
        private static string DEV_APP_SECRET = "YOUR_DEV_APP_SECRET";
        private bool _fizzEnabled = false;
        private IFizzClient fizzClient;

        /// <summary>
        /// The first instance to wake becomes Instance; any later one destroys its own game object.
        /// </summary>
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }
            DontDestroyOnLoad(gameObject);
            IsConnected = false;
        }

        /// <summary>
        /// Pumps the client once per frame; until Open creates it, fizzClient is null and the call
        /// is skipped.
        /// </summary>
        void Update()
        {
            if (fizzClient != null)
            {
                fizzClient.Update();
            }
        }

        public void Open(bool fizzEnabled, string userId, string userName, string locale, bool isDev)
        {
            _fizzEnabled = fizzEnabled;
            // When disabled, no client is created and UserId and UserName keep their previous
            // values, so the tracking methods return early.
            if (!_fizzEnabled)
            {
                return;
            }
            UserId = userId;
            UserName = userName;

            if (isDev)
            {
                fizzClient = new FizzClient(DEV_APP_ID, DEV_APP_SECRET);
            }
            else
            {
                fizzClient = new FizzClient(APP_ID, APP_SECRET);
            }

            // Short codes are mapped to script tags, so "zh" becomes "zh-Hans" and "tw" becomes
            // "zh-Hant"; any other locale passes through unchanged.
            if (locale.Equals("zh"))
            {
                locale = "zh-Hans";
            }
            else if (locale.Equals("tw"))
            {
                locale = "zh-Hant";
            }

            fizzClient.Open(userId, locale, FizzServices.All,
                (ex) =>
                {
                    if (ex == null)
                    {
                        IsConnected = true;
                        // The build version is set on ingestion only after a connect that reported
                        // no exception.
                        fizzClient.Ingestion.BuildVer = Bootstrap.instance.buildSettings.GetVersion();
                    }
                }
            );
        }

        public void Close()
        {
            if (fizzClient != null)
            {
                fizzClient.Close((ex) =>
                {
                    // This is cleared whether or not closing reported an exception.
                    IsConnected = false;
                });
            }
        }

        public void TrackChatMessage(string channelID, string content, string playerName)
        {
            if (!_fizzEnabled)
            {
                return;
            }
            try
            {
                // Any exception from ingestion is caught and dropped here, so a failed track call
                // does not reach the caller.
                Instance.Client.Ingestion.TextMessageSent(channelID, content, playerName);
            }
            catch (Exception)
            {
            }
        }

        public void TrackPurchase(string productID, string amount, string currency, string receipt)
        {
            if (!_fizzEnabled)
            {
                return;
            }
            try
            {
                Instance.Client.Ingestion.ProductPurchased(productID, amount, currency, receipt);
            }
            catch (Exception)
            {
            }
        }

        void OnApplicationQuit()
        {
            Close();
        }

        public void FetchToken(string userId, string locale, Action<FizzSession, FizzException> callback)
        {
            // This always throws, so this service supplies no session tokens through the provider
            // interface it implements.
            throw new NotSupportedException();
        }
    }
}
