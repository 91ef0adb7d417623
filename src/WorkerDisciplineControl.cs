/*
 * Holds references to a discipline badge's background, icon and level text plus two colors;
 * Shutdown clears the icon sprite after the base shutdown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
    public class WorkerDisciplineControl : Control
    {
        public Image background;
        public Image disciplineImage;
        public TextMeshProUGUI disciplineLevel;
        public Color normal;
        public Color green;

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void Shutdown()
        {
            base.Shutdown();
            disciplineImage.sprite = null;
        }
    }
}
