using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor{
    /// <summary>
    /// Displays one building card of the unlock tree. It spawns hero and worker icons as children
    /// offset along x, can desaturate the card for locked buildings, and shows an incoming arrow
    /// with an optional level label.
    /// </summary>
    public class UnlockTreeBuilding : MonoBehaviour {
        public TextMeshProUGUI buildingName;
        public Image image;
        public GameObject heroPrefab;
        public GameObject workerPrefab;
        public GameObject unlockTreeArrow;
        public GameObject arrowLevelRoot;
        public TextMeshProUGUI arrowLevelText;
        
        /// <summary>
        /// Counts every icon added, heroes and workers alike, and sets each one's horizontal
        /// offset.
        /// </summary>
        private int _numHeroUnlock = 0;
	
        public void AddUnlockHero(string headName, string name, bool locked) {
            AddUnlockInternal(heroPrefab, headName, name, locked);
        }

        public void AddUnlockWorker(string headName, string name, bool locked) {
            AddUnlockInternal(workerPrefab, headName, name, locked);
        }

        /// <summary>
        /// Worker icons are read through UnlockTreeHero too, so both prefabs need that component.
        /// Passing false to SetParent keeps the prefab's local layout under this card, and the head
        /// sprite is looked up as headName plus "_head".
        /// </summary>
        private void AddUnlockInternal(GameObject objectPrefab, string headName, string name, bool locked) {
            // create item obj
            GameObject obj = Instantiate(objectPrefab) as GameObject;
            UnlockTreeHero unlockTreeHero = obj.GetComponent<UnlockTreeHero>();

            // set position
            unlockTreeHero.transform.SetParent(transform, false);

            // set data
            unlockTreeHero.heroHeadImage.sprite = Game.instance.assets.GetTexture(headName + "_head");
            unlockTreeHero.gameObject.SetActive(true);
            // Each icon moves by its index times 0.5 on x: the first stays in place and the third
            // moves 1.0.
            unlockTreeHero.transform.Translate((_numHeroUnlock++) * 0.5f, 0.0f, 0.0f);
            unlockTreeHero.bubbleText.text = name;

            if(locked)
            {
                unlockTreeHero.Grayout();
            }
        }

        public void Grayout() {
            // The material is copied first so the desaturate settings do not change other images
            // sharing it. The building name is hidden as well.
            image.material = Instantiate(image.material) as Material;
            image.material.shader = Shader.Find("Custom/UiDesaturate");
            image.material.SetFloat("_Amount", 1f);
            image.material.SetFloat("_Contrast", 0.5f);  
            buildingName.gameObject.SetActive(false);
        }

        /// <summary>
        /// A level of -1, the default, shows only the arrow. Any other value also shows its number,
        /// so 3 displays "3".
        /// </summary>
        public void SetArrowEnbale(int level = -1) {
            unlockTreeArrow.SetActive(true);
            if(level != -1)
            {
                arrowLevelRoot.SetActive(true);
                arrowLevelText.text = "" + level;
            }
        }
    }
}
