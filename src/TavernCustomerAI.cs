/*
 * Drives characters on a floor: tavern customers, a tutorial guide, shop visitors and workshop
 * workers, plus a Job record that ties an employee to a module. Each character idles, waits on a
 * countdown or a data event, then asks the floor for a free nav node and a path into currentPath.
 * OnUpdate plans a new path only while currentPath is null, and OnArrivedAtTarget decides what
 * happens at the end of a walk. Handlers are attached to model or view events in OnStart and
 * removed in OnDestroy, so each subscription must stay paired. Job.StartJob finds the WorkerAI by
 * worker uid and calls StartWork, and Job.Stop calls StopWork.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Tavern customer that idles for a random time, then leaves or walks to another free tavern
	/// node, and leaves at once when its customer enters a quest.
	/// </summary>
	public class TavernCustomerAI : BaseAI
	{
		private const float MIN_TIME_IDLE_IN_TAVERN = 15f;
		private const float MAX_TIME_IDLE_IN_TAVERN = 60f;
		private const int CHANCE_TO_LEAVE_TAVERN = 3;
		public Customer customer;
		/// <summary>
		/// Seconds left before the next move decision. OnUpdate counts it down and each arrival
		/// resets it.
		/// </summary>
		private float _nextMove;

		protected override void OnStart()
		{
			// Random.Range with float bounds picks a value inclusive at both ends, so the first
			// wander happens 15 to 60 seconds after spawn.
			PlayAnimation(IDLE_ANIM, true, null);
			_nextMove = Random.Range(MIN_TIME_IDLE_IN_TAVERN, MAX_TIME_IDLE_IN_TAVERN);
			if (customer != null)
			{
				// OnDestroy removes this handler behind the same null check.
				customer.QuestAt.onChange += OnQuestAtChangeCustomer;
			}
		}

		private void OnQuestAtChangeCustomer(object sender, CallbackArg e)
		{
			// Runs on any QuestAt change, but only a change that leaves the customer in a quest
			// sends them out.
			if (customer.InQuest)
			{
				GoOutAndDestroy();
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (customer != null)
			{
				customer.QuestAt.onChange -= OnQuestAtChangeCustomer;
			}
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			_nextMove -= Time.deltaTime;
			// The decision waits until the customer is not walking. The countdown keeps falling
			// during a walk, but the arrival resets it.
			if (currentPath == null && _nextMove < 0f)
			{
				// Random.Range with int bounds excludes the upper bound, giving 0, 1 or 2, so a
				// customer leaves on one idle timeout in three (CHANCE_TO_LEAVE_TAVERN) and
				// wanders to another free tavern node otherwise.
				if (Random.Range(0, CHANCE_TO_LEAVE_TAVERN) == 0)
				{
					GoOutAndDestroy();
				}
				else
				{
					NavMeshNode freeNavNode = floor.GetFreeNavNode(eFloorId.eTavern, this);
					Vector2i isoStart = new Vector2i(_isoX, _isoY);
					currentPath = floor.FindPath(isoStart, freeNavNode.isoPosition, this);
				}
			}
		}

		protected override void OnArrivedAtTarget()
		{
			base.OnArrivedAtTarget();
			// Each arrival restarts the idle window, so a roll of 30 gives 30 seconds of standing
			// before the next decision.
			_nextMove = Random.Range(MIN_TIME_IDLE_IN_TAVERN, MAX_TIME_IDLE_IN_TAVERN);
		}
	}
	/// <summary>
	/// Tutorial guide that wanders the shop and carries a help bubble driven by ViewTutorial
	/// events. Clicking it plays the current tutorial's help.
	/// </summary>
	public class TutorialGirlAI : BaseAI
	{
		private const float MIN_TIME_IDLE_IN_SHOP = 5f;
		private const float MAX_TIME_IDLE_IN_SHOP = 20f;
		private float _nextMove;
		/// <summary>
		/// Stays true until the first PopTutorialBubble, which uses PopIn; every later pop uses
		/// ScaleIn.
		/// </summary>
		private bool firstSpawn;

		private void Awake()
		{
			_hasXpControl = false;
			_resetAnim = false;
		}

		protected override void OnStart()
		{
			PlayAnimation(IDLE_ANIM, true, null);
			// Calling the arrival handler here seeds _nextMove, giving 5 to 20 seconds of idling
			// before the first walk.
			OnArrivedAtTarget();
			_bubble.OnClick += OnInputMouseUpAsButton;
			SpriteRenderer component = _bubble.GetComponent<SpriteRenderer>();
			// Drops the bubble five sorting steps lower, so sprites in that range draw over it.
			component.sortingOrder -= 5;
			ViewTutorial layoutView = Game.instance.views.GetLayoutView<ViewTutorial>();
			if (layoutView != null)
			{
				// OnDestroy detaches these three handlers, again only when the view exists.
				layoutView.noTutorialEvent += Despawn;
				layoutView.ScaleOutTutorialBubbleEvent += ScaleOutBubble;
				layoutView.PopTutorialBubbleEvent += PopBubble;
			}
			firstSpawn = true;
		}

		private void PopBubble(object sender = null, System.EventArgs e = null)
		{
			PopTutorialBubble();
		}

		private void ScaleOutBubble(object sender = null, System.EventArgs e = null)
		{
			if (_bubble != null)
			{
				_bubble.ScaleOut();
			}
		}

		private void Despawn(object sender = null, System.EventArgs e = null)
		{
			GoOutAndDestroy();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_bubble != null)
			{
				_bubble.OnClick -= OnInputMouseUpAsButton;
			}
			ViewTutorial layoutView = Game.instance.views.GetLayoutView<ViewTutorial>();
			if (layoutView != null)
			{
				layoutView.noTutorialEvent -= Despawn;
				layoutView.ScaleOutTutorialBubbleEvent -= ScaleOutBubble;
				layoutView.PopTutorialBubbleEvent -= PopBubble;
			}
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			_nextMove -= Time.deltaTime;
			// Unlike the tavern customer, this character never leaves on its own; each timeout
			// picks a new free shop node.
			if (currentPath == null && _nextMove < 0f)
			{
				NavMeshNode freeNavNode = floor.GetFreeNavNode(eFloorId.eShop, this);
				Vector2i isoStart = new Vector2i(_isoX, _isoY);
				currentPath = floor.FindPath(isoStart, freeNavNode.isoPosition, this);
			}
		}

		protected override void OnArrivedAtTarget()
		{
			base.OnArrivedAtTarget();
			_nextMove = Random.Range(MIN_TIME_IDLE_IN_SHOP, MAX_TIME_IDLE_IN_SHOP);
		}

		protected override void OnInputMouseUpAsButton()
		{
			ViewTutorial layoutView = Game.instance.views.GetLayoutView<ViewTutorial>();
			// The help and its sound play only while a tutorial is active.
			if (layoutView != null && layoutView.currentTutorial != null)
			{
				layoutView.currentTutorial.PlayHelp();
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen, null, eSoundId.eInvalidSoundId, 1f, 1f);
			}
		}

		private void PopTutorialBubble()
		{
			// A guide with _destroyWhenOnTarget set shows no help bubble.
			if (!_destroyWhenOnTarget)
			{
				_bubble.UpdateInnerImage("icon_help", false);
				_bubble.UpdateInnerImageScale(new Vector3(2f, 2f, 1f));
				if (firstSpawn)
				{
					firstSpawn = false;
					_bubble.PopIn();
				}
				else
				{
					_bubble.ScaleIn();
				}
			}
		}
	}
	/// <summary>
	/// Shop visitor that binds to its Visitor model by aiName and walks or teleports to a free shop
	/// node. It shows the requested item in its bubble and leaves after a successful transaction or
	/// when the model no longer matches.
	/// </summary>
	public class VisitorAI : BaseAI
	{
		public delegate void OnAiArrivedInShop();

		public GameObject AiCoinsTarget;
		private Visitor _visitor;
		/// <summary>
		/// Set on arrival and cleared when the model changes away, so the dialog opens only for a
		/// visitor standing in place.
		/// </summary>
		private bool _canClick;
		/// <summary>
		/// Uid captured at bind time, which lets OnVisitorChanges notice the model being cleared or
		/// replaced.
		/// </summary>
		private string _uid;
		private bool _passBy;
		public bool teleport;
		private bool _checkScaleIn;
		/// <summary>
		/// Set after a successful transaction so a model change during the fist pump does not start
		/// a second exit; the fist-pump callback does the exit.
		/// </summary>
		private bool _forceIdle;
		/// <summary>
		/// Static, so one handler list serves every visitor.
		/// </summary>
		public static OnAiArrivedInShop onAiArrivedInShop;

		public Visitor visitor
		{
			get
			{
				return _visitor;
			}
		}

		public bool passBy
		{
			get
			{
				return _passBy;
			}
			set
			{
				_passBy = value;
				if (_passBy)
				{
					// Setting passBy to true turns bubble creation off; setting it to false leaves
					// _createAiBubble unchanged.
					_createAiBubble = false;
				}
			}
		}

		private void Awake()
		{
			_hasXpControl = false;
		}

		protected override void OnStart()
		{
			// Pass-by visitors head straight for goOutPos and never bind a Visitor model.
			if (passBy)
			{
				GoOutAndDestroy(goOutPos);
			}
			else
			{
				VisitorGoInShop();
			}
		}

		public void VisitorGoInShop()
		{
			// Binding runs once per AI, and later calls only refresh the bubble and the target. A
			// Visitor whose Uid equals aiName must exist, because the result is used without a
			// check.
			if (_visitor == null)
			{
				_visitor = Game.instance.currentShopUser.Visitors.FirstOrDefault((Visitor x) => x.Uid.value == aiName);
				_visitor.onTransactionSucceed += OnTransactionSucceed;
				_visitor.callbackContext.onChanges += OnVisitorChanges;
				_uid = (string)_visitor.Uid;
				if (_bubble != null)
				{
					// Removing before adding keeps exactly one click handler if this bubble was
					// already subscribed.
					_bubble.OnClick -= OnInputMouseUpAsButton;
					_bubble.OnClick += OnInputMouseUpAsButton;
				}
			}
			if (_bubble != null)
			{
				_bubble.UpdateInnerImage(string.Format("{0}_icon", _visitor.RequestedUid), true);
				if (visitor.Type == "seller")
				{
					// Sellers get a yellow-tinted bubble and every other type gets plain white.
					_bubble.bubbleImage.color = new Color(1f, 0.945f, 0.5f);
				}
				else
				{
					_bubble.bubbleImage.color = new Color(1f, 1f, 1f);
				}
			}
			_destroyWhenOnTarget = false;
			NavMeshNode freeNavNode = floor.GetFreeNavNode(eFloorId.eShop, this);
			if (teleport)
			{
				Teleport(freeNavNode.isoPosition);
				// While visiting, a teleported visitor skips arrival handling, so it gets neither
				// a bubble nor clicks.
				if (!Game.instance.visiting)
				{
					OnArrivedAtTarget();
				}
				PlayAnimation(IDLE_ANIM, true, null);
			}
			else
			{
				currentPath = floor.FindPath(new Vector2i(_isoX, _isoY), freeNavNode.isoPosition, this);
			}
		}

		private void OnEnable()
		{
			// Re-enabled mid-path, the visitor jumps to the end of the path instead of resuming.
			// One flagged to be destroyed on arrival is destroyed, and any other is teleported to
			// the last node and treated as arrived, unless it is passing by.
			if (currentPath != null)
			{
				if (_destroyWhenOnTarget)
				{
					Game.instance.DestroyObject(base.gameObject);
				}
				else
				{
					Teleport(currentPath.Last.Value.isoPosition);
					if (!passBy)
					{
						OnArrivedAtTarget();
					}
					SetFrontVisible();
					PlayAnimation(IDLE_ANIM, true, null);
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_visitor != null)
			{
				_visitor.callbackContext.onChanges -= OnVisitorChanges;
				_visitor.onTransactionSucceed -= OnTransactionSucceed;
			}
			if (_bubble != null)
			{
				_bubble.OnClick -= OnInputMouseUpAsButton;
			}
		}

		private void OnTransactionSucceed()
		{
			// Clearing the path stops the walk. The fist pump starts 0.5 seconds later, and its
			// finish callback sends the visitor out.
			currentPath = null;
			_forceIdle = true;
			StartCoroutine(FistPumpCountDown());
		}

		private  IEnumerator FistPumpCountDown()
		{
			yield return new WaitForSeconds(0.5f);
			PlayAnimationOnce(FISTPUMP_ANIM, eSkeletonType.eFront, OnFistPumpFinish, 1f);
		}

		private void VisitorGoOutAndDestroy()
		{
			if (_visitor != null)
			{
				_visitor.onTransactionSucceed -= OnTransactionSucceed;
				_visitor.callbackContext.onChanges -= OnVisitorChanges;
				_visitor = null;
				GoOutAndDestroy(goOutPos);
			}
		}

		private void OnFistPumpFinish()
		{
			VisitorGoOutAndDestroy();
		}

		private void OnVisitorChanges(object sender, CallbackArgs e)
		{
			// The model counts as gone when it is unbound, its uid is null or its uid differs from
			// the cached one. The bubble then hides and the visitor leaves unless a transaction is
			// finishing; otherwise only the request icon refreshes.
			if (_visitor == null || _visitor.Uid.value == null || _visitor.Uid.value != _uid)
			{
				_canClick = false;
				if (_bubble == null || _bubble.gameObject == null)
				{
					Debug.Log("Invalid bubble");
				}
				else
				{
					_bubble.ScaleOut();
				}
				if (!_forceIdle)
				{
					VisitorGoOutAndDestroy();
				}
			}
			else if (_bubble != null)
			{
				_bubble.UpdateInnerImage(string.Format("{0}_icon", _visitor.RequestedUid), true);
			}
		}

		protected override void OnInputMouseUpAsButton()
		{
			if (_canClick && CanClick())
			{
				ViewDialog viewDialog = Game.instance.views.ViewCreate<ViewDialog>();
				viewDialog.visitor = _visitor;
				viewDialog.ViewShow();
			}
		}

		protected override void OnArrivedAtTarget()
		{
			base.OnArrivedAtTarget();
			_canClick = true;
			// The bubble shows only for a request outside visiting mode. If the user cannot speak
			// to visitors yet, _checkScaleIn defers it to OnUpdate and onAiArrivedInShop fires.
			// Teleported visitors pop their bubble in and walkers scale it in.
			if (_visitor.RequestedUid != null && !Game.instance.visiting)
			{
				if (!Game.instance.user.CanSpeakToVisitor())
				{
					_checkScaleIn = true;
					if (onAiArrivedInShop != null)
					{
						onAiArrivedInShop();
					}
				}
				else if (teleport)
				{
					_bubble.PopIn();
				}
				else
				{
					_bubble.ScaleIn();
				}
			}
		}

		protected override void OnUpdate()
		{
			// Polled every frame until speaking is allowed, then cleared, so the deferred scale-in
			// runs once.
			if (_checkScaleIn && Game.instance.user.CanSpeakToVisitor())
			{
				_bubble.ScaleIn();
				_checkScaleIn = false;
			}
			base.OnUpdate();
		}

		protected override void OnColorChange(Color c)
		{
			// Child objects of both skeletons show only at full opacity, so an alpha of 0.5 hides
			// them.
			foreach (Transform item in _frontAnimation.transform)
			{
				item.gameObject.SetActive(c.a == 1f);
			}
			foreach (Transform item in _backAnimation.transform)
			{
				item.gameObject.SetActive(c.a == 1f);
			}
		}
	}
	/// <summary>
	/// Workshop worker that walks to a module's anchor tile and plays the working animation there.
	/// It shows a level-up control while its worker has free points and opens the worker detail
	/// view on click.
	/// </summary>
	public class WorkerAI : BaseAI
	{
		private const string WORKING_ANIM = "working";

		/// <summary>
		/// Null while idle. StartWork marks the module used and StopWork releases it.
		/// </summary>
		private GameModule _workingModule;
		private Worker _worker;
		public WorkerLevelUpControl workerLevelUpControlPrefab;
		private WorkerLevelUpControl _workerLevelUpControl;
		/// <summary>
		/// Becomes false once alpha drops to 0.95 or below, and working events then skip the
		/// particles.
		/// </summary>
		private bool _visible = true;

		public GameModule workingModule
		{
			get
			{
				return _workingModule;
			}
		}

		private void Awake()
		{
			_createAiBubble = false;
		}

		protected override void OnStart()
		{
			if (_workingModule == null)
			{
				SetFrontVisible();
				PlayAnimation(IDLE_ANIM, true, null);
			}
			else
			{
				StartWork(_workingModule);
			}
			// In visiting mode there is no change subscription or level-up control, so
			// _workerLevelUpControl stays null.
			_worker = Game.instance.user.FindWorkerByUid(aiName);
			if (_worker != null && !Game.instance.visiting)
			{
				_worker.callbackContext.onChanges += OnWorkerChange;
				_workerLevelUpControl = Control.Clone(workerLevelUpControlPrefab, false);
				_workerLevelUpControl.worker = _worker;
				_workerLevelUpControl.transform.SetParent(base.transform, false);
				OnWorkerChange();
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_worker != null)
			{
				_worker.callbackContext.onChanges -= OnWorkerChange;
			}
		}

		public void StartWork(GameModule module)
		{
			_workingModule = module;
			// Before start, the call only records the module, and OnStart later calls StartWork
			// again with it.
			if (!IsStarted())
			{
				return;
			}
			// The target tile is the module position plus its anchor, so (4,6) plus (1,0) gives
			// (5,6).
			Vector2i station = module.IsoPosition + module.anchor;
			if (Game.instance.visiting)
			{
				// Teleporting first makes start equal the station, so arrival runs at once with no
				// path.
				Teleport(station);
			}
			Vector2i isoStart = new Vector2i(_isoX, _isoY);
			if ((isoStart != station))
			{
				currentPath = floor.FindPath(isoStart, station, this);
			}
			else
			{
				currentPath = null;
				OnArrivedAtTarget();
			}
			module.currentlyUsed = true;
		}

		public void StopWork()
		{
			SetFrontVisible();
			if (_workingModule == null)
			{
				return;
			}
			_workingModule.currentlyUsed = false;
			_workingModule = null;
			if (_particles != null)
			{
				_particles.gameObject.SetActive(false);
			}
			// The module is released before the walk to a free workshop node, so another worker
			// can take it.
			currentPath = floor.FindPath(new Vector2i(_isoX, _isoY), floor.GetFreeNavNode(eFloorId.eWorkshop, this).isoPosition, this);
		}

		protected override void OnArrivedAtTarget()
		{
			// This override does not call the base version. An arrival with no module, such as
			// after StopWork, does nothing here.
			if (!(_workingModule == null))
			{
				SetBackVisible();
				PlayAnimation(WORKING_ANIM, true, null);
				Spine.AnimationState state = _backAnimation.state;
				// Every Spine event of the working animation triggers the particles.
				state.Event += OnWorkingEvent;
				if (_particles != null)
				{
					_particles.gameObject.SetActive(true);
				}
				UpdateFlip(_workingModule.flipped);
			}
		}

		public override void MoveElsewhere()
		{
			// Only idle workers are moved; a working worker stays at its station.
			if (!(_workingModule != null))
			{
				NavMeshNode freeNavNode = floor.GetFreeNavNode(eFloorId.eWorkshop, this);
				GoTo(freeNavNode);
			}
		}

		protected override void OnColorChange(Color c)
		{
			if (_workerLevelUpControl != null)
			{
				_workerLevelUpControl.SetColor(c);
			}
			_visible = (c.a > 0.949999988079071);
		}

		private void OnWorkingEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
		{
			if (_particles != null && _visible)
			{
				_particles.Play(true);
			}
		}

		protected override void OnInputMouseUpAsButton()
		{
			if (CanClick() && !Game.instance.visiting && _worker != null)
			{
				ViewDetail viewDetail = Game.instance.views.ViewCreate<ViewDetail>();
				viewDetail.worker = _worker;
				viewDetail.ViewShow();
			}
		}

		private void OnWorkerChange(object sender = null, CallbackArgs e = null)
		{
			// Acts only while the XP control is absent or deactivated, so the level-up control
			// never shows during the XP display.
			if (_workerXpControl == null || _workerXpControl.state == WorkerXpControl.ControlState.Deactivated)
			{
				if (_worker != null && (long)_worker.free > 0L)
				{
					_workerLevelUpControl.FadeIn();
				}
				else if (_workerLevelUpControl != null && _workerLevelUpControl.gameObject.activeInHierarchy)
				{
					_workerLevelUpControl.FadeOut();
				}
			}
		}

		protected override void OnXpControlStateChange()
		{
			// The XP control fading in hides the level-up control, and its deactivation rechecks
			// the free points.
			if (_workerXpControl.state == WorkerXpControl.ControlState.FadeIn && _workerLevelUpControl != null)
			{
				_workerLevelUpControl.FadeOut();
			}
			if (_workerXpControl.state == WorkerXpControl.ControlState.Deactivated)
			{
				OnWorkerChange();
			}
		}
	}
	/// <summary>
	/// Pairs an employee with a module. StartJob must run before Stop, because Stop uses the
	/// WorkerAI that StartJob looks up.
	/// </summary>
	internal class Job
	{
		public Employee employee;
		public GameModule gameModule;
		public float startTime;
		private ViewShop _world;
		private WorkerAI _workerAI;

		public Job(Employee emp, GameModule module, ViewShop world)
		{
			gameModule = module;
			employee = emp;
			_world = world;
		}

		public void StartJob()
		{
			_workerAI = _world.FindWorkerAi((string)employee.Worker.Uid);
			Debug.Assert(_workerAI != null);
			_workerAI.StartWork(gameModule);
			// Time.time is seconds since the game started, taken when the worker is sent to work.
			startTime = Time.time;
		}

		public void Stop()
		{
			_workerAI.StopWork();
		}
	}
}
