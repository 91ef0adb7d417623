/*
 * Lays out integer fields with layout attributes: display type, color, indent, separator line,
 * space and a horizontal group. The class-level KnInspector sets Fitted as the default display
 * type, so members without KnDisplay use it. UnityIntDisplay overrides that default with Normal.
 */
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnInspector(true, false, true, E_TitleDisplay.None, E_DisplayType.Fitted, true)]
    public class KnLayout : MonoBehaviour
    {
        [KnHelpBox("To change how member are displayed, add the KnDisplay(display) attribute.\nYou can also set the default display type with the KnInspector Attribute!\nSo, this is the normal display.")]
        [KnDisplay(E_DisplayType.Normal)]
        public int UnityIntDisplay = 0;

        [KnHelpBox("And this is the fitted display.\nCurrently, the default display type is fitted.")]
        [KnDisplay(E_DisplayType.Fitted)]
        public int FittedIntDisplay = 0;

        /// <summary>
        /// Components are given on a 0–255 scale, so 255, 0, 0, 255 is opaque red.
        /// </summary>
        [KnHelpBox("To change the color, add the KnGUIColor(red, green, blue, alpha) attribute to the member.")]
        [KnGUIColor(255f, 0f, 0f, 255f)]
        public int ARedInt = 1000;

        [KnHelpBox("To indent, add the KnIndent(amount) attribute to the member.")]
        [KnIndent(10)]
        public int ImFarAway = 10;

        [KnHelpBox("To create a line, add the KnSeparatorLine attribute to the member.")]
        [KnSeparatorLine(3, 3, 1)]
        public int LookAtTheLine = 2;

        [KnHelpBox("To create a space, add the KnSpace(height) attribute to the member.")]
        [KnSpace(50)]
        public int WhatASpace = 5;

        /// <summary>
        /// X, Y and Z form one horizontal row, from the begin attribute on X to the end attribute
        /// on Z. Y has no attribute of its own and joins the row only because it sits between them,
        /// so reordering these fields changes the row.
        /// </summary>
        [KnBeginHorizontal]
        [KnIndent(-10)]
        public int X = 2;
        public int Y = 3;
        [KnHelpBox("To create an horizontal group, add the KnBeginHorizontal attribute to the first member and the KnEndHorizontal to the last member of the group.")]
        [KnEndHorizontal]
        public int Z = 5;

    }
}
