/*
 * Component that holds a single Texture reference for other code.
 */
using UnityEngine;

namespace Bellanor
{
    public class TextureReference : MonoBehaviour
    {
        public Texture texture;
    }
}
