/*
 * Lists shop cards in a ListView and forwards the selected object to onGemsCardSelected.
 * RefreshItems picks starter or gem cards from packagesControl.isSpecialOffer, so packagesControl
 * must be assigned before Start, as GemPackagesControl does right after cloning.
 */
using System;
using UnityEngine;

namespace Bellanor
{
    public class GemPackageCardsControl : Control
    {
        public ListView listView;
        public GemPackageCardControl gemCardPrefab;
        public StarterPackageCardControl starterCardPrefab;
        public Action<object> onGemsCardSelected;

        public GemPackagesControl packagesControl { get; set; }

        protected override void Start()
        {
            base.Start();

            //initialize cards list
            listView.onObjectSelected += OnSelectedObjectChange;
            RefreshItems();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            listView.onObjectSelected -= OnSelectedObjectChange;
        }

        public void RefreshItems()
        {
            // Rows are cleared before the prefab is swapped, so starter and gem cards are not
            // mixed in one list.
            listView.DeleteAll();
            if (packagesControl.isSpecialOffer)
            {
                listView.itemPrefab = starterCardPrefab;
                
                // Four starter packages are looked up by fixed keys in this order, and only those
                // whose isValid holds are listed.
                var starterPackage = Game.instance.data.starterPackages["starter"];
                if(starterPackage.isValid)
                    listView.AddItem(starterPackage);

                starterPackage = Game.instance.data.starterPackages["warrior"];
                if(starterPackage.isValid)
                    listView.AddItem(starterPackage);
                
                starterPackage = Game.instance.data.starterPackages["ninja"];
                if(starterPackage.isValid)
                    listView.AddItem(starterPackage);

                starterPackage = Game.instance.data.starterPackages["wizard"];
                if(starterPackage.isValid)
                    listView.AddItem(starterPackage);
            }
            else
            {
                listView.itemPrefab = gemCardPrefab;
                foreach (GemPackageData pd in Game.instance.data.GemPackages)
                {
                    listView.AddItem(pd);
                }
            }
        }

        void OnSelectedObjectChange()
        {
            if (onGemsCardSelected != null)
            {
                // Passes the stored object itself, a StarterPackageData or a GemPackageData
                // depending on which list was built.
                Utils.Fire(onGemsCardSelected, listView.SelectedObject);
            }
        }
    }
}
