/*
 * Tags a store filter toggle with a key taken from its GameObject name.
 */
namespace Bellanor
{
    public class GemPackageFilterControl : Control
	{
		public ButtonToggleController selectionButton;

        public string filter {
            // Second underscore-separated part of the name, e.g. "Filter_gems" gives "gems"; a
            // name without '_' throws.
            get { return name.Split('_')[1]; }
        }

        protected override void Awake() {
            base.Awake();

            selectionButton.userData = filter;
        }
	}
}
