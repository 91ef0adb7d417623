/*
 * Drives the character that stands for the user's Bulk, either waiting in the tavern or walking
 * into the shop. The Bulk is fetched lazily, and its change callback is subscribed when the bubble
 * is created; each change decides whether the character stays or leaves. Arrival enables clicks
 * and shows the bubble; in the tavern the bubble also counts down to the bulk's completion.
 * Leaving unsubscribes and clears the cached Bulk, which also keeps GoOutAndDestroy from running
 * twice.
 */
using UnityEngine;

namespace Bellanor
{
	public class BulkAI : BaseAI
	{
		public static System.Action onBulkAcknowledge;

		Bulk _bulk;
		bool _canClick;
		bool _shouldGoOutAndDestroy = false;
		bool _forceIdle = false;

		public bool teleport { get; set; }
		public bool isShop { get; set; }

		/// <summary>
		/// Reads Game.instance.user.Bulk on first access. While _bulk is still null, it also marks
		/// that OnChanges is not subscribed.
		/// </summary>
		public Bulk bulk
		{
			get
			{
				if (_bulk == null) {
					_bulk = Game.instance.user.Bulk;
				}
				return _bulk;
			}
		}

		void Awake()
		{
			_pooled = true;
		}

		protected override void OnStart()
		{
			CreateBubble();

			// Tavern characters and teleporting ones are treated as arrived at once; only a
			// walking shop character gets a path.
			if (!isShop || teleport) {
				OnArrivedAtTarget();
				PlayAnimation(IDLE_ANIM, true);
			}
			else {
				GoInShop();
			}
		}

		protected override eFloorId GetDefaultFloor()
		{
			if (isShop) {
				return eFloorId.eShop;
			} else {
				return eFloorId.eTavern;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_bulk != null) {
				bulk.callbackContext.onChanges -= OnChanges;
				_bulk = null;
			}

			if(_bubble != null)
			{
				_bubble.OnClick -= OnInputMouseUpAsButton;
			}
		}

		void OnEnable()
		{
			var notInTransition = !Game.instance.views.IsInTransition();
			// Acts only when re-enabled while a view transition is running and a path is still
			// set. The character is then either destroyed or snapped to the path's last node and
			// treated as arrived.
			if (currentPath != null && !notInTransition){
				if (_destroyWhenOnTarget) {
					Game.instance.DestroyObject(gameObject);
				} else {
					Teleport(currentPath.Last.Value);
					SetFrontVisible();
					PlayAnimation(IDLE_ANIM, true);
					OnArrivedAtTarget();
				}
			}
		}

		void OnDisable()
		{
			if(_shouldGoOutAndDestroy)
			{
				GoOut();
				_shouldGoOutAndDestroy = false;
			}
		}

		protected override void OnInputMouseUpAsButton()
		{
			if (!_canClick || !CanClick()) {
				return;
			}

			ViewBulk v = Game.instance.views.ViewCreate<ViewBulk>();
			v.ViewShow();
		}

		protected override void OnArrivedAtTarget()
		{
			base.OnArrivedAtTarget();

			_canClick = true;

			if (!Game.instance.visiting) {
				if (teleport) {
					_bubble.PopIn();
				} else {
					_bubble.ScaleIn(true);
				}
			}

			if (!isShop) {
				// Tavern bulks count down to localCompleteAt, after which the bubble shows the
				// bulk_expired text.
				_bubble.SetTimerMode(true, (System.DateTime)bulk.localCompleteAt, Game.instance.text.GetText("bulk_expired", true));
			}
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
		}

		void OnBulkAcknowledge()
		{
			currentPath = null;
			_forceIdle = true;
			_shouldGoOutAndDestroy = true;
			if(currentPath == null)
			{
				GoOut();
			}
		}

		public void GoInShop()
		{
			var exitPoint = floor.GetFreeNavNode(eFloorId.eShop, this);

			if (teleport) {
				Teleport(exitPoint);

				if (!Game.instance.visiting) {
					OnArrivedAtTarget();
				}

				PlayAnimation(IDLE_ANIM, true);

				teleport = false;
			} else {
				currentPath = floor.FindPath(new Vector2i(_isoX, _isoY), exitPoint.isoPosition, this);
			}
		}

		public void CreateBubble()
		{
			// Subscribing only while _bulk is null, then reading bulk, caches it, so repeated
			// calls don't add the handler twice.
			if (_bulk == null) {
				bulk.callbackContext.onChanges += OnChanges;

				if(_bubble != null){
					_bubble.OnClick -= OnInputMouseUpAsButton;
					_bubble.OnClick += OnInputMouseUpAsButton;
				}
			}

			if(_bubble != null){
				_bubble.UpdateInnerImage("icon_bulk", false);
				_bubble.UpdateInnerImageScale(new Vector3(2, 2, 2));
				_bubble.bubbleImage.color = new Color(1, 1, 1);
			}

			_destroyWhenOnTarget = false;
		}

		void GoOut()
		{
			if (_bulk != null) {
				bulk.callbackContext.onChanges -= OnChanges;
				_bulk = null;

				GoOutAndDestroy(goOutPos);
			}

			_forceIdle = false;
		}

		void OnChanges(object sender, CallbackArgs e)
		{
			// In the shop the character stays only in Visit state, and in the tavern only in Wait;
			// any other state means leaving.
			var leaving = isShop ? (bulk.currentState != Bulk.State.Visit) : (bulk.currentState != Bulk.State.Wait);

			if (leaving) {
				_canClick = false;

				if (_bubble == null || _bubble.gameObject == null) {
					Debug.Log("Invalid bubble");
				} else {
					_bubble.ScaleOut();
				}

				// _forceIdle suppresses the walk-out here, but the bubble is still scaled out and
				// clicks are still disabled.
				if(!_forceIdle)
				{
					GoOut();
				}
			} else if (_bubble != null) {
				_bubble.UpdateInnerImage("icon_bulk", false);
				_bubble.UpdateInnerImageScale(new Vector3(2, 2, 2));
			}
		}
	}
}
