/*
 * Holds references to a login screen's status slider, status text and version text, with no
 * behaviour of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class ControlLogin : Control
    {
        public Slider statusSlider;
        public TextMeshProUGUI statusText;
        public TextMeshProUGUI versionText;
    }
}
