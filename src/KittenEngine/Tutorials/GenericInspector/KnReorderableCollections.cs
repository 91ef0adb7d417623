/*
 * Applies the reorderable list attribute to a List<int>, a string array and a List<float>, showing
 * that it works with both lists and arrays. The fields have no initializers, so Unity
 * serialization supplies their starting contents.
 */
using System.Collections.Generic;
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnInspector(true, false, true, E_TitleDisplay.None, E_DisplayType.Normal, true)]
    public class KnReorderableCollections : MonoBehaviour
    {
        [KnHelpBox("To create a reorderable list, add the KnReorderableList attribute to a list.\n")]
        [KnReorderableList(true, true, true)]
        public List<int> IntReorderableList;

        [KnHelpBox("It also works with arrays !.\n")]
        [KnReorderableList(true, true, true)]
        public string[] StringReorderableArray;

        [KnHelpBox("Like with all collections, reorderable list are combinables with many other attributes, read the description.")]
        [KnRange(0, 100)]
        [KnReorderableList(true, true, true)]
        public List<float> FloatReorderableList;
    }
}
