/*
 * Lets the player preview a wall texture over a run of wall tiles on one edge of the current shop
 * floor, then apply it. Wall tiles are registered into a sparse grid by iso position. StartPaint
 * grabs the preview material, and InitPos reads the floor bounds and puts the preview at the
 * mouse. Update then moves the preview (place mode) or resizes it from a handle drag (scale mode)
 * until the left button is released. _flipped picks the edge: unflipped runs along y at x =
 * _layoutMax.x, and flipped runs along x at y = _layoutMax.y. Apply copies the preview texture
 * onto every registered tile under the preview and resets the width to one tile.
 */
using UnityEngine;
using Tilemap = Bellanor.SparseCollections.Sparse2DMatrix<int, int, Bellanor.PickableMesh>;

namespace Bellanor
{
    public class WallPainter : BasePainter
    {
        public ViewShop viewShop;
        public WallMesh wall;
        public WallMesh wallContour;
        public WallMesh wallShadow;
        public WallMesh painterCollider;
        public IsoPlacementGfxTile placement;
        public IsoPlacementGfxTile leftController;
        public IsoPlacementGfxTile rightController;

        /// <summary>
        /// Mouse iso position at drag start. Moves and resizes are computed as offsets from it.
        /// </summary>
        Vector2i _startIsoMousePos = default(Vector2i);

        //Wall painter
        int _scaleStartSize = 0;
        Vector2i _startPos = default(Vector2i);

        private enum WallPainterMode
        {
            ePlaceWallMode,
            eScaleWallMode,
            eIdleMode
        }

        int _minX, _minY;
        int _maxX, _maxY;

        /// <summary>
        /// Wall tiles keyed by iso x and y, filled through RegisterWall and read by Apply and
        /// GetTilesPlacement.
        /// </summary>
        Tilemap _walls = new Tilemap();

        WallPainterMode _mode = WallPainterMode.eIdleMode;
        Material _tilesMaterial;
        PainterController.PainterControllerDirection _scaleDirection;

        /// <summary>
        /// Floor bounds from InitPos: the origin, and the origin plus the floor's gfx size. The
        /// editable walls lie on the max column and the max row.
        /// </summary>
        Vector2i _layoutMin = default(Vector2i);
        Vector2i _layoutMax = default(Vector2i);
        Animator _animator;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void RegisterWall(Vector2i pos, GameObject tile)
        {
            PickableMesh p = tile.GetComponent<PickableMesh>();
            _walls[pos.x, pos.y] = p;
        }

        public override void StartPaint()
        {
            if (_tilesMaterial == null)
            {
                // The material is fetched once and kept, so SetTexture needs StartPaint to have
                // run first.
                _tilesMaterial = wall.GetComponent<MeshRenderer>().material;
            }
            InitPos(true);
        }

        public override void SetTexture(Texture tex)
        {
            _tilesMaterial.mainTexture = tex;
        }

        public override void Apply()
        {

            if (!_flipped)
            {
                // Unflipped, the covered tiles are x = placement x and y from placement y up to y
                // + width - 1; positions with no registered tile are skipped. For example,
                // placement (8,2) with width 3 covers (8,2), (8,3) and (8,4).
                for (int i = placement.isoPos.y; i < (wall.isoWidth + placement.isoPos.y); i++)
                {
                    if (_walls.ContainsKey(placement.isoPos.x, i))
                    {
                        _walls[placement.isoPos.x, i].SetTexture(_tilesMaterial.mainTexture);
                    }
                }
            }
            else
            {
                // Flipped, the same walk runs along x on the row y = placement y.
                for (int i = placement.isoPos.x; i < (wall.isoWidth + placement.isoPos.x); i++)
                {
                    if (_walls.ContainsKey(i, placement.isoPos.y))
                    {
                        _walls[i, placement.isoPos.y].SetTexture(_tilesMaterial.mainTexture);
                    }
                }
            }
            _animator.SetTrigger("apply");
            // After applying, the preview shrinks back to a single tile.
            ResetPlacement();
        }

        public override void ResetPlacement()
        {
            UpdateMeshes(1);
        }

        public override string GetTilesPlacement()
        {
            string final = string.Empty;

            // The result concatenates one customization identifier per wall tile. It first walks
            // the row y = origin.y + gfxSizeY for each x, then the column x = origin.x + gfxSizeX
            // for each y. Each texture name loses its first four characters before the lookup, so
            // every one of these positions needs a registered tile and a matching map entry.
            for (int i = 0; i < viewShop.currentFloor.gfxSizeX; i++)
            {
                Vector2i pos = new Vector2i(i, viewShop.currentFloor.gfxSizeY) + viewShop.currentFloor.origin;
                string textureName = _walls[pos.x, pos.y].textureName.Substring(4);
                final += Game.instance.data.ShopCustomizationsMap[textureName].identifier;
            }

            for (int i = 0; i < viewShop.currentFloor.gfxSizeY; i++)
            {
                Vector2i pos = new Vector2i(viewShop.currentFloor.gfxSizeX, i) + viewShop.currentFloor.origin;
                string textureName = _walls[pos.x, pos.y].textureName.Substring(4);
                final += Game.instance.data.ShopCustomizationsMap[textureName].identifier;
            }

            return final;
        }

        /// <summary>
        /// false means the wall column at x = _layoutMax.x; true means the wall row at y =
        /// _layoutMax.y.
        /// </summary>
        bool _flipped = false;
        public override void Flip(bool updateCamera)
        {
            _flipped = !_flipped;

            // The painter is mirrored by negating its x scale, so the same meshes face the other
            // edge.
            transform.localScale = new Vector3(_flipped ? -1 : 1, 1, 1);

            if (!_flipped)
            {
                wall.isoWidth = Mathf.Min(wall.isoWidth, _layoutMax.y - _layoutMin.y);
                // The old x becomes the new y, clamped so the wall still fits. For example, a
                // flipped placement (3,6) with width 2 and _layoutMax (8,6) becomes y = min(3, 6 -
                // 2) = 3, x = 8, giving (8,3). The flipped branch below mirrors this.
                placement.isoPos.y = Mathf.Min(placement.isoPos.x, _layoutMax.y - wall.isoWidth);
                placement.isoPos.x = _layoutMax.x;
            }
            else
            {
                wall.isoWidth = Mathf.Min(wall.isoWidth, _layoutMax.x - _layoutMin.x);
                placement.isoPos.x = Mathf.Min(placement.isoPos.y, _layoutMax.x - wall.isoWidth);
                placement.isoPos.y = _layoutMax.y;
            }

            placement.isoPos.Max(_layoutMin);

            // Meshes are rebuilt with the width clamped above.
            UpdateMeshes(wall.isoWidth);

            // InitPos re-reads the floor only after SetDirty. Otherwise it only resets the drag
            // anchors, shows the painter and, if asked, moves the camera.
            InitPos(updateCamera);
        }

        public override void OnControllerDown(PainterController.PainterControllerDirection direction)
        {
            // A handle drag switches to scale mode. Start width, position and mouse are recorded
            // for GetIsoPosAndSize, and the camera is locked for the drag.
            _mode = WallPainterMode.eScaleWallMode;
            _startIsoMousePos = viewShop.currentFloor.GetFloorIsoPosFromMouse();
            _scaleStartSize = wall.isoWidth;
            _startPos = placement.isoPos;
            _scaleDirection = direction;
            IsoCamera.currentIsoCam.cameraMode = IsoCamera.CameraMode.Locked;
        }

        /// <summary>
        /// Stops a flip from repeating every frame while the mouse rests on the other edge. A new
        /// flip is allowed once the mouse offset from the drag anchor is non-zero, since integer
        /// offsets give a square length of 0 or at least 1.
        /// </summary>
        bool _canFlipAgain = true;
        void Update()
        {
            switch (_mode)
            {
                case WallPainterMode.ePlaceWallMode:
                    Vector2i currentIsoMousePos = viewShop.currentFloor.GetFloorIsoPosFromMouse();

                    // Dragging onto the other edge's line (y = _layoutMax.y when unflipped, x =
                    // _layoutMax.x when flipped) flips the edge instead of moving along it. &&
                    // binds tighter than ||, which gives the two intended pairs.
                    if (!_flipped && currentIsoMousePos.y == _layoutMax.y ||
                        _flipped && currentIsoMousePos.x == _layoutMax.x)
                    {
                        if (_canFlipAgain)
                        {
                            _canFlipAgain = false;
                            Flip(false);
                        }
                        return;
                    }

                    Vector2i deltaMouse = currentIsoMousePos - _startIsoMousePos;
                    // New placement is the placement at drag start plus the mouse movement in
                    // tiles.
                    placement.isoPos = _startPos + deltaMouse;
                    placement.isoPos.Max(_layoutMin);

                    if(deltaMouse.SquareLenght() >= 1)
                    {
                        _canFlipAgain = true;
                    }

                    if (!_flipped)
                    {
                        // Keeps the wall inside the layout max minus its width, then pins x back
                        // onto the wall column. The flipped branch pins y onto the wall row
                        // instead.
                        placement.isoPos.Min(_layoutMax - new Vector2i(wall.isoWidth, wall.isoWidth));
                        placement.isoPos.x = (viewShop.currentFloor.gfxSizeX) + viewShop.currentFloor.origin.x;
                    }
                    else
                    {
                        placement.isoPos.Min(_layoutMax - new Vector2i(wall.isoWidth, wall.isoWidth));
                        placement.isoPos.y = (viewShop.currentFloor.gfxSizeY) + viewShop.currentFloor.origin.y;
                    }

                    placement.PlaceFromIsoPos();
                    break;
                case WallPainterMode.eScaleWallMode:
                    Vector2i posA;
                    int sizeA;
                    Vector2i deltaMouseA = viewShop.currentFloor.GetFloorIsoPosFromMouse() - _startIsoMousePos;

                    // Scale mode sets the placement from the handle result, then rebuilds all
                    // meshes at the new width.
                    GetIsoPosAndSize(deltaMouseA, out posA, out sizeA);
                    placement.isoPos = posA;
                    placement.isoPos.Max(_layoutMin);

                    UpdateMeshes(sizeA);
                    break;

            }

            // Releasing the left button ends any drag, after this frame's move or resize has
            // already been applied.
            if (Input.GetMouseButtonUp(0))
            {
                _mode = WallPainterMode.eIdleMode;
            }
        }

        /// <summary>
        /// All four meshes take the same width so the preview, its contour, its shadow and the pick
        /// collider stay aligned. The right handle is then moved to the far end.
        /// </summary>
        void UpdateMeshes(int newSize)
        {
            placement.PlaceFromIsoPos();
            wall.isoWidth = newSize;
            wall.UpdateMeshAndCollider();
            wallContour.isoWidth = newSize;
            wallContour.UpdateMeshAndCollider();
            wallShadow.isoWidth = newSize;
            wallShadow.UpdateMeshAndCollider();
            painterCollider.isoWidth = newSize;
            painterCollider.UpdateMeshAndCollider();

            UpdateControllers();
        }

        bool _initialized = false;
        public void SetDirty()
        {
            // Makes the next InitPos read the floor bounds again and re-place the preview at the
            // mouse.
            _initialized = false;
        }

        /// <summary>
        /// Initializes the pos.
        /// </summary>
        void InitPos(bool updateCamera)
        {
            if (!_initialized)
            {
                Vector2i mouseFloor = viewShop.currentFloor.GetFloorIsoPosFromMouse();

                _layoutMin = viewShop.currentFloor.origin;
                _layoutMax = _layoutMin + new Vector2i(viewShop.currentFloor.gfxSizeX, viewShop.currentFloor.gfxSizeY);

                if (!_flipped)
                {
                    // The starting placement sits on the edge for the current flip state, at the
                    // mouse's coordinate along it.
                    placement.isoPos = new Vector2i(_layoutMax.x, mouseFloor.y);
                }
                else
                {
                    placement.isoPos = new Vector2i(mouseFloor.x, _layoutMax.y);
                }

                _initialized = true;

                UpdateMeshes(1);
                // Order matters: UpdateMeshes places the preview before the origin clamp, so it is
                // placed again after clamping.
                placement.isoPos.Max(_layoutMin);
                placement.PlaceFromIsoPos();
            }

            // Both anchors are reset to the placement itself, not to the mouse.
            _startPos = placement.isoPos;
            _startIsoMousePos = placement.isoPos;
            gameObject.SetActive(true);

            if (updateCamera)
            {
                // Moves the camera to the wall's world position and keeps the current zoom.
                IsoCamera.currentIsoCam.SetWantedZoomAndPosition(IsoCamera.currentIsoCam.zoom, wall.transform.position.x, wall.transform.position.y, 5f);
            }
        }

        override protected void OnInputMouseUpAsButton()
        {
            _mode = WallPainterMode.eIdleMode;
        }

        override protected void OnInputMouseUpAfterDrag()
        {
            _mode = WallPainterMode.eIdleMode;
        }

        override protected void OnInputMouseDown()
        {
            // Pressing on the painter starts moving it along its edge, with the camera locked.
            _mode = WallPainterMode.ePlaceWallMode;
            IsoCamera.currentIsoCam.cameraMode = IsoCamera.CameraMode.Locked;

            _startIsoMousePos = viewShop.currentFloor.GetFloorIsoPosFromMouse();
            _startPos = placement.isoPos;
        }

        /// <summary>
        /// The left handle moves the start and keeps the far end fixed. Unflipped, a y drag of d
        /// moves the start to startY + d, clamped to at least the layout min and at most startY +
        /// size - 1, and the width shrinks by the amount moved. For example, start y 2 and size 4:
        /// a drag of -1 gives y 1 and size 5, and a drag of +5 clamps to y 5 and size 1.
        /// </summary>
        void GetIsoPosAndSize(Vector2i deltaMouse, out Vector2i newPos, out int newSize)
        {

            newPos = _startPos;
            newSize = _scaleStartSize;
            switch (_scaleDirection)
            {
                case PainterController.PainterControllerDirection.eLeft:
                    if (!_flipped)
                    {
                        newPos = _startPos + new Vector2i(0, deltaMouse.y);
                        newPos.Max(_layoutMin);
                        newPos.Min(_startPos + new Vector2i(0, _scaleStartSize - 1));

                        int deltaPos = newPos.y - _startPos.y;
                        newSize = _scaleStartSize - deltaPos;
                    }
                    else
                    {
                        newPos = _startPos + new Vector2i(deltaMouse.x, 0);
                        newPos.Max(_layoutMin);
                        newPos.Min(_startPos + _scaleStartSize - new Vector2i(1, 0));

                        int deltaPos = newPos.x - _startPos.x;
                        newSize = _scaleStartSize - deltaPos;
                    }
                    break;
                case PainterController.PainterControllerDirection.eRight:
                    if (!_flipped)
                    {
                        // The right handle keeps the start and changes the width by the drag, from
                        // 1 up to the distance to the layout max. For example, start y 3, max 8,
                        // size 2 and a drag of +10 give min(12, 5) = 5.
                        newSize = _scaleStartSize + deltaMouse.y;
                        newSize = Mathf.Max(newSize, 1);
                        int floorLimitAddRight = _layoutMax.y - _startPos.y;
                        newSize = Mathf.Min(newSize, floorLimitAddRight);
                    }
                    else
                    {
                        newSize = _scaleStartSize + deltaMouse.x;
                        newSize = Mathf.Max(newSize, 1);
                        int floorLimitAddRight = _layoutMax.x - _startPos.x;
                        newSize = Mathf.Min(newSize, floorLimitAddRight);
                    }

                    break;
            }

        }

        /// <summary>
        /// Computes a box around the placement, extended by the wall width in both directions on
        /// both axes. For example, placement (8,3) with width 2 gives x 6..10 and y 1..5. The
        /// ±10000 starting values are replaced by the first comparison.
        /// </summary>
        void UpdateBoundingBox()
        {
            _minX = _minY = 10000;
            _maxX = _maxY = -10000;

            _maxX = Mathf.Max(_maxX, placement.isoPos.x);
            _maxX = Mathf.Max(_maxX, placement.isoPos.x + wall.isoWidth);
            _maxX = Mathf.Max(_maxX, placement.isoPos.x - wall.isoWidth);

            _maxY = Mathf.Max(_maxY, placement.isoPos.y);
            _maxY = Mathf.Max(_maxY, placement.isoPos.y + wall.isoWidth);
            _maxY = Mathf.Max(_maxY, placement.isoPos.y - wall.isoWidth);

            _minX = Mathf.Min(_minX, placement.isoPos.x);
            _minX = Mathf.Min(_minX, placement.isoPos.x + wall.isoWidth);
            _minX = Mathf.Min(_minX, placement.isoPos.x - wall.isoWidth);

            _minY = Mathf.Min(_minY, placement.isoPos.y);
            _minY = Mathf.Min(_minY, placement.isoPos.y + wall.isoWidth);
            _minY = Mathf.Min(_minY, placement.isoPos.y - wall.isoWidth);
        }

        void UpdateControllers()
        {
            // The right handle's iso position is (0, width), the same offset along y as the wall's
            // far end.
            rightController.isoPos = new Vector2i(0, wall.isoWidth);
            rightController.PlaceFromIsoPos();
        }
    }
}
