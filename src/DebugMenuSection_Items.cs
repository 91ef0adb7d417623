/*
 * Debug page titled "Items" with a Search string; its DrawMainGUI override replaces the base
 * scroll view and draws nothing.
 */
namespace Bellanor
{
    using UnityEngine;

    public class DebugMenuSection_Items : DebugMenuSection
    {
        public string Search = string.Empty;

        public override string SectionName
        {
            get { return "Items"; }
        }


        public override void DrawMainGUI()
        {
            
        }
    }
}
