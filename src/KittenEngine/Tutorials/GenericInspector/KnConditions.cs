/*
 * Two string fields each get their own begin and end condition pair, one tied to editing and one
 * to playing, so the inspector shows one message or the other depending on editor state. KnLabel
 * draws each value read-only.
 */
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnInspector(true, false, true, E_TitleDisplay.None, E_DisplayType.Normal, true)]
    public class KnConditions : MonoBehaviour
    {
        [KnHelpBox("To create a conditional group, add the KnBeginShowCondition(editorState) attribute to the first member and the KnEndShowCondition attribute to the last member of the group.\nTry it! Press play, you will see by yourself!")]
        [KnBeginShowCondition(E_EditorStateCondition.Editing)]
        [KnLabel]
        [KnEndShowCondition]
        public string Editor = "I'm not playing!";

        /// <summary>
        /// The begin and end attributes sit on the same member, which makes a group of one; a
        /// longer group would put them on its first and last members.
        /// </summary>
        [KnBeginShowCondition(E_EditorStateCondition.Playing)]
        [KnLabel]
        [KnHelpBox("See? It's easy right?")]
        [KnEndShowCondition]
        public string Playing = "I'm playing!";
    }
}
