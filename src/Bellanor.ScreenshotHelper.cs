/*
 * Captures the current screen as a JPEG in persistent storage and passes it to native sharing,
 * reporting the result through OnShareScreenshotDone. Share starts the capture coroutine only when
 * native image sharing is supported; otherwise it reports false at once. Success is only flagged
 * by the coroutine and reported on the next Update. An exception reports false directly.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{

    public class ScreenshotHelper : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened instance wins.
        /// </summary>
        public static ScreenshotHelper instance { get; private set; }
        public Action<bool> OnShareScreenshotDone;
        public static bool SupportShare { get { return BellanorNative.SupportShareImage; }}

        private bool _shareScreenshotDone = false;

        private void Awake()
        {
            instance = this;
        }

        public void Share()
        {
            if(SupportShare)
            {
                StartCoroutine(ShareCoroutine());
            }
            else
            {
                OnShareScreenshotDone(false);
            }
        }

        private void Update()
        {
            if(_shareScreenshotDone)
            {
                _shareScreenshotDone = false;
                OnShareScreenshotDone.Fire(true);
            }
        }

        private IEnumerator ShareCoroutine()
        {
            // Waits for the frame to finish rendering before ReadPixels copies the screen.
            yield return new WaitForEndOfFrame();

            try
            {
                // A fixed file name, so each share overwrites the previous image.
                var fileName = "shopheroes.jpg";
                var imagePath = Path.Combine(Application.persistentDataPath, fileName);
                var info = Game.instance.text.GetText("share_screenshot");

                Logger.Log(LogCategory.Game, "screenshot file: {0}", imagePath);

                // Screen-sized RGB24 texture with no alpha and no mipmaps; it is destroyed right
                // after encoding.
                var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
                tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);

                var data = tex.EncodeToJPG();
                Destroy(tex);
                tex = null;

                // save image
                File.WriteAllBytes(imagePath, data);

                BellanorNative.ShareImage(imagePath, info);

                // Picked up by Update, which clears the flag and reports true.
                _shareScreenshotDone = true;
            }
            catch(System.Exception e)
            {
                Logger.Log(LogCategory.Game, "screenshot exeception: {0}", e.ToString());
                OnShareScreenshotDone(false);
            }
        }
    }

}
