namespace Bellanor
{
    using UnityEngine;

    /// <summary>
    /// Automatic loader meant to cover most use-cases. Simply require.
    /// </summary>
    [RequireComponent(typeof(ImageLoader))]
    public class ImageLoaderAutomatic : Control
    {
        private ImageLoader _imageLoader;

        /// <summary>
        /// The required ImageLoader is cached in Awake so it is set before Start begins loading.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            _imageLoader = GetComponent<ImageLoader>();

        }

        /// <summary>
        /// Start runs once per component, so loading starts once and not again when the object is
        /// re-enabled.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            _imageLoader.LoadAsync();
        }
    }
}
