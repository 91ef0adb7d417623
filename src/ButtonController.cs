/*
 * Keeps a Unity UI Button, its Image, Shadow and Animation, and some extra images, text and
 * objects in step with whether the button is interactable. SetMaterial swaps the image and text
 * materials, toggles shadows and outlines, and shows or hides the listed objects. Components are
 * cached in Awake, but every accessor also fetches lazily, so properties work even when called
 * before Awake. Start applies the current state once and subscribes OnClick, which plays an
 * optional sound and a touch impact; OnDestroy unsubscribes. Setting interactable through this
 * class, rather than on Button directly, is what keeps the visuals matching.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Bellanor
{
    [RequireComponent( typeof( Button))]
    [RequireComponent( typeof( Image))]
    [RequireComponent( typeof( Shadow))]
    [RequireComponent( typeof( Animation))]
    [ExecuteInEditMode]
    public class ButtonController : UIBehaviour
    {
        public TMPro.TextMeshProUGUI            buttonText;
        public TMPro.TextMeshProUGUI            buttonTitle;
        /// <summary>
        /// When the button is not interactable, each of these gets the desaturate material and has
        /// any Shadow or Outline on its object disabled. When it is interactable again, their
        /// material is set to null rather than to an earlier one.
        /// </summary>
        public Image[]                          imagesToDesaturate;
        /// <summary>
        /// Each is made active exactly when the button is interactable.
        /// </summary>
        public GameObject[]                     gameobjectsToDisable;
        public bool                             playSound;
        public eSoundId                         sound;
        public TouchImpactControl.Type          touchImpactType;
        /// <summary>
        /// Font material for buttonText while not interactable; if it is unassigned, SetMaterial
        /// leaves the text material alone.
        /// </summary>
        public Material                         textDisabled;
        public Material                         desaturate;
        public AnimationClip                    buttonDown;
        public AnimationClip                    buttonUp;

        // cache unity components
        protected Image                         _image;
        protected Button                        _button;
        protected Shadow                        _shadow;
        /// <summary>
        /// Text material restored when interactable again; captured from buttonText on the first
        /// SetMaterial that touches text, or set through textMaterial.
        /// </summary>
        protected Material                      _textNormal;
        protected Animation                     _animation;

        // the shadow component on the button is disabled by default so we need this to
        //  know if we should reneable it when we set material or not
        private bool                            _isShadowEnabled;
        /// <summary>
        /// Image material restored when interactable; null when the image already carried the
        /// desaturate material at Awake.
        /// </summary>
        private Material                        _defaultMaterial;

        /// <summary>
        /// Routing through SetMaterial keeps images, text, shadows and listed objects consistent
        /// with the new state.
        /// </summary>
        public bool interactable { get { return this.button.interactable; } set { this.button.interactable = value; SetMaterial(); } }
        public string text       { get { return (buttonText != null) ? this.buttonText.text : null; } set { if (this.buttonText != null) this.buttonText.text = value; } }
        public string title      { get { return (buttonTitle != null) ? this.buttonTitle.text : null; } set { if (this.buttonTitle != null) this.buttonTitle.text = value; } }
        /// <summary>
        /// Setting it also makes it the material restored when the button is interactable again.
        /// </summary>
        public Material textMaterial  { get { return (buttonText != null) ? this.buttonText.fontSharedMaterial : null; } set { _textNormal = value; if (this.buttonText != null && this.interactable) this.buttonText.fontSharedMaterial = value; } }
        /// <summary>
        /// The title has no disabled material, so this applies at once whatever interactable is.
        /// </summary>
        public Material titleMaterial { get { return (buttonTitle != null) ? this.buttonTitle.fontSharedMaterial : null; } set { if (this.buttonTitle != null) this.buttonTitle.fontSharedMaterial = value; } }
        public Sprite sprite     { get { return this.image.sprite;} set { this.image.sprite = value; } }
        public SpriteState spriteState { get { return this.button.spriteState; } set { this.button.spriteState = value; } }
        public Button.ButtonClickedEvent onClick { get { return this.button.onClick; } }

        /// <summary>
        /// Lazy like the other component accessors, so code running before Awake, such as an early
        /// interactable assignment, still finds the component.
        /// </summary>
        public Button button
        {
            get
            {
                if( _button == null)
                {
                    _button = GetComponent<Button>();
                }

                return _button;
            }
        }
        
        public Image image
        {
            get
            {
                if( _image == null)
                {
                    _image = GetComponent<Image>();
                }
                
                return _image;
            }
        }
        
        public Shadow shadow
        {
            get
            {
                if( _shadow == null)
                {
                    _shadow = GetComponent<Shadow>();
                    // The authored enabled state must be read before SetMaterial overwrites
                    // shadow.enabled; reading it afterwards would record the overwritten value.
                    _isShadowEnabled = _shadow.enabled;
                }
                
                return _shadow;
            }
        }

        public Animation animation
        {
            get
            {
                if( _animation == null)
                {
                    _animation = GetComponent<Animation>();
                }
                
                return _animation;
            }
        }

        public string userData { get; set; }

        protected override void Awake()
        {
            base.Awake();

            _button      = GetComponent<Button>();
            _image       = GetComponent<Image>();
            // Example: if the prefab was saved disabled, the image already holds desaturate, so
            // null is stored and re-enabling falls back to the Image's default material.
            _defaultMaterial = (_image.material == this.desaturate) ? null : _image.material;
            // A shadow already read by SetMaterial keeps the authored state it recorded.
            if (_shadow == null)
            {
                _shadow      = GetComponent<Shadow>();
                _isShadowEnabled = _shadow.enabled;
            }
            _animation   = GetComponent<Animation>();
        }
        
        protected override void Start()
        {
            base.Start();

            // Applies the current interactable state once, since nothing else does until
            // interactable is set.
            this.SetMaterial();

            this.button.onClick.AddListener( OnClick);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Uses the field filled in Awake rather than the lazy getter.
            this._button.onClick.RemoveListener( OnClick);
        }

        protected void SetMaterial()
        {
            // A sprite-swap button with a disabled sprite lets the Button show that sprite, so the
            // image material and shadow are left as they are; all other buttons are desaturated
            // here.
            if ((button.transition != Selectable.Transition.SpriteSwap) || (button.spriteState.disabledSprite == null))
            {
                this.image.material = this.interactable ? _defaultMaterial : this.desaturate;
                // The shadow comes back only if it was enabled when first read, so an authored-off
                // shadow stays off.
                this.shadow.enabled = this.interactable && _isShadowEnabled;
            }

            if( this.buttonText != null && this.textDisabled != null)
            {
                // Captured only once, so later calls never record textDisabled as the normal
                // material.
                if( _textNormal == null)
                {
                    _textNormal = this.buttonText.fontSharedMaterial;
                }

                this.buttonText.fontSharedMaterial = this.interactable ? _textNormal : this.textDisabled;
            }

            foreach( Image image in imagesToDesaturate)
            {
                image.material          = this.interactable ? null : this.desaturate;

                Shadow  shadowComponent = image.gameObject.GetComponent<Shadow>();
                if( shadowComponent)
                {
                    shadowComponent.enabled = this.interactable;
                }

                Outline outlineComponent= image.gameObject.GetComponent<Outline>();
                if( outlineComponent)
                {
                    outlineComponent.enabled= this.interactable;
                }
            }

            foreach( GameObject gameobject in gameobjectsToDisable)
            {
                gameobject.SetActive( this.interactable);
            }
        }

        protected virtual void OnClick()
        {
            if( this.playSound)
            {
                Game.instance.soundManager.PlaySound( this.sound);
            }

            // The impact fires on every click, whatever playSound is.
            WindowManager.instance.touchImpactControl.Impact( this.touchImpactType);
        }
    }
}
