/*
 * Tutorial component whose buttons, declared by attributes on the class and on fields, call its
 * two public methods by name. Each KnButton gives its target method as a string, so HelloWorld and
 * Talk must keep their names and parameter lists or the buttons lose their target. The fields that
 * carry buttons hold no data that either method reads.
 */
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnHelpBox("To create a button, add the KnButton(text, tooltip, class, method, parameters) to the class.")]
    [KnInspector(true, false, true, E_TitleDisplay.None, E_DisplayType.Normal, true)]
    [KnButton("Say Hello", "Say Hello World", null, "HelloWorld", null, false, E_EditorStateCondition.All, 0, false)]
    public class KnButtonCalls : MonoBehaviour
    {
        [KnHelpBox("You can also add it to a member!")]
        [KnButton("Say Hello", "Say Hello World", null, "HelloWorld", null, false, E_EditorStateCondition.All, 0, false)]
        public int IHaveAButton = 0;


        [KnHelpBox("To create a textured button, replace the text, tooltip parameters with the path of the texture.")]
        [KnButton("Kitten Engine/Tutorials/Generic Inspector/Textures/Invincible Cat Button.png", null, "HelloWorld", null, false, E_EditorStateCondition.All, 0, false)]
        public int TexturedButton = 0;

        /// <summary>
        /// The three buttons share the Talk target and differ only in their one-element argument
        /// array and their order values 0, 1 and 2, so each one passes its own word to Talk.
        /// </summary>
        [KnHelpBox("To align your buttons, add the KnButtonAlignment(type) to the class or the member.\nTry the different alignment types!")]
        [KnButtonAlignment(E_ButtonAlignment.Boxed)]
        [KnButton("Say", "Say Hello World", null, "Talk", new object[] { "Say" }, false, E_EditorStateCondition.All, 0, false)]
        [KnButton("Hello", "Say Hello World", null, "Talk", new object[] { "Hello" }, false, E_EditorStateCondition.All, 1, false)]
        [KnButton("Dude", "Say Hello World", null, "Talk", new object[] { "Dude" }, false, E_EditorStateCondition.All, 2, false)]
        public int AlignedButtons = 0;

        public void HelloWorld()
        {
            Debug.Log("Hello World!");
        }

        /// <summary>
        /// Receives the string from a button's argument array, so each array must hold exactly one
        /// string.
        /// </summary>
        public void Talk(string pMessage)
        {
            Debug.Log(pMessage);
        }
    }
}
