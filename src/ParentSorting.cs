/*
 * Keeps a renderer or Canvas sorted with its parent. The parent is an IsoSorting found in OnEnable
 * from sortingParent or the transform parent, or failing that a plain parent Renderer. LateUpdate
 * runs after the IsoSorting Update, copies its Z plus a half-step offset and its sortingOrder, and
 * writes them only when they change.
 */
using UnityEngine;

namespace Bellanor
{
[ExecuteInEditMode]
public class ParentSorting : MonoBehaviour
{
    /// <summary>
    /// Each unit shifts Z by half of Z_LAYER_OFFSET: an offset of 1 places this object 0.1 from the
    /// parent's Z.
    /// </summary>
    public int SortingOffset = 1;
    public GameObject sortingParent;
    public IsoSorting _parentIsoSort;

    public int lastFrameSorting;

    /// <summary>
    /// Far-off start value so the first LateUpdate always writes Z.
    /// </summary>
    private float _lastFrameZ = -100000000000000000;
    private Canvas _canvas;

    void Start()
    {
        _canvas = GetComponent<Canvas>();
        // Repeats the parent lookup from OnEnable.
        OnEnable();
    }

    void OnDestroy()
    {
        sortingParent = null;
        _parentIsoSort = null;
        _canvas = null;
    }
    
    void LateUpdate()
    {
        if (sortingParent == null && transform.parent == null && _parentIsoSort == null)
        {
            return;
        }

        // If _parentIsoSort is null, the early return above ensures sortingParent or
        // transform.parent is set, so parent is not null below.
        GameObject parent = sortingParent;
        if (parent == null && transform.parent != null)
        {
            parent = transform.parent.gameObject;
        }

        float newZ = _lastFrameZ;
        if (_parentIsoSort != null)
        {
            newZ = _parentIsoSort.transform.position.z + SortingOffset * IsoSorting.Z_LAYER_OFFSET * 0.5f;
        }
        else if (parent.renderer != null)
        {
            newZ = parent.transform.position.z + SortingOffset * IsoSorting.Z_LAYER_OFFSET * 0.5f;
        }
        if (_lastFrameZ != newZ)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, newZ);
            _lastFrameZ = newZ;
        }

        if (_parentIsoSort != null)
        {
            SetSortingOrder(_parentIsoSort.sortingOrder);
        }
        else if(parent.renderer != null)
        {
            // With a plain renderer parent the order is the parent's minus SortingOffset. With an
            // IsoSorting parent the order is copied unchanged.
            SetSortingOrder(parent.renderer.sortingOrder - SortingOffset);
        }
    }

    public void UpdateSorting()
    {
        LateUpdate();
    }
    
    private void SetSortingOrder(int order)
    {
        // A Renderer takes precedence over a Canvas; each is written only when its value differs.
        if (renderer != null)
        {
            if (renderer.sortingOrder != order)
            {
                renderer.sortingOrder = order;
            }
        }
        else if (_canvas != null)
        {
            if (_canvas.sortingOrder != order)
            {
                _canvas.sortingOrder = order;
            }
        }
        // Recorded even when neither a renderer nor a canvas exists.
        lastFrameSorting = order;
    }

    void OnEnable()
    {
        if (sortingParent != null)
        {
            _parentIsoSort = sortingParent.GetComponent<IsoSorting>();
        }
        if (_parentIsoSort == null && transform.parent != null)
        {
            _parentIsoSort = transform.parent.GetComponent<IsoSorting>();
        }
    }
}
}
