/*
 * Shows read-only labels for fields and getter-only properties, in plain and selectable forms. Its
 * KnInspector passes true as the second argument, where the other tutorials pass false.
 */
using UnityEngine;
using KittenEngine.EditorUtils;
using KittenEngine.GenericInspector;

namespace KittenEngine.Tutorials.GenericInspector
{
    [KnInspector(true, true, true, E_TitleDisplay.None, E_DisplayType.Normal, true)]
    public class KnReadOnlyLabel : MonoBehaviour
    {
        [KnHelpBox("To display a read-only value, add the KnLabel attribute to the member.")]
        [KnLabel]
        public float FloatLabel = 5.4f;

        /// <summary>
        /// Nothing in this class writes this field, so IntLabel always shows 0.
        /// </summary>
        private int _intLabel = 0;
        [KnHelpBox("KnLabel also works with properties that as only a getter!")]
        [KnLabel]
        public int IntLabel { get { return _intLabel; } }

        [KnHelpBox("To display a selectable read-only value, add the KnSelectableLabel attribute to the member.")]
        [KnSelectableLabel]
        public Vector3 Vector3SelectableLabel = new Vector3(12f, 45.4f, 98f);

        /// <summary>
        /// Backing field for SelectableLabel; with no setter and no other writer here, the label
        /// always reads "Select Me".
        /// </summary>
        private string _selectableLabel = "Select Me";
        [KnHelpBox("KnSelectableLabel also works with properties that as only a getter!")]
        [KnSelectableLabel]
        public string SelectableLabel { get { return _selectableLabel; } }
    }
}
