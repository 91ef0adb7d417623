/*
 * Builds the tavern scene when the view is shown and tears it down on shutdown. Build creates the
 * floor first and then a camera sized to the floor's bounds. It spawns hero and bulk characters
 * and subscribes to the user's customer and bulk events. Customer events only set a dirty flag,
 * and Update turns that flag into at most one UpdateHeroes pass per frame; bulk events update the
 * bulk character at once. Update also spawns the wandering NPC every frame once its delay has
 * passed. Every character is parented under the floor, so destroying the floor in Unbuild removes
 * all of them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// The tavern's iso world. Showing it builds a Floor of hall (eTavern) and bar (eBarMan)
	/// tiles, from the NavMeshInfo markers placed in the tavern when there are any, and puts the
	/// user's heroes in it: heroes ready for a quest wait with a quest bubble, resting ones
	/// wander, recruitable ones offer themselves; a waiting bulk customer stands there too. Heroes
	/// leave when sent on a quest and come back through the door.
	/// </summary>
	public class ViewTavern : View
	{
		/// <summary>
		/// Used only when no NavMeshInfo markers exist. WIDTH counts tiles along y and DEPTH counts
		/// tiles along x, as the loops in BuildFloor show.
		/// </summary>
		public const int DEFAULT_WIDTH = 8;
		public const int DEFAULT_DEPTH = 6;
		/// <summary>
		/// Serves as both the aiName and the assetName of the bulk character.
		/// </summary>
		public const string BULK_ASSET = "bulk";

		Floor _floor;
		IsoCamera _isoCamera;
		User _user;
		/// <summary>
		/// Stops Build from running twice, and keeps Update idle before Build and after Unbuild.
		/// </summary>
		bool _built;
		/// <summary>
		/// Several customer events in one frame cause a single reconcile in Update.
		/// </summary>
		bool _heroesDirty;
		/// <summary>
		/// Keyed by the hero's Uid, which is also each AI's aiName, so OnHeroGone can find the
		/// entry again.
		/// </summary>
		Dictionary<string, BaseAI> _heroes = new Dictionary<string, BaseAI>();
		BulkAI _bulkAI;
		/// <summary>
		/// Created once, on first use in UpdateNPC; Unbuild leaves it in place.
		/// </summary>
		InteractiveNPC _npc;
		InteractiveNPCAI _npcAI;
		WaypointGroup _waypoints;

		public Floor currentFloor
		{
			get { return _floor; }
		}

		protected override void OnViewShow()
		{
			base.OnViewShow();
			// Build returns early when there is no user, and nothing retries it until the view is
			// shown again.
			Build();
		}

		protected override void OnViewShutdown()
		{
			Unbuild();
			base.OnViewShutdown();
		}

		void OnDestroy()
		{
			// Once Unbuild has cleared _user, this call does nothing.
			Unsubscribe();
		}

		void Build()
		{
			if (_built || Game.instance.user == null)
			{
				return;
			}
			_built = true;
			_user = Game.instance.user;

			GameObject floorObject = new GameObject("Floor");
			floorObject.transform.SetParent(transform, false);
			_floor = floorObject.AddComponent<Floor>();
			// Must run before the camera setup, which reads the floor origin and size set by
			// SetBounds.
			BuildFloor();

			GameObject cameraObject = new GameObject("IsoCamera");
			cameraObject.transform.SetParent(transform, false);
			cameraObject.AddComponent<Camera>();
			_isoCamera = cameraObject.AddComponent<IsoCamera>();
			_floor._camera = _isoCamera.camera;
			// Finds the midpoint of the graphic bounds in sub-tile units. Multiplying by SUB_TILES
			// before halving keeps an odd size from losing half a tile: with origin 0 and size 6
			// the midpoint is 3 * SUB_TILES.
			Vector3 center = _floor.transform.position + Floor.GetLocalPosFromIsoPos(
				(_floor.origin.x * 2 + _floor.gfxSizeX) * Floor.SUB_TILES / 2,
				(_floor.origin.y * 2 + _floor.gfxSizeY) * Floor.SUB_TILES / 2);
			// Puts the camera over the centre and back along z, in front of the scene.
			cameraObject.transform.position = new Vector3(center.x, center.y, -100f);
			_isoCamera.SetZoom((_floor.gfxSizeX + _floor.gfxSizeY) * Floor.yGraphicUnitVector.y * 0.6f);

			// With initial set to true, existing heroes appear standing on free nodes, and a
			// waiting bulk customer is placed by teleport.
			UpdateHeroes(true);
			UpdateBulk(true);

			_user.Customers.onChange += OnCustomersChange;
			_user.Customers.onChildChange += OnCustomersChange;
			// Subscribes to bulk changes only if Bulk exists at build time; Unsubscribe checks the
			// same condition again.
			if (_user.Bulk != null)
			{
				_user.Bulk.callbackContext.onChanges += OnBulkChange;
			}
		}

		void Unsubscribe()
		{
			if (_user == null)
			{
				return;
			}
			_user.Customers.onChange -= OnCustomersChange;
			_user.Customers.onChildChange -= OnCustomersChange;
			if (_user.Bulk != null)
			{
				_user.Bulk.callbackContext.onChanges -= OnBulkChange;
			}
		}

		void Unbuild()
		{
			Unsubscribe();
			// The AI objects are children of the floor and are destroyed with it, so only the
			// references need clearing here.
			_heroes.Clear();
			_bulkAI = null;
			_npcAI = null;
			_waypoints = null;
			if (_floor != null)
			{
				Destroy(_floor.gameObject);
				_floor = null;
			}
			if (_isoCamera != null)
			{
				Destroy(_isoCamera.gameObject);
				_isoCamera = null;
			}
			_built = false;
			_user = null;
		}

		/// <summary>
		/// The tavern floor: one 3 by 3 tile per NavMeshInfo marker (spawnable markers are the
		/// doors). Without markers, a hall DEFAULT_WIDTH by DEFAULT_DEPTH tiles with the bar along
		/// its back and the door in front.
		/// </summary>
		void BuildFloor()
		{
			// Passing true also collects markers on inactive objects.
			NavMeshInfo[] markers = GetComponentsInChildren<NavMeshInfo>(true);
			FloorType hall = new FloorType { floorId = eFloorId.eTavern, walkable = true, canPlaceModule = false, debugPrefab = "T" };
			FloorType bar = new FloorType { floorId = eFloorId.eBarMan, walkable = true, canPlaceModule = false, debugPrefab = "B" };
			FloorType door = new FloorType { floorId = eFloorId.eExterior, walkable = true, canPlaceModule = false, debugPrefab = "O" };

			Vector2i min = new Vector2i(int.MaxValue, int.MaxValue);
			Vector2i max = new Vector2i(int.MinValue, int.MinValue);
			if (markers.Length > 0)
			{
				foreach (NavMeshInfo marker in markers)
				{
					Vector2i pos = Floor.GetFloorIsoPosFromLocalPos(marker.transform.localPosition);
					// A spawnable marker becomes a door; otherwise an eBarMan id gives a bar tile
					// and any other id gives a hall tile.
					_floor.AddGfxTile(pos.x, pos.y, marker.spawnable ? door : (marker.id == eFloorId.eBarMan ? bar : hall));
					if (marker.spawnable)
					{
						// The door's nav point is one sub-tile in from the tile corner. For tile
						// (2,4) it is (2*SUB_TILES+1, 4*SUB_TILES+1).
						_floor.AddDoor(new Vector2i(pos.x * Floor.SUB_TILES + 1, pos.y * Floor.SUB_TILES + 1));
					}
					// The bounds cover every marker tile, door tiles included.
					min.Min(pos);
					max.Max(pos);
				}
			}
			else
			{
				// Row x = 5 is the bar. The door tile goes at x = -1, y = 4, outside the hall. The
				// bounds become origin (0,0), 6 by 8, and leave the door tile out.
				for (int x = 0; x < DEFAULT_DEPTH; x++)
				{
					for (int y = 0; y < DEFAULT_WIDTH; y++)
					{
						_floor.AddGfxTile(x, y, x == DEFAULT_DEPTH - 1 ? bar : hall);
					}
				}
				_floor.AddGfxTile(-1, DEFAULT_WIDTH / 2, door);
				_floor.AddDoor(new Vector2i(-Floor.SUB_TILES + 1, (DEFAULT_WIDTH / 2) * Floor.SUB_TILES + 1));
				min = new Vector2i(0, 0);
				max = new Vector2i(DEFAULT_DEPTH - 1, DEFAULT_WIDTH - 1);
			}
			// Sizes are inclusive: tiles from x = -1 to x = 4 give a width of 6.
			_floor.SetBounds(min, max.x - min.x + 1, max.y - min.y + 1);
		}

		Vector2i doorPos
		{
			get
			{
				if (_floor.doors.Count > 0)
				{
					return _floor.doors[0];
				}
				// Used when no marker is spawnable, so characters enter and leave at a free hall
				// node.
				return _floor.GetFreeNavNode(eFloorId.eTavern, null).isoPosition;
			}
		}

		T SpawnAI<T>(string objectName, string aiName, string assetName, Vector2i pos) where T : BaseAI
		{
			GameObject aiObject = new GameObject(objectName);
			aiObject.transform.SetParent(_floor.transform, false);
			aiObject.transform.localPosition = Floor.GetLocalPosFromIsoPos(pos.x, pos.y);
			aiObject.AddComponent<IsoSorting>();
			T ai = aiObject.AddComponent<T>();
			ai.floor = _floor;
			ai.aiName = aiName;
			ai.assetName = assetName;
			// Characters that go out walk to this door position.
			ai.goOutPos = doorPos;
			ai._isoX = pos.x;
			ai._isoY = pos.y;
			return ai;
		}

		enum HeroPresence
		{
			None,
			Quest,
			Resting,
			Recruit
		}

		static HeroPresence PresenceOf(Customer hero)
		{
			// A locked hero appears only if it can be recruited, and an unlocked hero on a quest
			// never appears; the remaining heroes wait for a quest if ready and rest otherwise.
			if (hero.isLocked)
			{
				return hero.isRecruitable ? HeroPresence.Recruit : HeroPresence.None;
			}
			if (hero.InQuest)
			{
				return HeroPresence.None;
			}
			return hero.IsReady ? HeroPresence.Quest : HeroPresence.Resting;
		}

		static HeroPresence PresenceOf(BaseAI ai)
		{
			// Infers the role of an existing character from its AI type, so a role change shows up
			// as a type mismatch.
			if (ai is HeroQuestAI)
			{
				return HeroPresence.Quest;
			}
			if (ai is HeroRecruitAI)
			{
				return HeroPresence.Recruit;
			}
			if (ai is TavernCustomerAI)
			{
				return HeroPresence.Resting;
			}
			return HeroPresence.None;
		}

		/// <summary>
		/// Every hero who should be in the tavern has the character of its state. Heroes already
		/// there when the tavern opens stand in it; later ones walk in. A hero whose state changes
		/// keeps its place.
		/// </summary>
		void UpdateHeroes(bool initial)
		{
			foreach (Customer hero in _user.Customers)
			{
				string uid = (string)hero.Uid;
				if (string.IsNullOrEmpty(uid))
				{
					continue;
				}
				HeroPresence wanted = PresenceOf(hero);
				BaseAI current;
				// Unity's == reports destroyed objects as null, so the entry of an AI destroyed
				// elsewhere is dropped here.
				if (!_heroes.TryGetValue(uid, out current) || current == null)
				{
					current = null;
					_heroes.Remove(uid);
				}
				HeroPresence present = current != null ? PresenceOf(current) : HeroPresence.None;
				// When the wanted role is None, an AI already present is not removed here; it
				// stays until its go-out event clears the entry.
				if (wanted == present || wanted == HeroPresence.None)
				{
					continue;
				}

				// At build time a hero appears on a free node; later a hero appears at the door
				// and walks in.
				Vector2i pos = initial ? _floor.GetFreeNavNode(eFloorId.eTavern, null).isoPosition : doorPos;
				if (current != null)
				{
					// The hero changes role where it stands, then goes to a free place.
					pos = new Vector2i(current._isoX, current._isoY);
					current.onAiGoOut -= OnHeroGone;
					current.currentPath = null;
					Destroy(current.gameObject);
				}
				BaseAI ai = SpawnHero(hero, wanted, pos);
				// Only heroes spawned at the door or replacing an old role walk; new heroes at
				// build time stand still.
				if (current != null || !initial)
				{
					ai.GoTo(_floor.GetFreeNavNode(eFloorId.eTavern, ai));
				}
				_heroes[uid] = ai;
			}
		}

		BaseAI SpawnHero(Customer hero, HeroPresence presence, Vector2i pos)
		{
			string uid = (string)hero.Uid;
			BaseAI ai;
			switch (presence)
			{
				case HeroPresence.Quest:
					HeroQuestAI questAI = SpawnAI<HeroQuestAI>("Hero_" + uid, uid, uid, pos);
					questAI.hero = hero;
					questAI.targetId = eFloorId.eTavern;
					ai = questAI;
					break;
				case HeroPresence.Recruit:
					HeroRecruitAI recruitAI = SpawnAI<HeroRecruitAI>("Recruit_" + uid, uid, uid, pos);
					recruitAI.hero = hero;
					recruitAI.targetId = eFloorId.eTavern;
					ai = recruitAI;
					break;
				// Resting heroes land here; UpdateHeroes never passes None.
				default:
					TavernCustomerAI customerAI = SpawnAI<TavernCustomerAI>("Patron_" + uid, uid, uid, pos);
					customerAI.customer = hero;
					ai = customerAI;
					break;
			}
			ai.onAiGoOut += OnHeroGone;
			return ai;
		}

		void OnHeroGone(BaseAI ai)
		{
			if (ai == null || ai.aiName == null)
			{
				return;
			}
			BaseAI known;
			// Removes the entry only if it still holds this AI, so an old AI leaving cannot remove
			// its replacement.
			if (_heroes.TryGetValue(ai.aiName, out known) && known == ai)
			{
				_heroes.Remove(ai.aiName);
			}
		}

		/// <summary>
		/// The bulk customer waits in the tavern while its order waits.
		/// </summary>
		void UpdateBulk(bool initial)
		{
			if (_user.Bulk == null)
			{
				return;
			}
			bool waiting = _user.Bulk.currentState == Bulk.State.Wait;
			if (waiting && _bulkAI == null)
			{
				Vector2i pos = _floor.GetFreeNavNode(eFloorId.eTavern, null).isoPosition;
				_bulkAI = SpawnAI<BulkAI>("Bulk", BULK_ASSET, BULK_ASSET, pos);
				_bulkAI.isShop = false;
				// Teleport is set only when the bulk customer is placed as the tavern opens.
				_bulkAI.teleport = initial;
			}
			else if (!waiting && _bulkAI != null)
			{
				// The AI handles its own exit. Clearing the reference lets a later Wait state
				// spawn a new bulk customer.
				_bulkAI.GoOutAndDestroy();
				_bulkAI = null;
			}
		}

		void OnCustomersChange(object sender, CallbackArg e)
		{
			_heroesDirty = true;
		}

		void OnBulkChange(object sender, CallbackArgs e)
		{
			UpdateBulk(false);
		}

		public void ActionShowNavMesh()
		{
			if (_floor == null)
			{
				return;
			}
			// Toggles the debug view, and logs the nav mesh dump only when the view turns on.
			_floor.showDebugMavMesh = !_floor.showDebugMavMesh;
			if (_floor.showDebugMavMesh)
			{
				Debug.Log(_floor.DebugNavMesh());
			}
		}

		/// <summary>
		/// The wandering NPC comes back SpawnDelay seconds after it left. It walks between
		/// waypoints of the hall, offers to talk for a while, then walks on; talking to it sends
		/// it away.
		/// </summary>
		void UpdateNPC()
		{
			if (_npc == null)
			{
				_npc = new InteractiveNPC();
				_npc.OnTalkedToAction = InteractiveNPC.EOnTalkedToAction.LeaveScene;
				NPC.NPCBehaviour behaviour = _npc.DefaultBehaviour;
				behaviour.Reset();
				behaviour.EnterSceneAtRandomEntrance();
				behaviour.Wait(1f);
				behaviour.MoveToRandomWaypoint();
				behaviour.ActivateSpeechBubble("icon_quest", InteractiveNPC.EPlaySpeechBubbleSoundInstruction.PlayUntilFirstInteraction);
				behaviour.Wait(20f);
				behaviour.DeactivateSpeechBubble();
				behaviour.MoveToRandomWaypoint();
			}
			// Spawns only when the NPC is out of the scene, no AI is active and SpawnDelay has
			// passed. With a delay of 30 and a last spawn at 100, the NPC returns at 130 or later.
			if (_npc.InScene || _npcAI != null || Time.time - _npc.LastSpawnTime < _npc.SpawnDelay)
			{
				return;
			}

			// Five waypoints on free hall nodes, made once per build. They sit under the floor, so
			// Unbuild removes them and clears the reference.
			if (_waypoints == null)
			{
				GameObject group = new GameObject("NPCWaypoints");
				group.transform.SetParent(_floor.transform, false);
				_waypoints = group.AddComponent<WaypointGroup>();
				_waypoints.Waypoints.Clear();
				for (int i = 0; i < 5; i++)
				{
					Waypoint waypoint = _waypoints.AddWaypoint();
					Vector2i pos = _floor.GetFreeNavNode(eFloorId.eTavern, null).isoPosition;
					waypoint.transform.localPosition = Floor.GetLocalPosFromIsoPos(pos.x, pos.y);
					waypoint.IsoPlacement.Snap();
				}
			}

			// Together with the non-null _npcAI, this stops a second spawn on the next frame.
			_npc.InScene = true;
			_npcAI = SpawnAI<InteractiveNPCAI>("NPC_" + _npc.Uid, _npc.Uid, _npc.MiniAsset, doorPos);
			_npcAI.NPC = _npc;
			_npcAI.WanderingWaypointGroup = _waypoints;
			_npcAI.DefaultBehaviourStateData = new NPC.NPCBehaviour.StateData(_npcAI);
			_npcAI.onAiGoOut += delegate (BaseAI ai)
			{
				// Clears the reference only if it still points to this AI.
				if (_npcAI == ai)
				{
					_npcAI = null;
				}
			};
		}

		void Update()
		{
			if (!_built)
			{
				return;
			}
			if (_heroesDirty)
			{
				_heroesDirty = false;
				UpdateHeroes(false);
			}
			UpdateNPC();
		}
	}
}
