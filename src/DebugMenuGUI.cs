/*
 * Static immediate-mode GUI helpers for the debug menu, with a fixed button height and scrollbar
 * width. The colour overloads save GUI.color, draw, and then restore it, so the colour doesn't
 * carry over to later controls.
 */
namespace Bellanor
{
    using System;
    using UnityEngine;
    using Object = UnityEngine.Object;

    public class DebugMenuGUI
    {
        public static float ButtonHeight
        {
            get { return 40.0f; }
        }

        public static float ScrollBarWidth
        {
            get { return 30.0f; }
        }

        public static GUIStyle GUIStyle;

        public static void DrawScrollView(Action drawCall, ref Vector2 scrollArea)
        {
            // Sets the width on the shared GUI.skin, so later vertical scrollbars drawn with this
            // skin get it too.
            GUI.skin.verticalScrollbar.fixedWidth = ScrollBarWidth;
            GUI.skin.verticalScrollbarThumb.fixedWidth = ScrollBarWidth;

            Vector2 resultScroll = GUILayout.BeginScrollView(scrollArea);
            {
                drawCall();
            }
            GUILayout.EndScrollView();

            // Written back through the ref so the caller's stored scroll position carries over to
            // the next frame.
            scrollArea.x = resultScroll.x;
            scrollArea.y = resultScroll.y;
        }

        public static void Label(string text, Color color)
        {
            Color previousColor = GUI.color;
            GUI.color = color;

            GUILayout.Label(text);

            GUI.color = previousColor;
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            // Needs DebugMenu.Instance to be set, or this throws.
            GUILayout.Label(text, DebugMenu.Instance.GUIStyle, options);
        }

        public static bool Button(string label)
        {
            return GUILayout.Button(label, GUILayout.Height(ButtonHeight));
        }

        public static bool Button(string label, Color color)
        {
            Color previousColor = GUI.color;
            GUI.color = color;

            bool result = Button(label);

            GUI.color = previousColor;

            return result;
        }
    }
}
