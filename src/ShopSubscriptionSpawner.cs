/*
 * Clones the shop_subscription asset under this transform at Start, and destroys every child of
 * this transform when the spawner is destroyed.
 */
using UnityEngine;

namespace Bellanor
{
    public class ShopSubscriptionSpawner : MonoBehaviour
    {
        public ShopSubscriptionSpawner()
        {
        }

        void Start()
        {
            GameObject banner = Game.instance.assets.CloneGameObject("shop_subscription");
            banner.transform.SetParent(transform, false);
        }

        void OnDestroy()
        {
            Utils.DestroyChildren(transform, true);
        }
    }
}
