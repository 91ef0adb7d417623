/*
 * Clones the "shop_fountain" asset under this object on start and destroys all of its children
 * when it is destroyed.
 */
using UnityEngine;

namespace Bellanor
{
    public class ShopFountainSpawner : MonoBehaviour
    {
        void Start()
        {
            GameObject backgroundObject = Game.instance.assets.CloneGameObject("shop_fountain");
            backgroundObject.transform.SetParent(transform, false);
        }

        void OnDestroy()
        {
            Utils.DestroyChildren(transform);
        }
    }
}
