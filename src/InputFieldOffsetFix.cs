/*
 * Component that holds upward and rightward offset values and receives UI selection events through
 * ISelectHandler.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Bellanor
{
    public class InputFieldOffsetFix : MonoBehaviour, ISelectHandler
    {
        public float up = 0;
        public float right = 0;

        public void OnSelect( BaseEventData eventData )
        {
        }
    }
}
