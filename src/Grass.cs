/*
 * Clicking grass deselects the selected module, which commits or reverts its placement.
 */
using UnityEngine;
using Bellanor;

namespace Bellanor
{
    public class Grass : InputBehaviour
    {
        void Update()
        {
        }

        protected override void OnInputMouseUpAsButton()
        {
            GameModule.UnselectCurrent();
        }
    }
}
