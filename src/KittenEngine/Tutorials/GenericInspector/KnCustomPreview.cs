/*
 * The class attribute names a preview drawer type and two of its methods as strings, so those
 * strings must stay in step with that type. The component itself only holds a texture and a scale
 * mode.
 */
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnHelpBox("To create a custom preview to your object, add the KnPreview(title, class, DrawPreview, OnPreviewSettings) attribute to your class.")]
    [KnInspector(true, false, true, E_TitleDisplay.None, E_DisplayType.Normal, true)]
    [KnPreview("This is an awesome preview !", "KittenEditor.Tutorials.GenericInspector.KnPreviewDrawer",  "DrawCustomPreview", "OnCustomPreviewSettings")]
    public class KnCustomPreview : MonoBehaviour
    {
        public Texture Texture = null;
        private ScaleMode _scaleMode = ScaleMode.ScaleToFit;
        /// <summary>
        /// Property over the private field, which starts at ScaleToFit.
        /// </summary>
        public ScaleMode ScaleMode { get { return _scaleMode; } set { _scaleMode = value; } }
    }
}
