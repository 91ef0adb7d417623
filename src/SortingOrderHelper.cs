/*
 * Applies the inspector sortingOrder to the required Renderer on start, then restores it every
 * frame if anything else changes it.
 */
using UnityEngine;

namespace Bellanor
{
    [RequireComponent(typeof(Renderer))]
    public class SortingOrderHelper : MonoBehaviour
    {
        public int sortingOrder;

        void Start()
        {
            GetComponent<Renderer>().sortingOrder = sortingOrder;
        }

        void Update()
        {
            if (GetComponent<Renderer>().sortingOrder != sortingOrder)
            {
                GetComponent<Renderer>().sortingOrder = sortingOrder;
            }
        }
    }
}
