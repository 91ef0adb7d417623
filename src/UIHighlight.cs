/*
 * Switches the Animator bool UiTutorialHighlight through the write-only enableHighlight property.
 * The Animator is fetched in Start, so the property must not be set before Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class UIHighlight : MonoBehaviour {
    public bool enable = false;
    private Animator _animator;

    public bool enableHighlight {
        set {
            _animator.SetBool("UiTutorialHighlight", value);
        }
    }

    // Use this for initialization
    void Start() {
        _animator = this.GetComponent<Animator>();
    }

	public void Stop()
    {
        enable = false;
    }  
}
