/*
 * Scene component that holds a single font reference, asianFont, for other code to read.
 */
using UnityEngine;

namespace Bellanor
{
	class FontHolder : MonoBehaviour
	{
        public Font asianFont;

    }
}
