/*
 * Represents one placed module on the isometric floor. It handles selecting it by click or long
 * press, dragging it tile by tile with the mouse, flipping it, and sending install, move, limbo
 * and upgrade commands to the server. The static _currentActivatModule allows at most one selected
 * module. The selectionMode and moveMode setters drive the arrows, glow and
 * floor.StartMoveModule/StopMoveModule, and deselecting ends in StopMove, which commits or reverts
 * the placement. module, floor and isoWorld must be assigned before Start, because Start
 * subscribes to floor events and reads module.speciality.
 */
using UnityEngine;
using System.Collections.Generic;
using Bellanor;

namespace Bellanor
{
    public class GameModule : InputBehaviour
    {
        /// <summary>
        /// Forced sorting order for wall modules, applied in Start.
        /// </summary>
        private const int WALL_SORTING_OFFSET = -10;
        /// <summary>
        /// Forced sorting order for floor-type modules, so they draw beneath everything else.
        /// </summary>
        private const int FLOOR_MODULE_SORTING = -10000;
        /// <summary>
        /// Arrow sorting order while dragging; the negated value is applied when a drag ends.
        /// </summary>
        private const int ARROW_SORTING_MOVING = 9000;
        /// <summary>
        /// Forced sorting order while dragging, so the module draws above the others; the saved
        /// _isoSortingForceOrder is restored afterwards.
        /// </summary>
        private const int MODULE_MOVING = 9001;

        // cache stuff
        private Module _module;
        public bool wallOnly = false;
        public Vector2i anchor;

        public Camera isoCamera;

        /// <summary>
        /// The setter moves the Level.onChange subscription from the old module to the new one, so
        /// only the current module's level changes reach OnLevelChange.
        /// </summary>
        public Module module
        {
            get { return _module; }
            set
            {
                if (_module != null)
                    module.Level.onChange -= OnLevelChange;

                _module = value;

                if (_module != null)
                    module.Level.onChange += OnLevelChange;
            }
        }

        [Range(1, 9)]
        public int sizeX = 1;

        [Range(1, 9)]
        public int sizeY = 1;

        /// <summary>
        /// Set from module.O in LoadFromModule and from the sign of the x scale in Flip; while
        /// true, sizeX/sizeY and anchor are swapped relative to the data.
        /// </summary>
        public bool flipped
        {
            get;
            set;
        }

        /// <summary>
        /// Tile coordinate shown on screen; during a drag it moves with the mouse, while
        /// modulePosition keeps the last committed drop.
        /// </summary>
        public Vector2i IsoPosition
        {
            get;
            set;
        }

        public Floor floor
        {
            get;
            set;
        }

        // the iso world that spawned this object
        public ViewShop isoWorld
        {
            get;
            set;
        }

        private List<FloorTile> _tiles = new List<FloorTile>();
        public List<FloorTile> tiles
        {
            get { return _tiles; }
        }

        /// <summary>
        /// Mouse tile from the previous frame, seeded in StartMove so the first drag delta is
        /// measured from the press point.
        /// </summary>
        private Vector2i _mouseLastFramePos = new Vector2i();

        /// <summary>
        /// Used for install, move and limbo requests; OnMoveInLimboDone attaches to its response
        /// event.
        /// </summary>
        ServerCommand _command = new ServerCommand();
        ServerCommand _upgradeCommand = new ServerCommand();

        public delegate void ModuleMoveEvent(GameModule module);
        /// <summary>
        /// Fired from StartMove; OnStopMoveModule fires only when a drag is dropped on a valid,
        /// different tile while selected.
        /// </summary>
        public ModuleMoveEvent OnStartMoveModule;
        public ModuleMoveEvent OnStopMoveModule;

        private List<NavMeshNode> _navNodes = new List<NavMeshNode>();
        public List<NavMeshNode> navNodes { get { return _navNodes; } }

        private float _alpha = 1.0f;
        /// <summary>
        /// Static events shared by all modules, fired from the selection paths.
        /// </summary>
        public static System.Action<GameModule> OnModuleSelected = null;
        public static System.Action<GameModule> OnModuleDeselected;

        public bool currentlyUsed = false;

		/// <summary>
		/// Subscribes to the floor's move start/end so this module fades while another moves, then
		/// picks a forced sort order by type: walls -10, floor modules -10000, others 0. The value
		/// is kept in _isoSortingForceOrder so it can be restored after a drag.
		/// </summary>
		protected override void Start()
		{
            base.Start();
            floor.onMoveModuleStart += OnOtherModuleStartMove;
            floor.onMoveModuleEnd += OnOtherModuleStopMove;

            CheckSpawnResourceBubble();

            _spriteRenderer = GetComponent<SpriteRenderer>();
            _isoSorting.UpdateBounds();
            if (module != null)
            {
                _isoSortingForceOrder = 0;
                if (module.type == eModuleType.eWall)
                {
                    _isoSortingForceOrder = WALL_SORTING_OFFSET;
                }
                else if (module.type == eModuleType.eFloor)
                {
                    _isoSortingForceOrder = FLOOR_MODULE_SORTING;
                }
                _isoSorting.ForceSortingOrder = _isoSortingForceOrder;
            }
		}

        public bool isClickMove = false;
        private Vector3 _localPos;

        private IsoSorting _isoSorting;
        private int _isoSortingForceOrder;

        /// <summary>
        /// Plays the spawn animation on the parent once, in the frame after animateSpawn is set,
        /// then clears the flag.
        /// </summary>
        void LateUpdate()
        {
            if (animateSpawn)
            {
                GetComponentInParent<Animation>().Play("module_spawn");
                animateSpawn = false;
            }
        }

        /// <summary>
        /// Caches IsoSorting here because Start and UpdatePos call UpdateBounds on it.
        /// </summary>
        void Awake()
        {
            _isoSorting = GetComponent<IsoSorting>();
            
        }

        /// <summary>
        /// The one selected module; the selectionMode setter replaces it and UnselectCurrent clears
        /// it.
        /// </summary>
        private static GameModule _currentActivatModule = null;

        private ModuleResourceBubble _resourceBubble;
        public ModuleResourceBubble ResourceBubble
        {
            get { return _resourceBubble; }
        }
        /// <summary>
        /// The four children of the scene object "MoveArrows", gathered lazily; indices 0-3 match
        /// the edge order in UpdateMoveArrows.
        /// </summary>
        private List<IsoSorting> _moveArrows;
        /// <summary>
        /// True while another module is being dragged; Update lowers _alpha each frame while set.
        /// </summary>
        private bool _fadingOut = false;

        /// <summary>
        /// Last colour written; SetSpriteColor uses it to skip redundant writes, and the fade
        /// reuses it as its base colour.
        /// </summary>
        private Color _lastSpriteColor;

        SpriteRenderer _spriteRenderer;

        private string SELECT_MODULE_TRIGGER_NAME = "SelectModule";
        private string UPGRADE_MODULE_TRIGGER_NAME = "UpgradeModule";
        private string SELECT_MODULE_INVALID_POS = "InvalidPos";

        public bool animateSpawn;

        /// <summary>
        /// Sent as useGems with InstallModule; when false, gemsPrediction is sent as 0.
        /// </summary>
        public bool isNewUsingGems { get; set; }

        /// <summary>
        /// Detaches from the floor and level events; module and floor must still be set.
        /// </summary>
        void OnDestroy()
        {
            floor.onMoveModuleStart -= OnOtherModuleStartMove;
            floor.onMoveModuleEnd -= OnOtherModuleStopMove;
            module.Level.onChange -= OnLevelChange;            
        }

        /// <summary>
        /// Writes only when the colour changed. While the renderer is null (before Start), the
        /// colour is not recorded either.
        /// </summary>
        private void SetSpriteColor(Color c)
        {
            if (_lastSpriteColor != c && _spriteRenderer != null)
            {
                _lastSpriteColor = c;
                _spriteRenderer.color = c;
            }
        }

        private UIGlow _uiGlow;
        private Animator _animator;     

        public enum State
        {
            New,
            NewLimbo,
            Normal,
            Preview
        }

        /// <summary>
        /// New and NewLimbo select the module and start a floor move; NewLimbo also enters Move
        /// mode so the drag begins at once. Normal and Preview are only stored.
        /// </summary>
        private State _state = State.Normal;
        public State state
        { 
            get { return _state; }
            set { 
                _state = value;
                switch (_state)
                {
                    case State.New:
                        selectionMode = SelectionMode.Selected;
                        floor.StartMoveModule(this);
                        break;
                    case State.NewLimbo:
                        selectionMode = SelectionMode.Selected;
                        moveMode = MoveMode.Move;
                        floor.StartMoveModule(this);
                        break;
                }
            }
        }

        /// <summary>
        /// Adds UIGlow and Animator once, with _uiGlow as the guard, and copies the controller from
        /// a cloned "BaseModuleAnimator" parented under this object.
        /// </summary>
        private void InitAnims()
        {
            if (_uiGlow == null)
            {
                _uiGlow = gameObject.AddComponent<UIGlow>();
                _animator = gameObject.AddComponent<Animator>();
                GameObject animObj = Game.instance.assets.CloneGameObject("BaseModuleAnimator");
                animObj.transform.SetParent(transform, false);

                _animator.runtimeAnimatorController = animObj.GetComponent<Animator>().runtimeAnimatorController;
            }
        }

        public enum SelectionMode
        {
            Unselected,
            Selected
        }

        private SelectionMode _selectionMode = SelectionMode.Unselected;
        /// <summary>
        /// Selecting deselects any other current module, registers this one, shows arrows, glow and
        /// animation, and plays a sound unless the state is New. Deselecting sets moveMode to
        /// Still; because _selectionMode is already Unselected, that setter goes to StopMove, which
        /// commits or reverts the placement.
        /// </summary>
        public SelectionMode selectionMode
        {
            get { return _selectionMode; }
            set {
                _selectionMode = value;
                if (_selectionMode == SelectionMode.Selected)
                {
                    if (_currentActivatModule != this)
                    {
                        UnselectCurrent();
                    }
                    _currentActivatModule = this;
                    Utils.Fire<GameModule>(OnModuleSelected, this);
                    UpdateMoveArrows();
                    GetComponentInParent<Animation>().Play("ModuleSelected");
                    InitAnims();
                    _uiGlow.enabled = true;
                    _animator.enabled = true;
                    _animator.SetTrigger(SELECT_MODULE_TRIGGER_NAME);
                    if (state != State.New)
                    {
                        Game.instance.soundManager.PlaySound(eSoundId.eSFX_ShopSelections, (string)module.Family, eSoundId.eSFX_GenericItemSelect);
                    }
                    // Saves the resting sort order here, because dragging overwrites
                    // ForceSortingOrder with MODULE_MOVING.
                    _isoSortingForceOrder = _isoSorting.ForceSortingOrder;
                }
                else
                {
                    moveMode = MoveMode.Still;
                    Utils.Fire(OnModuleDeselected, this);
                    HideMoveArrows();
                    _uiGlow.enabled = false;
                    _animator.enabled = false;
                    // Deselecting has just disabled the glow and animator, so a running upgrade
                    // animation is restarted.
                    if (_isUpgrading)
                    {
                        StartUpgradeAnim();
                    }
                }
            }
        }

        private bool _isUpgrading = false;

        public void StartUpgradeAnim()
        {
            InitAnims();
            _isUpgrading = true;
            _uiGlow.enabled = true;
            _animator.enabled = true;
            _animator.SetTrigger(UPGRADE_MODULE_TRIGGER_NAME);
        }

        /// <summary>
        /// Only touches the glow and animator if InitAnims has created them.
        /// </summary>
        public void StopUpgradeAnim()
        {
            _isUpgrading = false;
            if (_uiGlow != null)
            {
                _uiGlow.enabled = false;
                _animator.enabled = false;
            }
        }

        public enum MoveMode
        {
            Still,
            Move
        }

        private MoveMode _moveMode = MoveMode.Still;

        /// <summary>
        /// Move starts a drag and raises sorting. Still while selected on a valid tile ends the
        /// floor move and records the drop in modulePosition without contacting the server; the
        /// module stays selected. Still while unselected goes through StopMove. Still while
        /// selected on an invalid tile changes nothing, so the module stays where it was dragged.
        /// </summary>
        public MoveMode moveMode
        {
            get { return _moveMode; }
            set
            {
                _moveMode = value;
                if (_moveMode == MoveMode.Move)
                {
                    StartMove();
                    _isoSorting.ForceSortingOrder = MODULE_MOVING;
                }
                else if (selectionMode == SelectionMode.Selected &&
                    floor.ValidateModulePos(IsoPosition, this) == eValidateTileId.eValid)
                {
                    floor.StopMoveModule();
                    if (IsoPosition.x != modulePosition.x || IsoPosition.y != modulePosition.y)
                    {
                        // modulePosition starts at (0,0), so the first drop of an existing module
                        // is silent; new modules always play the sound.
                        if (modulePosition.x != 0 || modulePosition.y != 0 || state == State.NewLimbo || state == State.New)
                        {
                            Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericItemRelease);
                        }
                        modulePosition.x = IsoPosition.x;
                        modulePosition.y = IsoPosition.y;
                        if (OnStopMoveModule != null)
                            OnStopMoveModule(this);
                    }
                    UpdateArrowsSorting(-ARROW_SORTING_MOVING);
                    _isoSorting.ForceSortingOrder = _isoSortingForceOrder;
                }
                else if (selectionMode == SelectionMode.Unselected)
                {
                    StopMove();
                }
            }
        }

        /// <summary>
        /// Last position dropped while selected; only the moveMode setter updates it.
        /// </summary>
        private Vector2i modulePosition = new Vector2i();

        /// <summary>
        /// While dragging by press, the module moves by the change in mouse tile, keeping its
        /// offset from the cursor. Example: pressing at tile (5,5) on a module at (3,4), then
        /// moving to (6,5), gives delta (1,0) and IsoPosition (4,4).
        /// </summary>
        void Update()
        {
            if (moveMode == MoveMode.Move && !isClickMove)
            {
                Vector2i mousePos = new Vector2i();
                floor.GetIsoPosFromMouse(out mousePos.x, out mousePos.y);
                Vector2i delta = mousePos - _mouseLastFramePos;
                IsoPosition += delta;
                UpdatePos();
                _mouseLastFramePos = mousePos;
            }

            // While selected, a red tint, the move-base colour and the animator triggers follow
            // whether the current tile is valid.
            if (selectionMode == SelectionMode.Selected)
            {
                Color validColor = Color.white;
                if (floor.ValidateModulePos(IsoPosition, this) != eValidateTileId.eValid)
                {
                    validColor = Color.red; 
                    isoWorld.moduleMoveBase.renderer.material.color = new Color(0, 0.23f, 0, 1);
                    _animator.ResetTrigger(SELECT_MODULE_TRIGGER_NAME);
                    _animator.SetTrigger(SELECT_MODULE_INVALID_POS);
                } else
                {
                    isoWorld.moduleMoveBase.renderer.material.color = Color.white;
                    _animator.ResetTrigger(SELECT_MODULE_INVALID_POS);
                    _animator.SetTrigger(SELECT_MODULE_TRIGGER_NAME);
                }

                if (_moveMode != MoveMode.Move)
                {
                    // Brightness pulses between 0.5 and 1.0, about three radians per second, and
                    // is multiplied by the validity colour.
                    float sinus = Mathf.Sin(Time.fixedTime * 3) * 0.25f + 0.75f;
                    Color sinusColor = new Color(sinus, sinus, sinus);
                    SetSpriteColor(sinusColor * validColor);
                }
                floor.UpdatePlacementHelper(this);
                UpdateMoveArrows();
            }
            else
            {
                SetSpriteColor(Color.white);
            }
            // While another module moves, alpha drops by FADE_SPEED per second and is passed to
            // LimitRange with bounds 0.33 and 1. The fade overrides any colour set earlier in the
            // frame.
            if (_fadingOut)
            {
                
                _alpha -= Floor.FADE_SPEED * Time.deltaTime;
                CMath.LimitRange<float>(0.33f, ref _alpha, 1f);
                Color c = _lastSpriteColor;
                c.a = _alpha;
                SetSpriteColor(c);
            }
            // Releasing the mouse ends a press-drag and frees the camera locked when the drag
            // began.
            if (selectionMode == SelectionMode.Selected && !isClickMove && Input.GetMouseButtonUp(0))
            {
                moveMode = MoveMode.Still;
                IsoCamera.currentIsoCam.cameraMode = IsoCamera.CameraMode.Free;
            }
        }

        public void PlayUpgradeFx()
        {
            Game.instance.fxManager.ModuleLevelUp(this, GetFxSize());
        }

        /// <summary>
        /// Only resource-speciality modules get a bubble, and none while visiting. It sits under a
        /// "BubbleRoot" child placed 4.4 units below the top of the collider bounds, with sorting
        /// tied to this object.
        /// </summary>
        void CheckSpawnResourceBubble()
        {
            var speciality = module.speciality;

            if (_resourceBubble == null && speciality.speciality == ModuleSpecialityData.Speciality.Resource && !Game.instance.visiting)
            {
                GameObject moduleRoot = new GameObject();
                var parentSorting = moduleRoot.AddComponent<ParentSorting>();
                parentSorting.SortingOffset = -1;
                moduleRoot.name = "BubbleRoot";
                moduleRoot.transform.SetParent(transform, false);
                var maxY = transform.GetComponent<PolygonCollider2D>().bounds.max.y;
                var offsetPixels = 4.4f; 
                maxY -= offsetPixels;
                moduleRoot.transform.position = new Vector3(moduleRoot.transform.position.x, maxY, moduleRoot.transform.position.z);
                _resourceBubble = Game.instance.assets.CloneGameObject<ModuleResourceBubble>("ResourceBubble");
                _resourceBubble.module = module;
                _resourceBubble.transform.SetParent(moduleRoot.transform, false);
                _resourceBubble.GetComponent<ParentSorting>().sortingParent = gameObject;
            }
        }

        /// <summary>
        /// If a visible bubble is clicked, the resource is stored instead of selecting. Otherwise
        /// the user must be allowed to click the module before it is selected.
        /// </summary>
        protected override void OnInputMouseUpAsButton()
        {
            if (_resourceBubble != null && _resourceBubble.isVisible)
            {
                _resourceBubble.StoreResource();
            } else
            {
                if (!Game.instance.user.CanClickModule(this))
                {
                    return;
                }
                if (selectionMode == SelectionMode.Unselected)
                {
                    selectionMode = SelectionMode.Selected;
                }
                OnInputMouseUpAfterDrag();
            }
        }

        /// <summary>
        /// A press drags only an already selected module; isClickMove is cleared so Update follows
        /// the mouse.
        /// </summary>
        protected override void OnInputMouseDown()
        {
            if (selectionMode == SelectionMode.Selected)
            {
                isClickMove = false;
                moveMode = MoveMode.Move;
                isoCamera.GetComponent<IsoCamera>().cameraMode = IsoCamera.CameraMode.Locked;
            }
        }

        /// <summary>
        /// Both overloads are no-ops when no SpriteRendererLoader is attached.
        /// </summary>
        public void LoadSprite()
        {
            SpriteRendererLoader loader = gameObject.GetComponent<SpriteRendererLoader>();
            if (loader != null)
            {
                loader.LoadAsync();
            }
        }

        public void LoadSprite(string assetName)
        {
            SpriteRendererLoader loader = gameObject.GetComponent<SpriteRendererLoader>();
            if (loader != null)
            {
                loader.LoadAsync(assetName);
            }
        }

        /// <summary>
        /// Sets the same order on all four arrows; _moveArrows must already be filled by
        /// UpdateMoveArrows.
        /// </summary>
        private void UpdateArrowsSorting(int sortValue)
        {
            for(int i = 0; i < 4; i++)
            {
                _moveArrows[i].ForceSortingOrder = sortValue;
            }
        }

        /// <summary>
        /// Puts arrows at the midpoints of the footprint's four edges, offset by IsoPosition.
        /// Example: sizeX 2, sizeY 3 at (4,1) gives (5,1), (6,2.5), (5,4) and (4,2.5). The shared
        /// move-base quad is then re-parented under this module and rebuilt from the data width and
        /// height.
        /// </summary>
        private void UpdateMoveArrows()
        {
            if (_moveArrows == null)
            {
                _moveArrows = new List<IsoSorting>();
                foreach (Transform child in GameObject.Find("MoveArrows").transform)
                {
                    _moveArrows.Add(child.gameObject.GetComponent<IsoSorting>());
                }
            }
            int dataWidth = module.Data.width;
            int dataHeight = module.Data.height;
            Vector3[] relArrowPos = new Vector3[4];
            relArrowPos[0] = new Vector3(sizeX * 0.5f, 0);
            relArrowPos[1] = new Vector3(sizeX, sizeY * 0.5f);
            relArrowPos[2] = new Vector3(sizeX * 0.5f, sizeY);
            relArrowPos[3] = new Vector3(0, sizeY * 0.5f);

            for(int i = 0; i < 4; i++)
            {
                Vector3 offSizePos = relArrowPos[i] + new Vector3(IsoPosition.x, IsoPosition.y);
                _moveArrows[i].transform.localPosition = Floor.xUnitVector * offSizePos.x + Floor.yUnitVector * offSizePos.y;
                _moveArrows[i].gameObject.SetActive(true);
            }
            var container = isoWorld.moduleMoveBase.GetComponent<MeshFilter>().mesh;
            isoWorld.moduleMoveBase.transform.parent = transform;
            isoWorld.moduleMoveBase.transform.localPosition = Vector3.zero;
            isoWorld.moduleMoveBase.transform.localScale = Vector3.one;
            Vector3[] baseContainerPos = new Vector3[8];
            float offsetSize = 0.0f;
            // With offsetSize 0 the corners are the origin, the far corner, the x-corner and the
            // y-corner, in vertex order 0, 1, 2, 3.
            baseContainerPos[0] = Vector3.zero - Floor.yUnitVector * offsetSize - Floor.xUnitVector * offsetSize;
            baseContainerPos[3] = dataHeight * Floor.yUnitVector + Floor.yUnitVector * offsetSize - Floor.xUnitVector * offsetSize;
            baseContainerPos[1] = dataWidth * Floor.xUnitVector + dataHeight * Floor.yUnitVector + Floor.yUnitVector * offsetSize + Floor.xUnitVector * offsetSize;
            baseContainerPos[2] = dataWidth * Floor.xUnitVector - Floor.yUnitVector * offsetSize + Floor.xUnitVector * offsetSize;
            container.vertices = baseContainerPos;
            isoWorld.moduleMoveBase.SetActive(true);
            // The base sorts one below the module's forced order, or at -9000 when that order is
            // 0.
            int sortValue = _isoSortingForceOrder != 0 ? _isoSortingForceOrder - 1 : -9000;
            var iso = isoWorld.moduleMoveBase.GetComponent<IsoSorting>();
            iso.ForceSortingOrder = sortValue;
        }

        /// <summary>
        /// Sets _selectionMode directly, bypassing the setter's side effects, then detaches and
        /// hides the shared move base.
        /// </summary>
        private void HideMoveArrows()
        {
            _selectionMode = SelectionMode.Unselected;
            for (int i = 0; i < 4; i++)
            {
                _moveArrows[i].gameObject.SetActive(false);
            }
            isoWorld.moduleMoveBase.transform.SetParent(null);
            isoWorld.moduleMoveBase.SetActive(false);
        }

        private void UnselectModule()
        {
            selectionMode = SelectionMode.Unselected;
        }

		/// <summary>
		/// A long press selects and starts a drag in one step, even on an unselected module.
		/// </summary>
		protected override void OnInputLongPress()
		{
            if (!Game.instance.user.CanClickModule(this))
            {
                return;
            }
            if (moveMode != MoveMode.Move)
            {
                selectionMode = SelectionMode.Selected;
                moveMode = MoveMode.Move;
                isoCamera.GetComponent<IsoCamera>().cameraMode = IsoCamera.CameraMode.Locked;
            }
		}

        /// <summary>
        /// Registers the module in the limbo, requests the move only when in Normal state, and
        /// hides the arrows and the bubble.
        /// </summary>
        public void OnLimboClick()
        {
            isoWorld.AddModuleInLimbo(this);
            ExecutePutInLimbo();
            HideMoveArrows();
            GetComponentInParent<Animation>().Play("module_toLimbo");
            if (_resourceBubble != null)
            {
                _resourceBubble.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Commits through StopMove only if the flipped footprint is valid; otherwise the module
        /// stays selected for adjustment.
        /// </summary>
        public void OnFlipClick()
        {
            Flip();

            if (floor.ValidateModulePos(IsoPosition, this) == eValidateTileId.eValid)
            {
                StopMove();
            }
        }

        /// <summary>
        /// Mirrors the x scale and swaps the size and anchor axes; flipped becomes true only when
        /// the scale is exactly -1 (1 → -1 is true, -1 → 1 is false).
        /// </summary>
        public void Flip()
        {
            transform.localScale = new Vector3(transform.localScale.x * -1.0f, transform.localScale.y, transform.localScale.z);
            // switch values
            int tmp = sizeX;
            sizeX = sizeY;
            sizeY = tmp;
            flipped = transform.localScale.x == -1.0f;
            tmp = anchor.x;
            anchor.x = anchor.y;
            anchor.y = tmp;

            UpdateMoveArrows();
            if (_isoSorting != null)
            {
                _isoSorting.UpdateBounds();
            }

            Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericItemRelease);
        }

        /// <summary>
        /// data[Level] is read as the next level's entry, valid while Level &lt; Count; for
        /// example, Level 2 with 3 entries reads data[2]. The next footprint, axis-swapped when
        /// flipped, must be valid at the current position.
        /// </summary>
        public bool CanUpgrade()
        {
            List<ModuleData> data = Game.instance.data.Modules[module.Family];

            bool canUpgrade = module.Level < data.Count;
            if (!canUpgrade)
            {
                return false;
            }

            ModuleData nextData = data[(int)module.Level];
            Vector2i size;
            if (flipped)
            {              
                size = new Vector2i(nextData.height, nextData.width);
            } else
            {
                size = new Vector2i(nextData.width, nextData.height);
            }

            return floor.ValidateModulePos(this, IsoPosition, size) == eValidateTileId.eValid;
        }

        /// <summary>
        /// Uses the same next-level size logic as CanUpgrade, then shows that footprint and centres
        /// the camera on the module at its current zoom.
        /// </summary>
        public void ShowUpgradeFootPrint()
        {
            List<ModuleData> data = Game.instance.data.Modules[module.Family];

            bool canUpgrade = module.Level < data.Count;
            if (!canUpgrade)
            {
                return;
            }

            var nextData = data[(int)module.Level];
            Vector2i size;
            if (flipped)
            {
                size = new Vector2i(nextData.height, nextData.width);
            }
            else
            {
                size = new Vector2i(nextData.width, nextData.height);
            }

            floor.ShowModuleFootPrint(this, IsoPosition, size);
            IsoCamera.currentIsoCam.SetWantedZoomAndPosition(IsoCamera.currentIsoCam.zoom, transform.position.x, transform.position.y, -1.0f);
        }

        /// <summary>
        /// Rebuilds size, anchor and orientation from module, then re-registers with the floor.
        /// </summary>
        public void OnUpgradeDone()
        {
            LoadFromModule(module);
            floor.AddModule(this);
        }

        /// <summary>
        /// Assigning module rebinds the level listener. O other than 0 means flipped, which mirrors
        /// the scale and swaps both the size and the anchor.
        /// </summary>
        public void LoadFromModule(Module netModule)
        { 
            module = netModule;
            IsoPosition = new Vector2i((int)module.X, (int)module.Y);
            anchor = new Vector2i(netModule.Data.anchor);       
            flipped = !(module.O == 0);
            if (!flipped)
            {
                transform.localScale = new Vector3(1, 1, 1);                
                sizeX = module.Data.width;
                sizeY = module.Data.height;
            }
            else
            {
                transform.localScale = new Vector3(-1, 1, 1);
                sizeX = module.Data.height;
                sizeY = module.Data.width;

                int tmp = anchor.x;
                anchor.x = anchor.y;
                anchor.y = tmp;
            }

            wallOnly = module.type == eModuleType.eWall;
        }

        /// <summary>
        /// Seeds _mouseLastFramePos so Update's first delta is zero, stops any fade on this module
        /// and makes it half-transparent.
        /// </summary>
        private void StartMove()
        {
            if (OnStartMoveModule != null)
                OnStartMoveModule(this);

            floor.GetIsoPosFromMouse(out _mouseLastFramePos.x, out _mouseLastFramePos.y);
            floor.StartMoveModule(this);
            _fadingOut = false;
            SetSpriteColor(new Color(1, 1, 1, 0.5f));
            UpdateArrowsSorting(ARROW_SORTING_MOVING);
        }

        /// <summary>
        /// A module counts as new when it has no Id and no install is pending. A valid drop
        /// installs it or sends a move. Otherwise a new module's root is destroyed, a limbo module
        /// goes back to the limbo, and any other module reverts to its server data. forceDestroy
        /// skips the commit.
        /// </summary>
        public void StopMove(bool forceDestroy = false)
        {
            bool newModule = (module.Id == null || module.Id == "") && !_installing;
            if (!forceDestroy && floor.ValidateModulePos(IsoPosition, this) == eValidateTileId.eValid)
            {
                if (newModule)
                {
                    ExecuteInstall();
                }
                else
                {
                    ExecuteMove();
                    floor.AddModule(this);
                }
            }
            else if (newModule)
            {
                Game.instance.DestroyObject(transform.parent.gameObject);
            }
            else if (module.inLimbo)
            {
                OnLimboClick();
            }
            else
            {
                LoadFromModule(module);
                UpdatePos();
            }
            floor.StopMoveModule();
            UpdateArrowsSorting(-ARROW_SORTING_MOVING);
            _isoSorting.ForceSortingOrder = _isoSortingForceOrder;
        }

        /// <summary>
        /// The floor raises this for every drag, including this module's own, so the moving module
        /// is excluded from fading; alpha restarts at 1.
        /// </summary>
        private void OnOtherModuleStartMove()
        {
            if (_moveMode != MoveMode.Move)
            {
                _fadingOut = true;
                if (_uiGlow != null)
                {
                    _uiGlow.enabled = false;
                }

                SetChildrenVisibility(false);
            }
            _alpha = 1.0f;
        }

        /// <summary>
        /// Restores full colour and children, and re-enables the glow if an upgrade animation is
        /// running.
        /// </summary>
        private void OnOtherModuleStopMove()
        {
            _fadingOut = false;
            SetSpriteColor(Color.white);
            _alpha = 1.0f;
            SetChildrenVisibility(true);

            if (_uiGlow != null && _isUpgrading)
            {
                _uiGlow.enabled = true;
            }
        }

        /// <summary>
        /// Skips this object's own components, so only children are toggled.
        /// </summary>
        private void SetChildrenVisibility(bool visible)
        {
            SpriteRenderer[] renderers = transform.GetComponentsInChildren<SpriteRenderer>();

            foreach (SpriteRenderer renderer in renderers)
            {
                if (renderer.gameObject != gameObject)
                    renderer.enabled = visible;
            }

            ParticleSystem[] particles = transform.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in particles)
            {
                if (p.gameObject != gameObject)
                    p.renderer.enabled = visible;
            }
        }

        /// <summary>
        /// If the new level uses another asset, isoWorld respawns the module; otherwise level-up FX
        /// and a scale animation play.
        /// </summary>
        void OnLevelChange(object sender, CallbackArg e)
        {
            if (module.GetAssetName() != gameObject.name)
            {
                isoWorld.RespawnModule(this);
            }
            else
            {
                Game.instance.fxManager.ModuleLevelUp(this, GetFxSize());
                GetComponentInParent<Animation>().Play("module_upgradeScale");
            }
        }

        /// <summary>
        /// Maps the largest side to an FX size from 1 to 3: sides 1-3 give 1, 4-6 give 2, 7 and
        /// above give 3. Example: 5 gives (5-1)/3+1 = 2.
        /// </summary>
        public int GetFxSize()
        {
            int moduleSize = Mathf.Max(module.Data.width, module.Data.height);
            return Mathf.Min((moduleSize - 1) / 3 + 1, 3);
        }

        /// <summary>
        /// Moves the parent root rather than this object, then refreshes the sort bounds.
        /// </summary>
        public void UpdatePos()
        {
            _localPos = Floor.xUnitVector * IsoPosition.x + Floor.yUnitVector * IsoPosition.y;
            transform.parent.localPosition = _localPos;
            if (_isoSorting != null)
            {
                _isoSorting.UpdateBounds();
            }
        }

        /// <summary>
        /// Clears the static first. true deselects normally, committing through StopMove; false
        /// only fires the event, hides the arrows and calls StopMove(true), so the placement is
        /// discarded.
        /// </summary>
        public static void UnselectCurrent(bool canInstallModule = true)
        {
            if (_currentActivatModule != null)
            {
                GameModule curModule = _currentActivatModule;
                _currentActivatModule = null;
                if (canInstallModule)
                {
                    curModule.UnselectModule();
                }
                else
                {
                    Utils.Fire<GameModule>(OnModuleDeselected, curModule);
                    curModule.HideMoveArrows();
                    curModule.StopMove(true);
                }
            }
        }

        /// <summary>
        /// One-shot handler that removes itself from _command's response event.
        /// </summary>
        public void OnMoveInLimboDone()
        {
            Debug.Assert(module.inLimbo);
            _command.onServerResponseEvent -= OnMoveInLimboDone;
        }

        /// <summary>
        /// One-shot listener. It swaps in the server-created module found by id, rebinds the bubble
        /// and sets _state directly, which skips the setter's selection side effects.
        /// </summary>
        private void OnModuleInstalled(object sender, NetworkEventDispatcher.EventArgs e)
        {
            Game.instance.serverEventDispatcher.RemoveListener<InstallModuleEvent>(OnModuleInstalled);
            InstallModuleEvent evt = e.evt as InstallModuleEvent;

            if (evt.module != null)
            {
                module = Game.instance.user.FindModuleById(evt.module["id"] as string);
            }

            if (_resourceBubble != null)
            {
                _resourceBubble.module = module;
                _resourceBubble.InitBin();
            }

            _installing = false;
            _state = State.Normal;
            floor.AddModule(this);
        }

        /// <summary>
        /// True while InstallModule is pending; it stops StopMove from treating the module as new
        /// again and stops ExecuteMove from resetting the state.
        /// </summary>
        private bool _installing = false;

        /// <summary>
        /// The listener is added before sending. The gem prediction doubles when the user is below
        /// the level requirement (a cost of 10 becomes 20). The module joins the floor without
        /// waiting for the reply.
        /// </summary>
        private void ExecuteInstall()
        {
            Vector2i pos = IsoPosition;
            Game.instance.serverEventDispatcher.AddListener<InstallModuleEvent>(OnModuleInstalled);
            var gemsPrediction = Module.GetPurchaseGemCost(module.Data);
            if (Game.instance.user.Level < module.Data.levelRequirement)
            {
                gemsPrediction *= 2;
            }
            _command.Send("command", "InstallModule", "module", module.Family, "x", pos.x, "y", pos.y, "o", (flipped ? 1 : 0), "useGems", isNewUsingGems, "gemsPrediction", isNewUsingGems ? gemsPrediction : 0);
            floor.AddModule(this);
            _installing = true;
            GetComponentInParent<Animation>().Play("module_upgradeScale");
        }

        /// <summary>
        /// Sends only if the position or orientation differs from the module's stored X, Y and O
        /// values.
        /// </summary>
        public void ExecuteMove()
        {
            if (IsoPosition.x != module.X.value || IsoPosition.y != module.Y.value || flipped != (module.O.value == 1))
            {
                Vector2i pos = IsoPosition;
                _command.Send("command", "MoveModule", "module", module.Id, "x", pos.x, "y", pos.y, "o", (flipped ? 1 : 0));
            }
            if (!_installing)
            {
                state = State.Normal;
            }
            if (module.inLimbo == true)
            {
                GetComponentInParent<Animation>().Play("module_upgradeScale");
            }
        }

        /// <summary>
        /// Requests the limbo move only in Normal state.
        /// </summary>
        private void ExecutePutInLimbo()
        {
            if (state == State.Normal)
            {
                _command.onServerResponseEvent += OnMoveInLimboDone;
                _command.Send("command", "MoveModuleInLimbo", "module", module.Id);
            }
        }

        /// <summary>
        /// Writes the placement into module before OnUpgradeDone so the reload keeps it. Analytics
        /// logs the pre-increment level, and the final Level.Set triggers OnLevelChange.
        /// </summary>
        public void ExecuteUpgrade(long slotIndex)
        {
            _upgradeCommand.Send("command", "UpgradeModule", "slot", slotIndex, "x", IsoPosition.x, "y", IsoPosition.y, "o", (flipped ? 1 : 0));
            module.X.Set(IsoPosition.x);
            module.Y.Set(IsoPosition.y);
            module.O.Set(flipped ? 1 : 0);
            Analytics.LogEvent("Module:LevelUp:" + module.speciality.speciality.ToString() + ":" + module.Family + ":" + module.Level);
            OnUpgradeDone();
            module.Level.Set(module.Level + 1);
        }

        /// <summary>
        /// Runs only if a next level exists. The next level's gem price is deducted locally right
        /// after sending.
        /// </summary>
        public void ExecuteInstantUpgrade()
        {   
            if (module.Data.level < Game.instance.data.Modules[module.Data.family].Count)
            {
                ModuleData nextData = Game.instance.data.FindModule(module.Data.family, module.Data.level + 1);

                long gemPrice = Module.GetUpgradeGemCost(nextData);
                _upgradeCommand.Send("command", "InstantUpgradeModule", "moduleId", module.Id, "x", IsoPosition.x, "y", IsoPosition.y, "o", (flipped ? 1 : 0), "gemsPrediction", gemPrice);
                Analytics.LogEvent("Module:LevelUp:" + module.speciality.speciality.ToString() + ":" + module.Family + ":" + module.Level);
                Analytics.LogEvent("Gems:Module:LevelUp:" + module.Family + ":Cost:" + gemPrice);
                Game.instance.user.Gems.Set(Game.instance.user.Gems - gemPrice);
                OnUpgradeDone();
                Game.instance.soundManager.PlaySound(eSoundId.eSFX_ModuleComplete);
                module.Level.Set(module.Level + 1);
            }
        }

	}
}
