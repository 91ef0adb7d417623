/*
 * Root object of a placed module; stores it with FX then destroys itself, or forwards upgrade FX
 * to its child.
 */
using UnityEngine;

namespace Bellanor
{
    public class GameModuleRoot : MonoBehaviour
    {
        public void StoreModule()
        {
            Game.instance.fxManager.StoreModule(GetComponentInChildren<SpriteRenderer>());
            Game.instance.DestroyObject(gameObject);
        }

        public void PlayUpgradeFx()
        {
            GetComponentInChildren<GameModule>().PlayUpgradeFx();
        }
    }
}
