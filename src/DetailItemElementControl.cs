/*
 * A single label and value row of the detail panel, which SetEmpty turns into a blank, faded
 * placeholder.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class DetailItemElementControl : Control
    {
        public TextMeshPro leftText;
        public TextMeshProUGUI rightText;
        public ImageLoader image;
        public Image background;

        public void SetEmpty()
        {
            image.gameObject.SetActive(false);
            leftText.text = string.Empty;
            rightText.text = string.Empty;
            // The material is copied so that lowering its alpha to 0.35 fades only this row and
            // not others sharing it.
            Material m = Instantiate(background.material) as Material;
            m.color = new Color(m.color.r, m.color.g, m.color.b, 0.35f);
            background.material = m;
        }
    }
}
