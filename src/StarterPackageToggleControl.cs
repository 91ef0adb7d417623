/*
 * Holds a single toggle button reference and adds nothing else.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class StarterPackageToggleControl : Control
    {
        public ButtonToggleController   toggleController;
    }
}
