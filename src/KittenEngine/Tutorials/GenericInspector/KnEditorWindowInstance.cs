/*
 * Value holder meant to be shown by an editor window: a float limited to 0–100 by KnRange, plus a
 * button that logs it. Its KnInspector call passes false as the last argument where the other
 * tutorials pass true, which the help text ties to hiding the script field.
 */
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnHelpBox("To create an editor window, you need to create an new class in an Editor folder.\nThe class must derive from KnGenericEditorWindow<T1, T2> where T1 is the editor window and T2 is the Unity Object instance you want to display.\nThe instance can come from the scene or the project browser. I think it's better to use an instance from project browser because you can save the parameters witout caring about the scene you are editing.\nTo avoir mistakes, you can hide the script field of the instance in the KnInspector attribute.")]
    [KnInspector(true, false, true, E_TitleDisplay.None, E_DisplayType.Normal, false)]
    public class KnEditorWindowInstance : MonoBehaviour
    {
        [KnRange(0, 100)]
        [KnButton("Print Value", "", null, "PrintValue", null, false, E_EditorStateCondition.All, 0, false)]
        public float Value = 0;

        /// <summary>
        /// Reads Value at click time, so it logs whatever the field holds then, for example "You
        /// ask me to print: 42".
        /// </summary>
        public void PrintValue()
        {
            Debug.Log("You ask me to print: " + Value);
        }
    }
}
