using UnityEngine;

namespace Bellanor
{
    /// <summary>
    /// Detail building collective boost view.
    /// </summary>
    public class DetailBuildingCollectiveBoostControl : Control
    {	
        /// <summary>
        /// The building image.
        /// </summary>
        public ImageLoader image;

        /// <summary>
        /// The building data and local.
        /// </summary>
        public TMPro.TextMeshProUGUI title;
        public TMPro.TextMeshProUGUI boost;
        public TMPro.TextMeshProUGUI description;
	}
}
