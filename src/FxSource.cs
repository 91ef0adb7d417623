/*
 * Exposes one public Transform field, fxSource, for other components.
 */
using UnityEngine;

namespace Bellanor
{
    public class FxSource : MonoBehaviour
    {
        #region Public Properties

        public Transform fxSource;

        #endregion Public Properties
    }
}
