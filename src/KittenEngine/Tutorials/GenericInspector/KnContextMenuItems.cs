/*
 * Attaches four context menu entries to one string field, and each entry calls a public method of
 * this component by name. "Say Hello" calls the parameterless HelloWorld, while the other three
 * call Talk with their own single-word argument; the trailing numbers run from 0 to 3.
 */
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnInspector(true, false, true, E_TitleDisplay.None, E_DisplayType.Normal, true)]
    public class KnContextMenuItems : MonoBehaviour
    {
        [KnContextMenuItem("Say Hello", null, "HelloWorld", null, false, E_EditorStateCondition.All, 0, false)]
        [KnContextMenuItem("Say", null, "Talk", new object[] { "Say" }, false, E_EditorStateCondition.All, 1, false)]
        [KnContextMenuItem("Hello", null, "Talk", new object[] { "Hello" }, false, E_EditorStateCondition.All, 2, false)]
        [KnContextMenuItem("Dude", null, "Talk", new object[] { "Dude" }, false, E_EditorStateCondition.All, 3, false)]
        public string DebugMessage = string.Empty;

        public void HelloWorld()
        {
            Debug.Log("Hello World!");
        }

        /// <summary>
        /// The object array in each Talk entry supplies this one string parameter.
        /// </summary>
        public void Talk(string pMessage)
        {
            Debug.Log(pMessage);
        }
    }
}
