/*
 * Shows two asset path popups and a colored curve field. The two path attributes differ in root
 * and filter. The first searches recursively from the empty root and includes only .unity files;
 * the second searches under "Kitten Engine/Tutorials" and excludes them.
 */
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;
using KittenEngine.IO;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnInspector(true, false, true, E_TitleDisplay.None, E_DisplayType.Normal, true)]
    public class KnPathAndCurves : MonoBehaviour
    {
        [KnHelpBox("To create an asset path popup, add the KnAssetPath(root, pathType, isRecursive, filterType, extensions) to a string.")]
        [KnAssetPath("", E_PathType.Asset, true, E_FilterType.Include, ".unity")]
        public string AllScenes;

        [KnHelpBox("Adjust filters and extensions to create the popup you want.")]
        [KnAssetPath("Kitten Engine/Tutorials", E_PathType.Asset, true, E_FilterType.Exclude, ".unity")]
        public string AllButScenes;

        [KnHelpBox("To create a custom Curve field, add the KnCurve(red, green, blue, alpha) attribute to an AnimationCurve.")]
        [KnCurve(255, 0, 0, 255)]
        public AnimationCurve Curve = null;
    }
}
