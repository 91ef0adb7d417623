/*
 * Pickers for tags, layers and scenes, shown on string and int fields. KnLayer and KnScene each
 * appear once on a string and once on an int, so the same attribute serves both field types.
 */
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnInspector(true, false, true, E_TitleDisplay.None, E_DisplayType.Normal, true)]
    public class KnTagLayerScenes : MonoBehaviour
    {
        [KnHelpBox("To create a tag field, add the KnTagfield attribute to a string.")]
        [KnTagField]
        public string Tag;

        [KnHelpBox("To create a layer popup, add the KnLayer attribute to a string.")]
        [KnLayer]
        public string StringLayer;

        [KnHelpBox("It also works with an int.")]
        [KnLayer]
        public int IntLayer;

        /// <summary>
        /// By the help text, only scenes registered in the Build Settings are listed, so an
        /// unregistered scene can't be picked.
        /// </summary>
        [KnHelpBox("To create a scene popup, add the KnScene attribute to a string.\nPlease note that it will only list the scene that are registered in the Bulid Settings.")]
        [KnScene]
        public string StringScene;

        [KnHelpBox("It also works with an int.")]
        [KnScene]
        public int SceneIndex;
    }
}
