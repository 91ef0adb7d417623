/*
 * Gives an object a sprite sorting order and a Z depth based on where it sits in isometric space.
 * Start picks which sibling component supplies the footprint (GameModule, BaseAI or IsoPlacement),
 * and UpdateBounds turns it into the min/max rectangle. SortingManager reads min, max and
 * isSinglePoint, then writes isoDepth and isoLayer back. Update turns those into sortingOrder and
 * local Z each frame. OnEnable and OnDisable keep the object in the Bootstrap cache that the
 * manager walks; objects with no footprint fall back to ordering by world Y.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor
{
    [ExecuteInEditMode]
    public class IsoSorting : MonoBehaviour
    {
        /// <summary>
        /// Each isoLayer spans 25 sorting orders, and SortingOffset picks a slot inside it:
        /// isoLayer 3 with offset 2 gives 3*25+2 = 77.
        /// </summary>
        const int SORTING_LAYERS = 25;
        /// <summary>
        /// Z step per isoDepth, so depth 5 sits at Z -1.0; ParentSorting also uses half of it as
        /// its own step.
        /// </summary>
        public const float Z_LAYER_OFFSET = 0.2f;

        BaseAI _ai;
        GameModule _gameModule;
        IsoPlacement _isoPlacement;
        Renderer _renderer;

        public bool CanSort { get; set; }
        public float SortingOffset;
        /// <summary>
        /// Any non-zero value replaces the computed order in Update; zero means not forced.
        /// </summary>
        public int ForceSortingOrder;

        /// <summary>
        /// Corners of the object's rectangle in iso cells; for single-point objects min equals max.
        /// </summary>
        public Vector2 min;
        public Vector2 max;
        
        public bool isSinglePoint;
        public bool visited;

        /// <summary>
        /// Rebuilt by SortingManager every frame with the nodes that must be drawn before this one.
        /// </summary>
        public List<IsoSorting> _nodesBehind = new List<IsoSorting>();
        public int sortingOrder;
        public int isoDepth = 0;
        public int isoLayer = 0;

        /// <summary>
        /// Far-off start value so the first sortable Update always writes Z.
        /// </summary>
        float _lastFrameZ = -100000000000;

        public void OnEnable()
        {
            Bootstrap.RegisterObject(Bootstrap.ObjectCacheType.ActiveIsoSorting, this);
        }

        public void OnDisable()
        {
            Bootstrap.UnRegisterObject(Bootstrap.ObjectCacheType.ActiveIsoSorting, this);
        }

        public void UpdateBounds()
        {
            if (_gameModule != null)
            {
                min = new Vector2(_gameModule.IsoPosition.x, _gameModule.IsoPosition.y);
                max = min + new Vector2(_gameModule.sizeX, _gameModule.sizeY);
            }
            else if (_ai != null)
            {
                // AI agents have no size, so their iso position from the local transform is used
                // as a single point.
                Floor.GetIsoPosFromLocalPos(transform.localPosition, out min.x, out min.y);
                max = min;
                isSinglePoint = true;
            }
            else if (_isoPlacement != null && !_isoPlacement.lockPosition)
            {
                min = new Vector2(_isoPlacement.isoPos.x, _isoPlacement.isoPos.y);
                max = min + new Vector2(_isoPlacement.sizeX, _isoPlacement.sizeY);
            }
            else
            {
                if (renderer != null)
                {
                    // Fallback order from world Y: offset 0 at y 2 gives (0+2)*-10 = -20, while
                    // offset 3 at y 2 gives (-2.3+2)*-10 = 3, so higher objects get lower orders.
                    renderer.sortingOrder = (int) ((SortingOffset * -0.76666665f + transform.position.y) * -10f);
                }
                // With CanSort false the manager leaves this object out, and Update keeps using
                // the Y formula.
                CanSort = false;
            }
        }

        void Start()
        {
            CanSort = true;
            _renderer = GetComponent<Renderer>();

            if(gameObject.GetComponent<GameModule>() != null)
            {
                _gameModule = gameObject.GetComponent<GameModule>();
            }
            else if (GetComponent<BaseAI>() != null)
            {
                _ai = GetComponent<BaseAI>();
                isSinglePoint = true;
            }
            else if (GetComponent<IsoPlacement>() != null)
            {
                _isoPlacement = GetComponent<IsoPlacement>();
            }
            else
                CanSort = false;

            // Runs after the footprint component is chosen, because UpdateBounds branches on which
            // field was set.
            UpdateBounds();
        }

        void Update()
        {
            if (ForceSortingOrder != 0)
            {
                sortingOrder = ForceSortingOrder;
            }
            else
            {
                if (CanSort)
                {
                    sortingOrder = isoLayer * SORTING_LAYERS + (int) SortingOffset;
                    float newZ = isoDepth * -Z_LAYER_OFFSET;
                    // Z is only written when the depth actually changed, so the transform is not
                    // touched every frame.
                    if (_lastFrameZ != newZ)
                    {
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, newZ);
                        _lastFrameZ = newZ;
                    }
                }
                else
                {
                    sortingOrder = (int) ((SortingOffset * -0.76666665f + transform.position.y) * -10f);
                }
            }

            // The Renderer may be missing; sortingOrder is still kept for readers such as
            // ParentSorting.
            if (_renderer)
            {
                _renderer.sortingOrder = sortingOrder;
            }
        }
    }
}
