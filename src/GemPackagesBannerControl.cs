/*
 * Sets the banner's top text to the localized store offer string when it starts.
 */
using TMPro;

namespace Bellanor
{
    public class GemPackagesBannerControl : Control
	{
		public TextMeshProUGUI topText;

        protected override void Start() {
            base.Start();

            topText.text = Game.instance.text.GetText("offer_store", true, true, false);
        }
	}
}
