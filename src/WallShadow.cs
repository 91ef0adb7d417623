/*
 * Component that holds a reference to one shadow GameObject.
 */
using UnityEngine;

namespace Bellanor
{
    public class WallShadow : MonoBehaviour
    {

        public GameObject shadow;

    }
}
