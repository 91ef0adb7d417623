/*
 * Shows a clickable bubble over a module while the module's resource bin holds a positive quantity
 * and the resource can be stored, and sends a StoreResource server command on click. The module
 * setter finds the Resource and the module's Bin and subscribes QuantityOnChange to both. Start
 * sets up the sprite, command and collider, hides the bubble and calls InitBin. QuantityOnChange
 * also runs on user modifier changes and on OnEnable; it fades the bubble in or out and plays a
 * store effect when the quantity drops. The isVisible setter keeps the collider, the child sprite
 * and the flag in step.
 */
using System;
using UnityEngine;
using System.Linq;

namespace Bellanor
{
public class ModuleResourceBubble : InputBehaviour
{
    private bool               _isVisible;
    private ServerCommand      _command;
    private Resource           _resource;
    private Animation          _animation;
    private Bin                _bin;
    private SpriteRenderer     _bubbleSprite;
    private Module             _module;
    private BoxCollider2D      _collider;
    private long               _lastQuantity;

    /// <summary>
    /// Fired after a store command is sent, not after the server replies.
    /// </summary>
    public Action              onStoreResource;

    public Module module
    {
        get { return _module; }
        set
        {
            // Unhooks the old module's handlers first, so reassigning never stacks subscriptions;
            // OnDestroy relies on this by setting module to null.
            if (_module != null)
            {
                if (_bin  != null)      _bin.Quantity.onChange      -= QuantityOnChange;
                if (_resource != null)  _resource.Stored.onChange   -= QuantityOnChange;
            }

            _module = value;

            if (_module != null)
            {
                // The resource is looked up only once; later module assignments keep using the
                // first one.
                if (_resource == null)
                {
                    _resource = Game.instance.user.FindResourceByUid(module.Data.resource);
                }

                // An empty Id or no matching bin leaves _bin null; SingleOrDefault throws if two
                // bins share the Id.
                _bin = module.Id != string.Empty ? _resource.Bins.SingleOrDefault(x => x.Id == module.Id) : null;

                // Handlers are only attached when a bin exists, so without one the bubble never
                // reacts to changes.
                if (_bin != null)
                {
                    _resource.Stored.onChange += QuantityOnChange;
                    _bin.Quantity.onChange += QuantityOnChange;
                }
            }
        }
    }

    string _fadeInAnim  = "BubbleResourceIn";
    string _idleAnim    = "BubbleResourceIdle";
    string _fadeOutAnim = "BubbleResourceOut";

    protected override void Start()
    {
        base.Start();
        var sprite = transform.GetChild(0).GetComponent<SpriteRenderer>();
        // Reads module.Data, so module must be assigned before Start runs.
        sprite.sprite = Game.instance.assets.GetTexture(module.Data.resource);
        sprite.transform.localScale = Vector3.one;

        _animation = GetComponent<Animation>();
        _command   = new ServerCommand();
        _collider  = GetComponent<BoxCollider2D>();

        transform.localScale = new Vector3(0, 0, 1);
        // The isVisible setter touches _collider and child 0, so it must come after the collider
        // is fetched above.
        isVisible = false;

        Game.instance.user.Modifier.onChange += OnModifierChange;
        _bubbleSprite = GetComponent<SpriteRenderer>();
        InitBin();
    }

    public void InitBin()
    {
        if (_resource == null || _bin == null)
        {
            return;
        }
        if ((long) _bin.Quantity > 0 && _resource.CanStore())
        {
            FadeIn();
        }
        // Baseline for QuantityOnChange, which compares against it to detect a drop in quantity.
        _lastQuantity = _bin.Quantity.value;
    }

    void OnDestroy()
    {
        module = null;
        Game.instance.user.Modifier.onChange -= OnModifierChange;
    }

    void OnEnable()
    {
        if (_resource != null)
        {
            // Catches up on changes missed while inactive, since QuantityOnChange ignores events
            // when the object is not active in the hierarchy.
            QuantityOnChange(null, null);
        }
    }

    public void FadeIn()
    {
        // When the user cannot collect, nothing happens and isVisible keeps its old value.
        if (!Game.instance.user.CanCollectResources()) return;

        transform.GetChild(0).gameObject.SetActive(true);

        // Coroutines cannot start on inactive objects, so only the animation is skipped;
        // visibility is still set.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(AnimationUtils.PlayWithOptions(_animation, _fadeInAnim,
                () => _animation.Play(_idleAnim, PlayMode.StopAll)));
        }
        isVisible = true;
    }

    void OnModifierChange(object sender, CallbackArg e)
    {
        QuantityOnChange(null, null);
    }

    void QuantityOnChange(object sender, CallbackArg e)
    {
        if (gameObject.activeInHierarchy && _bin != null)
        {
            if ((long) _bin.Quantity > 0 && _resource.CanStore())
            {
                if (!isVisible)
                {
                    FadeIn();
                }
                else
                {
                    _animation.Play(_idleAnim, PlayMode.StopAll);
                }
            }
            else if (isVisible)
            {
                if ((long) _bin.Quantity == 0 || !_resource.CanStore())
                {
                    FadeOut();
                }
            }

            // A drop plays the store effect for the difference: going from 50 to 20 sends 30. A
            // rise only moves the baseline.
            if (_lastQuantity > _bin.Quantity)
            {
                Game.instance.fxManager.StoreResource(_resource, transform.GetChild(0), _lastQuantity - _bin.Quantity);
            }
            _lastQuantity = _bin.Quantity.value;
        }
    }

    protected override void OnInputMouseUpAsButton()
    {
        // Clicks do nothing while the resource cannot be stored.
        if (_resource.CanStore())
        {
            StoreResource();
        }
    }

    public void StoreResource()
    {
        if (!Game.instance.user.CanCollectResources()) return;
        
        // While a request is pending, further clicks send nothing. Each send asks to store the
        // whole current bin quantity.
        if (!_command.isInCall)
        {
            _command.Send("command", "StoreResource",
                "resource", _resource.Uid,
                "moduleId", module.Id,
                "amount", _bin.Quantity.value);
            Game.instance.soundManager.PlaySound(eSoundId.eSFX_ResourceCollect, _resource.Uid,
                eSoundId.eSFX_GenericItemSelect);

            if (onStoreResource != null)
                Utils.Fire(onStoreResource);
        }
    }

    public void FadeOut()
    {
        isVisible = false;
        _animation.Play(_fadeOutAnim, PlayMode.StopAll);
        // Child 0 holds the resource sprite and is required by isVisible and FadeIn.
        Debug.Assert(transform.childCount > 0, "Resource Bubble broken");
        if (_bubbleSprite != null)
        {
           _bubbleSprite.enabled = true;
        }
    }

    public bool isVisible
    {
        get { return _isVisible; }
        internal set
        {
            _collider.enabled = value;
            transform.GetChild(0).gameObject.SetActive(value);
            _isVisible        = value;
        }
    }
}
}
