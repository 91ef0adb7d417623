/*
 * Rank display references: icon loader, rank number text and glow.
 */
using TMPro;
using UnityEngine;

namespace Bellanor
{
    public class PvPRankControl : Control
    {
        public ImageLoader rankImage;
        public TextMeshProUGUI rank;
        public UIGlow glow;
    }
}
