/*
 * A view that, each time it is shown, clones a chest control from the prefab into the chest panel,
 * wires it to the spawn point and camera, and destroys it when hidden.
 */
using UnityEngine;

namespace Bellanor
{
    public class ViewChest : View
    {
        public Transform spawnPoint;
        public ChestCamera chestCamera;
        public RectTransform chestPanel;
        public ChestControl chestPrefab;

        private ChestControl _chestControl;

        public InventoryItemProxy iip { get; set; }

        protected override void OnViewInit()
        {
        }

        protected override void OnViewShow()
        {
            base.OnViewShow();
            _chestControl = Control.Clone<ChestControl>(chestPrefab, false);
            _chestControl.SetParent(chestPanel);
            // Takes the chest that Game marked for opening and clears the mark, so a later show
            // does not pick up the same chest.
            _chestControl.inventoryChest = Game.instance.currentChestOpening;
            Game.instance.currentChestOpening = null;
            _chestControl.spawnPoint = spawnPoint;
            _chestControl.chestCamera = chestCamera;
        }

        protected override void OnViewHide()
        {
            Control.Destroy(_chestControl);
        }

        protected override void OnViewShutdown()
        {
        }
    }
}
