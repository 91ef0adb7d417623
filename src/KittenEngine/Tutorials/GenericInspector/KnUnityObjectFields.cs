/*
 * Holds two references to other tutorial components. One is drawn as a default object field; the
 * other uses KnObjectField with both flags true, which by the help text allows scene objects and
 * inline editing.
 */
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnInspector(true, false, true, E_TitleDisplay.None, E_DisplayType.Normal, true)]
    public class KnUnityObjectFields : MonoBehaviour
    {
        [KnHelpBox("You can display classic Unity Object field without adding any attribute.")]
        public KnTagLayerScenes TagLayerScenesObject = null;

        [KnHelpBox("But you can also add the KnObjectField(allowSceneObjects, isEditable) to a UnityObject.\nYou will have more options: you can forbide scene objects or edit the object directly in the inspector!")]
        [KnObjectField(true, true)]
        public KnPathAndCurves PathAndCurvesObject = null;
    }
}
