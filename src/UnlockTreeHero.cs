/*
 * Shows a hero head with a speech bubble in the unlock tree. A static field holds the last hero
 * whose bubble was opened, so opening one bubble closes the previous one across all instances.
 * Grayout desaturates the head and hides the bubble text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{  
    public class UnlockTreeHero : MonoBehaviour
    {
        public Image heroHeadImage;
        public GameObject bubble;
        public TextMeshProUGUI bubbleText;

        private static UnlockTreeHero _currentSelectedHero = null;

        public void ShowBubble()
        {
            if (_currentSelectedHero != null)
            {
                _currentSelectedHero.bubble.SetActive(false);
            }

            bubble.SetActive(true);
            _currentSelectedHero = this;
        }

        public void Grayout()
        {
            // Copying the material first keeps the desaturation off other images that share the
            // original.
            heroHeadImage.material = Instantiate(heroHeadImage.material) as Material;
            heroHeadImage.material.shader = Shader.Find("Custom/UiDesaturate");
            heroHeadImage.material.SetFloat("_Amount", 1f);
            heroHeadImage.material.SetFloat("_Contrast", 0.5f);
            bubbleText.text = "???";
        }
    }
}
