/*
 * Hooks HelloWorld to a mouse event: by the attribute's arguments, a left-button mouse-down with
 * Shift held calls it. The "event" argument asks for the Event itself to be passed in, so the
 * method needs exactly one Event parameter, and its name must match the method string in the
 * attribute.
 */
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnHelpBox("To call a method responding to a mouse event, add the KnMouseEvent(class, method, mouseButton, keyModifiers, mouseEvent, parameters) attribute to the class." 
    + "You can use the event keyword to send the event to the method" +
    "You can call methods from the targeted object or a static class, with all the parameters you want and in any assembly.\nYou will find all the information in the documentation!")]
    [KnInspector(true, false, true, E_TitleDisplay.None, E_DisplayType.Normal, true)]
    [KnMouseEvent(null, "HelloWorld", E_MouseButton.Left, EventModifiers.Shift, E_EventType.MouseDown, new object[] { "event" }, false, E_EditorStateCondition.All, 0, false)]
    public class KnMouseEventCalls : MonoBehaviour
    {
        public void HelloWorld(Event pEvent)
        {
            Debug.Log("I say Hello World! because you : " + pEvent.ToString());
        }
    }
}
