/*
 * Invokes methods from inspector entries declared by three KnMethod attributes on the class. Two
 * of them pass null as the class and target this component's own Print and PrintWithParameter by
 * name. The third names a helper type by its full name as a string and passes "self" plus a
 * message; its fourth argument is true where the other two pass false.
 */
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnHelpBox("To call a method from the inspector, add the KnMethod(class, method, parameters) attribute to the class.\nYou can call methods from the targeted object or a static class, with all the parameters you want and in any assembly.\nYou will find all the information in the documentation!")]
    [KnInspector(true, false, true, E_TitleDisplay.None, E_DisplayType.Normal, true)]
    [KnMethod(null, "Print", null, false, E_EditorStateCondition.All, 0, false)]
    [KnMethod("KittenEditor.Tutorials.GenericInspector.KnInteractionsHelper", "PrintMethod", new object[]{ "self", "It's easy to call methods from everywhere!" }, true, E_EditorStateCondition.All, 0, false)]
    [KnMethod(null, "PrintWithParameter", new object[] { "f:DebugMessage" }, false, E_EditorStateCondition.All, 0, false)]
    public class KnMethodCalls : MonoBehaviour
    {
        public string DebugMessage = string.Empty;

        public void Print()
        {
            // Uses the owning GameObject's name, so the log shows which object's inspector
            // triggered the call.
            Debug.Log("I've been called by: " + gameObject.name);
        }

        public void PrintWithParameter(string pMessage)
        {
			Debug.Log("I've been called by: " + gameObject.name + " with parameter: " + DebugMessage);
        }
    }
}
