/*
 * Drives an animated character that walks on an isometric floor grid. Start works out which front
 * and back skeleton assets to use, falling back to a fixed default pair when either is missing,
 * and begins loading both. Each Update checks whether loading has finished; the first time it has,
 * the skeletons are cloned, effects, bubble and XP control are set up once, and the subclass's
 * OnStart runs, after which OnUpdate runs every frame. OnUpdate moves the character along
 * currentPath one node at a time, picks the front or back skeleton and a flip from each step's
 * direction, and switches to idle on arrival. Which character holds a node is recorded in
 * NavMeshNode.baseAI.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

namespace Bellanor {
    /// <summary>
    /// Subclasses supply OnStart and can override OnUpdate, OnArrivedAtTarget, OnColorChange,
    /// GetDefaultFloor and the click handler.
    /// </summary>
    public abstract class BaseAI : InputBehaviour {
        public WorkerXpControl _workerXpControlPrefabs;
        protected WorkerXpControl _workerXpControl;

        protected System.Action onCreateAiBubble;

        LinkedList<NavMeshNode> _currentPath = null;
        /// <summary>
        /// Setting a path first releases a node this character holds. If the old path is non-empty,
        /// that is its last node, but only while it still points here. Otherwise, once a floor is
        /// set and either the old or the new path is non-null, it is the grid node at the current
        /// iso cell. The new list is then stored unchanged; nodes are claimed by OnUpdate's idle
        /// branch and by Load.
        /// </summary>
        public LinkedList<NavMeshNode> currentPath
        {
            get { return _currentPath; }
            set {
                if (_currentPath != null && _currentPath.Count > 0) {
                    if (_currentPath.Last.Value.baseAI == this) {
                        _currentPath.Last.Value.baseAI = null;
                    }
                }
                else if (_floor != null) {
                    if (_currentPath != null || value != null) {
                        NavMeshNode node = floor.GetNavNode(_isoX, _isoY);
                        node.baseAI = null;
                    }
                }
                _currentPath = value;
            }
        }
        protected NavMeshNode _currentTarget = null;
        /// <summary>
        /// Grid cell the character last reached. It is updated at every node step and by Teleport,
        /// Load and GoTo, and it is the start cell for each FindPath call.
        /// </summary>
        public int _isoX = 0, _isoY = 0;
        protected int _targetIsoX = 0, _targetIsoY = 0;
        protected IsoSorting _isoSorting;
        public Vector2i goOutPos;

        Floor _floor = null;
        /// <summary>
        /// Both accessors assert non-null. The currentPath setter and MoveElsewhere read _floor
        /// directly, so the setter can run before a floor is assigned without hitting the getter's
        /// assert.
        /// </summary>
        public Floor floor {
            get {
                Debug.Assert(_floor != null);
                return _floor;
            }
            set {
                Debug.Assert(value != null);
                _floor = value;
            }
        }

        Vector3 _direction;
        protected SkeletonAnimation _frontAnimation = null;
        protected SkeletonAnimation _backAnimation = null;
        string _restoreAnimName;
        protected eSkeletonType _currentSkeleton;
        private SkeletonAnimation _lastFrameActiveWorker = null;
        private String _lastFrameAnimation = null;
        protected bool _destroyWhenOnTarget = false;

        LoadingReference _splineBackReference = new LoadingReference();
        LoadingReference _splineFrontReference = new LoadingReference();

        protected GameObject _frontSkeleton = null;
        protected GameObject _backSkeleton = null;
        protected AiFx _backFx = null;
        protected AiFx _frontFx = null;
        protected AiFx _currentFx = null;
        protected AiBubble _bubble = null;
        protected AnimCompleteAction _actionOnComplete = null;
        protected ParticleSystem _particles;
        protected bool _isMouseActive = false;
        protected bool _loaded = false;
        protected bool _createAiBubble = true;
        protected bool _resetAnim = true;
        protected bool _hasXpControl = true;
        protected bool _pooled = false;

        /// <summary>
        /// eInvalid means no one-shot animation is waiting to restore the previous one. While
        /// another value is set, OnUpdate skips the walking branch.
        /// </summary>
        eSkeletonType _restoreSkeleton = eSkeletonType.eInvalid;

        /// <summary>
        /// OnAssetsLoaded overwrites this with the back prefab's x-scale and applies it to the root
        /// transform.
        /// </summary>
        protected float _scaleFactor = 1.5f;

        private const float AI_SHADOW_ALPHA = 0.5f;
        private const float DEFAULT_ANIM_SPEED = 1.25f;

        public GameObject xpTarget;

        public delegate void AnimCompleteAction();

        public delegate void OnAiGoOut(BaseAI ai);
        public OnAiGoOut onAiGoOut;
        public bool manualXpControlUpdate;

        public SpriteRenderer shadow;

        public delegate void OnPlayAnim(string animName);
        public OnPlayAnim onPlayAnim;

        private static BaseAI _selectedAi = null;

        public string aiName { get; set; }
        public string assetName { get; set; }
        public float speed = 2.5f;
        public const string IDLE_ANIM = "idle";                 // character idle, but may be when character finished something
        public const string IDLE_ANIM2 = "idle2";               // character just idle
        public const string LEVEL_UP_ANIM = "levelup";          // character levelup
        public const string WALKING_ANIM = "walking";           // character walking
        public const string INJURED_ANIM = "injured";           // character injured
        public const string FISTPUMP_ANIM = "fistpump";         // character fistpump
        protected abstract void OnStart();

        eAnimState _currentState = eAnimState.eOther;
        private float _animChangeTime;
        /// <summary>
        /// Seconds, rolled between 5 and 30 on each PlayAnimation, that the idle state must last
        /// before idle2 may play.
        /// </summary>
        private float _animRandomTime;

        /// <summary>
        /// Only idle and walking are mapped here; any other animation name puts the character in
        /// eOther.
        /// </summary>
        Dictionary<string, eAnimState> _statesByName = new Dictionary<string, eAnimState>();

        /// <summary>
        /// Sealed so that subclasses hook OnStart instead, which runs only after both skeletons are
        /// loaded. For example, with assetName "guard" the names are "guard_front" and
        /// "guard_back", and each side falls back to its default asset independently.
        /// </summary>
        protected sealed override void Start() {
            base.Start();

            string worker_front = assetName + "_front";
            string worker_back = assetName + "_back";

            string worker_front_choose;
            if (LoadingManager.instance.AssetExist(worker_front, typeof (GameObject))) {
                worker_front_choose = worker_front;
            }
            else {
                worker_front_choose = "thief_front";
            }

            string worker_back_choose;
            if (LoadingManager.instance.AssetExist(worker_back, typeof (GameObject))) {
                worker_back_choose = worker_back;
            }
            else {
                worker_back_choose = "thief_back";
            }

            // Rounds the placed local position to a grid cell so pathing starts from a valid node.
            Floor.GetRoundIsoPosFromLocalPos(transform.localPosition, out _isoX, out _isoY);

            _statesByName[IDLE_ANIM] = eAnimState.eIdle;
            _statesByName[WALKING_ANIM] = eAnimState.eWalking;

            // Loading is asynchronous; IsAssetLoaded polls both references every frame until they
            // are ready.
            _splineFrontReference.LoadAsync(worker_front_choose, typeof(GameObject));
            _splineBackReference.LoadAsync(worker_back_choose, typeof(GameObject));
        }

        /// <summary>
        /// Chooses a free node in the default floor area through the private _floor field, then
        /// paths there with GoTo.
        /// </summary>
        public virtual void MoveElsewhere() {
            NavMeshNode goodNode = _floor.GetFreeNavNode(GetDefaultFloor(), this);
            GoTo(goodNode);
        }

        protected virtual eFloorId GetDefaultFloor() {
            return eFloorId.eShop;
        }

        protected virtual void PostAiAssetsLoaded() {
        }

        /// <summary>
        /// Runs once, from IsAssetLoaded. OnStart runs before _frontFx and _backFx are assigned, so
        /// PlayAnimation calls made inside OnStart find no AiFx and do not subscribe OnFxEvent.
        /// </summary>
        void OnAssetsLoaded() {
            _frontAnimation.timeScale = DEFAULT_ANIM_SPEED;
            _backAnimation.timeScale = DEFAULT_ANIM_SPEED;

            _frontAnimation.loop = true;
            _frontSkeleton = _frontAnimation.gameObject;
            _frontSkeleton.transform.SetParent(transform);
            _frontSkeleton.transform.localPosition = Vector3.zero;
            _frontSkeleton.transform.localScale = Vector3.one;

            // The prefab's x-scale is read before the skeleton's scale is reset to one. Applied to
            // the root, it lets UpdateFlip use ±1 on the children without changing their size.
            _scaleFactor = _backAnimation.transform.localScale.x;

            _backAnimation.loop = true;
            _backSkeleton = _backAnimation.gameObject;
            _backSkeleton.transform.parent = transform;
            _backSkeleton.transform.localPosition = Vector3.zero;
            _backSkeleton.transform.localScale = Vector3.one;
            // The front skeleton is shown by default.
            _backSkeleton.SetActive(false);

            transform.localScale = new Vector3(_scaleFactor, _scaleFactor, 1.0f);

            _isoSorting = GetComponent<IsoSorting>();

            if (_hasXpControl)
                SpawnXpControl();

            if (_createAiBubble) 
                CreateAiBubble();

            // Inactive children are included. The first particle system found is the one
            // PlayLevelupAnim hides and OnLevelupFinished shows again.
            Component[] _particleComponents = GetComponentsInChildren(typeof(ParticleSystem), true);
            if (_particleComponents.Length > 0) {
                _particles = _particleComponents[0] as ParticleSystem;
            }

            PostAiAssetsLoaded();
            OnStart();
            _frontFx = _frontSkeleton.GetComponent<AiFx>();
            _backFx = _backSkeleton.GetComponent<AiFx>();
        }

        /// <summary>
        /// Any Spine event from an animation played while an AiFx was present turns on that
        /// effect's particle object.
        /// </summary>
        void OnFxEvent(Spine.AnimationState state, int trackIndex, Spine.Event e) {
            if (_currentFx != null)
                _currentFx.particlesFx.SetActive(true);
        }

        protected bool IsStarted() {
            return _frontAnimation != null;
        }

        /// <summary>
        /// On the first call after both references have loaded, this clones the assets and runs
        /// OnAssetsLoaded. Later calls return early on the cached animations, so that setup happens
        /// only once.
        /// </summary>
        bool IsAssetLoaded()
        {
            if (_frontAnimation != null && _backAnimation != null) 
                return true;

            if (_splineFrontReference.isLoaded && _splineBackReference.isLoaded) {
                GameObject frontClone = Instantiate(_splineFrontReference.GetAsset<GameObject>()) as GameObject;
                GameObject backClone = Instantiate(_splineBackReference.GetAsset<GameObject>()) as GameObject;
                _frontAnimation = frontClone.GetComponent<SkeletonAnimation>();
                _backAnimation = backClone.GetComponent<SkeletonAnimation>();
                // Seeds the skeleton used by OnUpdate's fade check, so it has a value before any
                // walking starts.
                _lastFrameActiveWorker = _frontAnimation;
                OnAssetsLoaded();
                return true;
            }

            return false;
        }

        private void Update() {
            if (IsAssetLoaded()) 
                OnUpdate();
        }

        /// <summary>
        /// Every path step, node ownership, idle variation and fading is handled here. Subclasses
        /// that override it call it first.
        /// </summary>
        protected virtual void OnUpdate() {
            // play the appropriate animation

            SkeletonAnimation activeWorkerAnimation = null;
            string newAnimation = string.Empty;
            bool arrivedAtTarget = false;

            bool bHasRestoreSkeleton = _restoreSkeleton != eSkeletonType.eInvalid;

            // Walking needs at least two nodes: First is the node being left and its Next is the
            // node being headed to.
            if (currentPath != null && currentPath.Count > 1 && !bHasRestoreSkeleton) {
                NavMeshNode current = currentPath.First.Value;
                NavMeshNode next = currentPath.First.Next.Value;
                int xd = next.isoPosition.x - current.isoPosition.x;
                int yd = next.isoPosition.y - current.isoPosition.y;

                bool flipped = false;
                newAnimation = WALKING_ANIM;
                // The step direction chooses the skeleton and flip. From (3,5) to (2,5), xd = -1
                // gives front, flipped. From (3,5) to (3,4), yd = -1 gives front, not flipped.
                // From (3,5) to (4,5), xd = 1 gives back, flipped. From (3,5) to (3,6) gives back,
                // not flipped.
                if (yd == -1 || xd == -1) {
                    _currentSkeleton = eSkeletonType.eFront;
                    flipped = xd == -1;
                    activeWorkerAnimation = _frontAnimation;
                } else {
                    _currentSkeleton = eSkeletonType.eBack;
                    flipped = xd == 1;
                    activeWorkerAnimation = _backAnimation;
                }
                UpdateVisibleSkeleton();

                Vector3 scale = new Vector3(flipped ? -1 : 1, 1, 1);
                _frontSkeleton.transform.localScale = scale;
                _backSkeleton.transform.localScale = scale;

                _currentTarget = next;
                // The direction is worked out in local space with z zeroed, so depth does not
                // affect the distance covered.
                _direction = next.position - transform.localPosition;
                _direction.z = 0;
                Vector3 velocity = _direction.normalized * speed * Time.deltaTime;

                float vMag = velocity.magnitude;
                // Snaps onto the node when this frame's step would overshoot it, or when it is
                // zero, as with a zero deltaTime or speed. With speed 2.5 and deltaTime 0.02 the
                // step is 0.05, so a remaining distance of 0.03 snaps.
                if (vMag == 0 || vMag > _direction.magnitude) {
                    Vector3 localPos = transform.localPosition;
                    localPos.Set(_currentTarget.position.x, _currentTarget.position.y, transform.localPosition.z);
                    transform.localPosition = localPos;
                    _isoX = _currentTarget.isoPosition.x;
                    _isoY = _currentTarget.isoPosition.y;
                    // The node just reached becomes the head. When it is the only node left, it is
                    // the destination, and clearing the path releases it through the setter.
                    currentPath.RemoveFirst();
                    if (currentPath.Count == 1) {
                        arrivedAtTarget = true;
                        currentPath = null;
                        if (_destroyWhenOnTarget) {
                            // The rest of this frame still runs after the destroy request.
                            Game.instance.DestroyObject(gameObject);
                        }
                        if (currentPath == null) {
                            activeWorkerAnimation = _frontAnimation;
                            SetFrontVisible();
                            newAnimation = IDLE_ANIM;
                        }
                    }
                }
                else {
                    transform.localPosition += velocity;
                }

                // Debug-only drawing of the remaining path in red, shifted by a fixed offset from
                // the floor root.
                if (floor.showDebugMavMesh && currentPath != null && currentPath.Count > 1) {
                    Vector3 offset = floor.WorldRootPos + new Vector3(0 , -0.76666665f, -10);
                    LinkedListNode<NavMeshNode> list = currentPath.First;
                    while (list != currentPath.Last) {
                        if (list.Next == null) break;
                        UnityEngine.Debug.DrawLine(offset + list.Value.position, offset + list.Next.Value.position, Color.red);
                        list = list.Next;
                    }
                }
            }
            else {
                // When idle, the character claims its cell if no one holds it. If that cell is
                // blocked or not walkable, it moves elsewhere.
                NavMeshNode floorNode = floor.GetNavNode(_isoX, _isoY);
                if (floorNode.baseAI == null) {
                    floorNode.baseAI = this;
                }

                if (floorNode.blocked || !floorNode.walkable) {
                    MoveElsewhere();
                }
            }

            if (activeWorkerAnimation != null) {
                // An animation is started only when the skeleton or the animation name changes, so
                // a looping walk is not restarted every frame.
                if ((activeWorkerAnimation != _lastFrameActiveWorker || newAnimation != _lastFrameAnimation)) {
                    PlayAnimation(newAnimation);
                    _lastFrameActiveWorker = activeWorkerAnimation;
                    _lastFrameAnimation = newAnimation;
                }
            }

            // A character that is leaving never gets arrival handling.
            if (_destroyWhenOnTarget == false && arrivedAtTarget) {
                SetFrontVisible();
                PlayAnimation(IDLE_ANIM);
                OnArrivedAtTarget();
            }

            // After the random idle delay, idle2 is played once on the front skeleton if its data
            // has that animation. AnimComplete then restores the previous animation.
            if (_currentState == eAnimState.eIdle) {
                if (Time.time - _animChangeTime > _animRandomTime) {
                    if (_frontAnimation.state.Data.SkeletonData.FindAnimation(IDLE_ANIM2) != null) {
                        PlayAnimationOnce(IDLE_ANIM2, eSkeletonType.eFront, null, DEFAULT_ANIM_SPEED);
                    }
                }
            }

            // Fades with the floor. For example, a fadeAlpha of 0.4 gives an alpha of 0.6 on both
            // skeletons' materials and on the bubble, and a shadow alpha of Lerp(0, 0.5, 0.6) =
            // 0.3. This work runs only when the active skeleton's alpha or first material alpha
            // differs from the target.
            float targetAlpha = 1 - floor.fadeAlpha;
            if (_lastFrameActiveWorker.alpha != targetAlpha ||
                (_lastFrameActiveWorker.renderer.sharedMaterials[0] != null && targetAlpha != _lastFrameActiveWorker.renderer.sharedMaterials[0].color.a)) {
                _lastFrameActiveWorker.alpha = targetAlpha;
                Color tintColor = new Color(1.0f, 1.0f, 1.0f, targetAlpha);
                foreach (Material material in _frontAnimation.renderer.sharedMaterials) {
                    if (material != null)
                        material.color = tintColor;
                }
                foreach (Material material in _backAnimation.renderer.sharedMaterials) {
                    if (material != null)
                        material.color = tintColor;
                }
                if (_bubble) {
                    _bubble.SetColor(tintColor);
                }

                OnColorChange(tintColor);

                float shadowAlpha = Mathf.Lerp(0.0f, AI_SHADOW_ALPHA, targetAlpha);
                tintColor = new Color(1.0f, 1.0f, 1.0f, shadowAlpha);
                shadow.color = tintColor;
            }

            // Sorting bounds are refreshed every frame, after any movement.
            _isoSorting.UpdateBounds();
        }

        protected virtual void OnArrivedAtTarget() {}

        protected virtual void OnColorChange(Color c) {}

        /// <summary>
        /// Releases both asset references, notifies onAiGoOut, detaches the XP handler and destroys
        /// the bubble, which is not a child of this object.
        /// </summary>
        protected virtual void OnDestroy() {
            _splineFrontReference.Unload();
            _splineBackReference.Unload();

            if (onAiGoOut != null)
                onAiGoOut(this);

            if (_workerXpControl != null) {
                _workerXpControl.OnStateChange -= OnXpControlStateChange;
            }

            if (_bubble != null) {
                Game.instance.DestroyObject(_bubble.gameObject);
            }
        }

        /// <summary>
        /// Does nothing until both skeletons exist.
        /// </summary>
        protected void UpdateVisibleSkeleton() {
            if (_backSkeleton == null || _frontSkeleton == null) 
                return;
            if (_currentSkeleton == eSkeletonType.eBack) {
                _backSkeleton.SetActive(true);
                _frontSkeleton.SetActive(false);
            } else {
                _backSkeleton.SetActive(false);
                _frontSkeleton.SetActive(true);
            }
        }

        protected void SetBackVisible() {
            _currentSkeleton = eSkeletonType.eBack;
            UpdateVisibleSkeleton();
        }

        protected void SetFrontVisible() {
            _currentSkeleton = eSkeletonType.eFront;
            UpdateVisibleSkeleton();
        }

        /// <summary>
        /// Plays on whichever skeleton is active, so SetFrontVisible or SetBackVisible must be
        /// called first. The loop flag only decides whether completion is handled through
        /// AnimComplete; the skeleton's own loop setting stays as OnAssetsLoaded set it.
        /// </summary>
        public void PlayAnimation(string animName, bool loop = true, AnimCompleteAction action = null) {
            if (_backSkeleton == null || _frontSkeleton == null)
                return;
            SkeletonAnimation animation = _backSkeleton.activeSelf ? _backAnimation : _frontAnimation;
            _currentFx = _backSkeleton.activeSelf ? _backFx : _frontFx;
            animation.AnimationName = animName;
            if (_resetAnim)
                animation.Reset();
            if (_currentFx != null)
                animation.state.Event += OnFxEvent;

            if (_statesByName.ContainsKey(animName))
                _currentState = _statesByName[animName];
            else
                _currentState = eAnimState.eOther;

            _animChangeTime = Time.time;
            _animRandomTime = UnityEngine.Random.Range(5f, 30f);

            // A non-looping play expects no completion action to be pending; AnimComplete clears
            // the action before calling it.
            if (!loop) {
                animation.state.Complete += AnimComplete;
                Debug.Assert(_actionOnComplete == null);
                _actionOnComplete = action;
            }

            if (onPlayAnim != null) 
                onPlayAnim(animName);

            // Kept in step with OnUpdate's change check, so OnUpdate does not replay what was just
            // started.
            _lastFrameAnimation = animName;
        }

        /// <summary>
        /// Restores the skeleton and animation saved by PlayAnimationOnce, marks nothing as
        /// pending, unsubscribes, and resets both speeds. The stored action runs last, after its
        /// field is cleared, so it can start another one-shot.
        /// </summary>
        private void AnimComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
            _currentSkeleton = _restoreSkeleton;
            UpdateVisibleSkeleton();
            PlayAnimation(_restoreAnimName);
            _restoreSkeleton = eSkeletonType.eInvalid;

            state.Complete -= AnimComplete;
            _frontAnimation.timeScale = DEFAULT_ANIM_SPEED;
            _backAnimation.timeScale = DEFAULT_ANIM_SPEED;

            if (_actionOnComplete != null) {
                AnimCompleteAction action = _actionOnComplete;
                _actionOnComplete = null;
                action();
            }
        }

        /// <summary>
        /// Saves the animation name of the skeleton now shown and that skeleton, so AnimComplete
        /// can return to them. Then it switches skeleton and speed and plays without looping.
        /// </summary>
        protected void PlayAnimationOnce(string animName, eSkeletonType skeleton, AnimCompleteAction action, float animSpeed = DEFAULT_ANIM_SPEED) {
            _restoreAnimName = _currentSkeleton == eSkeletonType.eBack ? _backAnimation.AnimationName : _frontAnimation.AnimationName;
            _restoreSkeleton = _currentSkeleton;
            _currentSkeleton = skeleton;

            UpdateVisibleSkeleton();
            _frontAnimation.timeScale = animSpeed;
            _backAnimation.timeScale = animSpeed;

            PlayAnimation(animName, false, action);
        }

        /// <summary>
        /// Flips by negating the children's x-scale; the root keeps _scaleFactor.
        /// </summary>
        protected void UpdateFlip(bool flipped) {
            _frontSkeleton.transform.localScale = new Vector3(flipped ? -1 : 1, 1, 1);
            _backSkeleton.transform.localScale = new Vector3(flipped ? -1 : 1, 1, 1);
        }

        public void GoOutAndDestroy() {
            GoOutAndDestroy(goOutPos);
        }

        /// <summary>
        /// Ignored when the character is already leaving along a path. Otherwise it paths to
        /// outPos, marks the character for destruction on arrival, and scales out any bubble.
        /// </summary>
        protected void GoOutAndDestroy(Vector2i outPos) {
            if (currentPath != null && _destroyWhenOnTarget) 
                return;


            currentPath = floor.FindPath(new Vector2i(_isoX, _isoY), outPos, this);

            _destroyWhenOnTarget = true;

            if (_bubble != null) {
                _bubble.ScaleOut();
            }
        }

        /// <summary>
        /// Re-rounds the cell from the transform first, because the character may be between nodes
        /// mid-walk.
        /// </summary>
        public void GoTo(NavMeshNode target) {
            Floor.GetRoundIsoPosFromLocalPos(transform.localPosition, out _isoX, out _isoY);
            currentPath = floor.FindPath(new Vector2i(_isoX, _isoY), target.isoPosition, this);
            _destroyWhenOnTarget = false;
        }

        /// <summary>
        /// Takes over another instance's path, target and cell, claims the target node, and places
        /// the transform exactly on its grid cell. Subclasses read _loaded to tell restored
        /// instances from new ones.
        /// </summary>
        public void Load(BaseAI ai) {
            _loaded = true;
            currentPath = ai._currentPath;
            goOutPos = ai.goOutPos;
            _currentTarget = ai._currentTarget;
            if (_currentTarget != null) {
                _currentTarget.baseAI = this;
            }
            _targetIsoX  = ai._targetIsoX;
            _targetIsoY = ai._targetIsoY;
            _isoX = ai._isoX;
            _isoY = ai._isoY;

            transform.localPosition = _isoX * Floor.xUnitVector + _isoY * Floor.yUnitVector;
        }

        /// <summary>
        /// Creates the bubble once, parented to this character but hidden, then fires
        /// onCreateAiBubble.
        /// </summary>
        public void CreateAiBubble() {
            if (_bubble == null) {
                _bubble = Game.instance.assets.CloneGameObject<AiBubble>("ai_bubble");
                _bubble.parent = transform;
                _bubble.gameObject.SetActive(false);
                Utils.Fire(onCreateAiBubble);
            }
        }

        /// <summary>
        /// Position and iso cell change together; the path and current target are dropped.
        /// </summary>
        public void Teleport(Vector2i target) {
            transform.localPosition = target.x * Floor.xUnitVector + target.y * Floor.yUnitVector;
            _isoX = target.x;
            _isoY = target.y;
            currentPath = null;
            _currentTarget = null;
        }

        /// <summary>
        /// Finishes movement at once. A leaving character is destroyed. Any other character with a
        /// path jumps to the path's last node and gets the same idle and arrival handling as a
        /// normal arrival.
        /// </summary>
        public void DestroyOrTeleport() {
            if (_destroyWhenOnTarget) {
                currentPath = null;
                Game.instance.DestroyObject(gameObject);
            } else {
                if (currentPath != null) {
                    Teleport(currentPath.Last.Value.isoPosition);
                    SetFrontVisible();
                    PlayAnimation(IDLE_ANIM);
                    OnArrivedAtTarget();
                }
            }
        }

        /// <summary>
        /// Hides the particles while the level-up plays; OnLevelupFinished shows them again when it
        /// completes.
        /// </summary>
        public void PlayLevelupAnim() {
            if (_particles != null) {
                _particles.gameObject.SetActive(false);
            }
            PlayAnimationOnce(LEVEL_UP_ANIM, eSkeletonType.eFront, OnLevelupFinished, DEFAULT_ANIM_SPEED);
            Game.instance.fxManager.LevelUpAi(this);
        }

        protected void OnLevelupFinished() {
            if (_particles != null) {
                _particles.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// A static field keeps one selected character at a time by clearing the flag on the
        /// previous one.
        /// </summary>
        protected override void OnInputMouseUpAsButton() {
            if (_selectedAi != null) {
                _selectedAi._isMouseActive = false;
            }

            _isMouseActive = true;
            _selectedAi = this;
        }

        /// <summary>
        /// Spawns the control at most once, and only when a prefab is set. Its autoUpdate is the
        /// opposite of manualXpControlUpdate.
        /// </summary>
        void SpawnXpControl() {
            if (_workerXpControl != null || _workerXpControlPrefabs == null)
                return;

            _workerXpControl = Control.Clone<WorkerXpControl>(_workerXpControlPrefabs, false);
            _workerXpControl.InitWorkerAi(this);
            _workerXpControl.OnStateChange += OnXpControlStateChange;
            _workerXpControl.autoUpdate = !manualXpControlUpdate;
        }

        protected virtual void OnXpControlStateChange() { }

        /// <summary>
        /// Allowed when forced, when the "sell_item" tutorial flag is set, or when the user level
        /// is above that tutorial's level. For example, with a tutorial level of 3, a user at level
        /// 4 can click.
        /// </summary>
        protected virtual bool CanClick() {
            TutorialData td = Game.instance.data.tutorials["sell_item"];
            return Game.instance.user.ForceCanClickOnVisitor || 
                Game.instance.user.Tutorials.HasFlag(td.index) || 
                Game.instance.user.Level > td.level;
        }
    }
}
