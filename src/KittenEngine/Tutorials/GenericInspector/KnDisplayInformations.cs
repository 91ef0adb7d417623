/*
 * Demonstrates the display-only attributes: a header, a tooltip and several help boxes stacked on
 * single string fields. The fields hold empty strings and serve only as anchors for what is drawn
 * with them.
 */
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnInspector(true, false, true, E_TitleDisplay.None, E_DisplayType.Normal, true)]
    public class KnDisplayInformations : MonoBehaviour
    {
        [KnHelpBox("To create a header, add the KnHeader(text) attribute to the member.")]
        [KnHeader("I'm the best header ever!")]
        public string AboveMeIsAHeader = string.Empty;

        [KnHelpBox("To create a tooltip, add the KnTooltip(text) attribute to the member.")]
        [KnTooltip("I'm the tooltip.")]
        public string IHaveATooltipInMe = string.Empty;

        /// <summary>
        /// This first box passes no order, while the next four pass the message types None, Info,
        /// Warning and Error with orders 1 to 4; the help text ties those orders to the sequence
        /// the boxes appear in.
        /// </summary>
        [KnHelpBox("To create a helpox, add the KnHelpbox(text, type, order) to the member")]
        [KnHelpBox("You can add more than one tooltip, but be carefull of the order !", E_MessageType.None, 1)]
        [KnHelpBox("I'm an info helpbox", E_MessageType.Info, 2)]
        [KnHelpBox("I'm a warning helpbox", E_MessageType.Warning, 3)]
        [KnHelpBox("I'm an error helpbox", E_MessageType.Error, 4)]
        public string ICanShowYouHelpBoxes = string.Empty;
    }
}
