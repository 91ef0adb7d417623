using UnityEngine;
using System.Collections.Generic;
using Bellanor;

/// <summary>
/// Find all gameobjects with animation under this transform
/// and play ModuleFootPrintAnim on each of them until it's finished.
/// Once all animations are finished, the gameObject is set
/// to inactive to avoid further updates.
/// </summary>
public class ModuleFootprintAnimRoot : MonoBehaviour
{
    private List<Animation> _activeAnims;

    /// <summary>
    /// Every direct child needs an Animation, because GetComponent returns null without one.
    /// </summary>
    void OnEnable()
    {
        _activeAnims = new List<Animation>();
        foreach(Transform child in transform)
        {
            var anim = child.gameObject.GetComponent<Animation>();
            _activeAnims.Add(anim);

            // Play immediately, then queue extra plays so the animation lasts longer.
            anim.PlayQueued("ModuleFootPrintAnim", QueueMode.PlayNow, PlayMode.StopAll);
            for(int i = 0; i < 2; ++i)
                anim.PlayQueued("ModuleFootPrintAnim");
        }
    }

    static bool AnimFinished(Animation anim)
    {
        return !anim.isPlaying;
    }

    void Update()
    {
        // Remove finished animations from list
        _activeAnims.RemoveAll(AnimFinished);

        // No more anim. Destroy childrens & deactivate.
        if (_activeAnims.Count == 0)
        {
            Utils.DestroyChildren(transform, true);
            gameObject.SetActive(false);
        }
    }
}
