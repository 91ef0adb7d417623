/*
 * Component holding only inspector-set references; it has no behaviour of its own.
 */
using UnityEngine;

namespace Bellanor
{
    public class Ground : MonoBehaviour
    {
        public Transform NavMeshRoot;

        public string JsonLayoutsFilename;

        public Material debugMaterial;
    }
}
