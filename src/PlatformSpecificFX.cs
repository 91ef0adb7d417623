/*
 * Deactivates its GameObject when the app runs on any platform in BlacklistedPlatforms, checking
 * in Awake and again in every Update.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
    public class PlatformSpecificFX : MonoBehaviour
    {
        #region Public members
        public List<RuntimePlatform> BlacklistedPlatforms = new List<RuntimePlatform>();
        #endregion

        void Awake()
        {
            UpdateActiveState();
        }
        
        void Update()
        {
            UpdateActiveState();
        }

        private void UpdateActiveState()
        {
            if (BlacklistedPlatforms.Contains(Application.platform))
                gameObject.SetActive(false);
        }
    }
}
