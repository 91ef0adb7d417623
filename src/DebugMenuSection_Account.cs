/*
 * Debug page titled "Account Settings" that keeps the inherited scroll view around the base
 * DrawMain.
 */
namespace Bellanor
{
    using UnityEngine;

    public class DebugMenuSection_Account : DebugMenuSection
    {
        public override string SectionName
        {
            get { return "Account Settings"; }
        }

        public override void DrawMainGUI()
        {
            base.DrawMainGUI();
        }
    }
}
