/*
 * An empty MonoBehaviour with no fields or methods, so it adds no behaviour.
 */
using UnityEngine;

namespace Bellanor
{
	public class SubModulePart : MonoBehaviour
    {
	}
}
