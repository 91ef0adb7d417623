/*
 * Holds a list view, three layout panels and a close button for a detail screen.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class ObjectListDetailControl : Control
    {
        public ListView listView;

        public RectTransform leftTopPanel;
        public RectTransform rigthTopPanel;
        public RectTransform rigthBottomPanel;

        public Button       closeButton;
    }
}
