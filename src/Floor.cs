using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Bellanor.SparseCollections;

namespace Bellanor
{
	/// <summary>
	/// The iso floor of a world view (shop or tavern). Positions are in sub-tiles (a layout tile is
	/// 3 by 3 of them); x grows up-left on screen and y up-right, so the back walls stand past the
	/// highest x and y. The floor holds the tiles, the nav mesh the AIs walk on (A* paths, free
	/// nodes, reservations) and the modules placed on it (footprint validation, blocking, moves).
	/// Everything standing on the floor is a child of its transform, in local coordinates.
	/// </summary>
	public class Floor : MonoBehaviour
	{
		public const int SUB_TILES = 3;
		public const float FADE_SPEED = 2.0f;
		/// <summary>
		/// How much AIs fade out while a module is being moved.
		/// </summary>
		public const float MOVE_FADE = 0.7f;
		/// <summary>
		/// The module family of the shop counter; the shopkeeper stands behind it.
		/// </summary>
		public const string COUNTER_FAMILY = "counter";

		public static readonly Vector3 xUnitVector = new Vector3(-1.5333333f, 0.76666665f, 0f);
		public static readonly Vector3 yUnitVector = new Vector3(1.5333333f, 0.76666665f, 0f);
		public static readonly Vector3 xGraphicUnitVector = xUnitVector * SUB_TILES;
		public static readonly Vector3 yGraphicUnitVector = yUnitVector * SUB_TILES;

		/// <summary>
		/// Where the shopkeeper stands behind the counter, and which way the counter runs.
		/// </summary>
		public class Counter
		{
			public Vector2i isoPosition;
			public bool flipped;
		}

		public Camera _camera;
		public bool showDebugMavMesh;
		public float fadeAlpha;

		public event Action onMoveModuleStart;
		public event Action onMoveModuleEnd;

		Sparse2DMatrix<int, int, FloorTile> _tiles = new Sparse2DMatrix<int, int, FloorTile>();
		Sparse2DMatrix<int, int, NavMeshNode> _navMesh = new Sparse2DMatrix<int, int, NavMeshNode>();
		Sparse2DMatrix<int, int, NavMeshNode> _offMesh = new Sparse2DMatrix<int, int, NavMeshNode>();
		Sparse2DMatrix<int, int, GameModule> _solidModules = new Sparse2DMatrix<int, int, GameModule>();
		Sparse2DMatrix<int, int, GameModule> _floorModules = new Sparse2DMatrix<int, int, GameModule>();
		List<NavMeshNode> _nodes = new List<NavMeshNode>();
		List<GameModule> _modules = new List<GameModule>();
		List<Vector2i> _doors = new List<Vector2i>();
		Counter _counter = new Counter();
		GameModule _counterModule;

		Vector2i _origin;
		int _gfxSizeX;
		int _gfxSizeY;
		bool _hasBounds;

		GameModule _movingModule;
		float _fadeTarget;

		GameObject _placementHelper;
		float _footprintTime;

		#region Statics

		/// <summary>
		/// The sub-tile coordinates of a local position, unrounded.
		/// </summary>
		public static void GetIsoPosFromLocalPos(Vector3 localPos, out float x, out float y)
		{
			// p = x * X + y * Y with X = (-a, b) and Y = (a, b): x + y = p.y / b, y - x = p.x / a.
			float sum = localPos.y / yUnitVector.y;
			float diff = localPos.x / yUnitVector.x;
			x = (sum - diff) * 0.5f;
			y = (sum + diff) * 0.5f;
		}

		/// <summary>
		/// The nearest sub-tile of a local position.
		/// </summary>
		public static void GetRoundIsoPosFromLocalPos(Vector3 localPos, out int x, out int y)
		{
			float fx, fy;
			GetIsoPosFromLocalPos(localPos, out fx, out fy);
			x = Mathf.RoundToInt(fx);
			y = Mathf.RoundToInt(fy);
		}

		/// <summary>
		/// The layout (graphic) tile a local position lies on.
		/// </summary>
		public static Vector2i GetFloorIsoPosFromLocalPos(Vector3 localPos)
		{
			float fx, fy;
			GetIsoPosFromLocalPos(localPos, out fx, out fy);
			return new Vector2i(Mathf.FloorToInt(fx / SUB_TILES), Mathf.FloorToInt(fy / SUB_TILES));
		}

		public static Vector3 GetLocalPosFromIsoPos(int x, int y)
		{
			return x * xUnitVector + y * yUnitVector;
		}

		#endregion

		#region Building

		/// <summary>
		/// Layout tile at the lowest x and y of the floor.
		/// </summary>
		public Vector2i origin
		{
			get { return _origin; }
		}

		/// <summary>
		/// Size of the floor in layout tiles; the back walls stand at origin + size.
		/// </summary>
		public int gfxSizeX
		{
			get { return _gfxSizeX; }
		}

		public int gfxSizeY
		{
			get { return _gfxSizeY; }
		}

		public Vector3 WorldRootPos
		{
			get { return transform.position; }
		}

		public IEnumerable<NavMeshNode> navNodes
		{
			get { return _nodes; }
		}

		public IList<Vector2i> doors
		{
			get { return _doors; }
		}

		/// <summary>
		/// Builds a shop floor from its layout: the workshop (b) and shop (f) tiles through
		/// LayoutFloor, the outside (e), then the doors (d, walkable outside tiles where AIs come
		/// and go) and the counter (s, where the shopkeeper stands).
		/// </summary>
		public void Init(LayoutRawData layout)
		{
			Clear();

			LayoutFloor layoutFloor = new LayoutFloor(layout);
			_tiles = layoutFloor.tiles;
			_navMesh = layoutFloor.navMesh;
			foreach (NavMeshNode node in _navMesh.Values)
			{
				_nodes.Add(node);
			}

			Vector2i layoutOrigin = new Vector2i(layout.origin["x"], layout.origin["y"]);
			FloorType doorType = new FloorType { floorId = eFloorId.eExterior, walkable = true, canPlaceModule = false, debugPrefab = "O" };
			FloorType counterType = new FloorType { floorId = eFloorId.eShopCounter, walkable = true, canPlaceModule = false, debugPrefab = "C" };

			if (layout.d != null)
			{
				foreach (List<int> raw in layout.d)
				{
					Vector2i pos = layoutOrigin - new Vector2i(raw[0], raw[1]);
					AddGfxTile(pos.x, pos.y, doorType);
					_doors.Add(new Vector2i(pos.x * SUB_TILES + 1, pos.y * SUB_TILES + 1));
				}
			}

			if (layout.s != null)
			{
				foreach (List<int> raw in layout.s)
				{
					Vector2i pos = layoutOrigin - new Vector2i(raw[0], raw[1]);
					AddGfxTile(pos.x, pos.y, counterType);
				}
			}

			_origin = new Vector2i(layoutFloor.shopMinX, layoutFloor.shopMinY);
			_gfxSizeX = layoutFloor.layoutSize.x;
			_gfxSizeY = layoutFloor.layoutSize.y;
			_hasBounds = true;

			UpdateCounter();
		}

		/// <summary>
		/// Empties the floor (tiles, nodes, modules).
		/// </summary>
		public void Clear()
		{
			_tiles = new Sparse2DMatrix<int, int, FloorTile>();
			_navMesh = new Sparse2DMatrix<int, int, NavMeshNode>();
			_offMesh.Clear();
			_solidModules.Clear();
			_floorModules.Clear();
			_nodes.Clear();
			_modules.Clear();
			_doors.Clear();
			_counterModule = null;
			_origin = new Vector2i(0, 0);
			_gfxSizeX = 0;
			_gfxSizeY = 0;
			_hasBounds = false;
			_movingModule = null;
		}

		/// <summary>
		/// Adds (or replaces) one sub-tile, with a nav node when its type is walkable.
		/// </summary>
		public void AddTile(int x, int y, FloorType type)
		{
			_tiles[x, y] = new FloorTile(type, x, y);

			NavMeshNode old = _navMesh[x, y];
			if (old != null)
			{
				_nodes.Remove(old);
				_navMesh.Remove(x, y);
			}
			if (type.walkable)
			{
				NavMeshNode node = new NavMeshNode(new Vector2i(x, y), type.floorId);
				_navMesh[x, y] = node;
				_nodes.Add(node);
			}
		}

		/// <summary>
		/// Adds a whole layout tile (3 by 3 sub-tiles) and widens the floor bounds to it when it
		/// is inside the building.
		/// </summary>
		public void AddGfxTile(int gfxX, int gfxY, FloorType type)
		{
			for (int x = 0; x < SUB_TILES; x++)
			{
				for (int y = 0; y < SUB_TILES; y++)
				{
					AddTile(gfxX * SUB_TILES + x, gfxY * SUB_TILES + y, type);
				}
			}
		}

		/// <summary>
		/// Sets the building's bounds in layout tiles (for floors built tile by tile).
		/// </summary>
		public void SetBounds(Vector2i min, int sizeX, int sizeY)
		{
			_origin = min;
			_gfxSizeX = sizeX;
			_gfxSizeY = sizeY;
			_hasBounds = true;
			UpdateCounter();
		}

		public void AddDoor(Vector2i isoPos)
		{
			if (!_doors.Contains(isoPos))
			{
				_doors.Add(isoPos);
			}
		}

		void UpdateCounter()
		{
			if (_counterModule != null)
			{
				List<NavMeshNode> behind = NodesBehindCounter();
				Vector2i pos = _counterModule.IsoPosition;
				_counter.isoPosition = behind.Count > 0 ? behind[behind.Count / 2].isoPosition : pos;
				_counter.flipped = _counterModule.flipped;
				return;
			}

			// Without a counter module, the counter stands where the counter nodes are; it runs along the longer side of
			// their area, flipped when that is the y side.
			int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
			int count = 0;
			foreach (NavMeshNode node in _nodes)
			{
				if (node.floorId != eFloorId.eShopCounter)
				{
					continue;
				}
				count++;
				minX = Mathf.Min(minX, node.isoPosition.x);
				minY = Mathf.Min(minY, node.isoPosition.y);
				maxX = Mathf.Max(maxX, node.isoPosition.x);
				maxY = Mathf.Max(maxY, node.isoPosition.y);
			}
			if (count == 0)
			{
				_counter.isoPosition = new Vector2i(_origin.x * SUB_TILES, _origin.y * SUB_TILES);
				_counter.flipped = false;
				return;
			}
			_counter.isoPosition = new Vector2i((minX + maxX) / 2, (minY + maxY) / 2);
			_counter.flipped = (maxY - minY) > (maxX - minX);
		}

		public Counter GetCounter()
		{
			return _counter;
		}

		static bool IsCounter(GameModule gameModule)
		{
			return gameModule.module != null && gameModule.module.Family != null && gameModule.module.Family.value == COUNTER_FAMILY;
		}

		/// <summary>
		/// The nav nodes along the back side of the counter module (toward the walls): the row
		/// past its y side, or past its x side when flipped.
		/// </summary>
		List<NavMeshNode> NodesBehindCounter()
		{
			List<NavMeshNode> nodes = new List<NavMeshNode>();
			if (_counterModule == null)
			{
				return nodes;
			}
			Vector2i pos = _counterModule.IsoPosition;
			if (!_counterModule.flipped)
			{
				for (int x = pos.x; x < pos.x + _counterModule.sizeX; x++)
				{
					NavMeshNode node = _navMesh[x, pos.y + _counterModule.sizeY];
					if (node != null && node.walkable)
					{
						nodes.Add(node);
					}
				}
			}
			else
			{
				for (int y = pos.y; y < pos.y + _counterModule.sizeY; y++)
				{
					NavMeshNode node = _navMesh[pos.x + _counterModule.sizeX, y];
					if (node != null && node.walkable)
					{
						nodes.Add(node);
					}
				}
			}
			return nodes;
		}

		#endregion

		#region Navigation

		/// <summary>
		/// The nav node of a sub-tile. Off the nav mesh this is a stand-alone unwalkable node (kept,
		/// so an AI standing there can hold it), never null.
		/// </summary>
		public NavMeshNode GetNavNode(int x, int y)
		{
			NavMeshNode node = _navMesh[x, y];
			if (node != null)
			{
				return node;
			}

			node = _offMesh[x, y];
			if (node == null)
			{
				FloorTile tile = _tiles[x, y];
				node = new NavMeshNode(new Vector2i(x, y), tile != null ? tile.floorId : eFloorId.eExterior);
				node.walkable = false;
				_offMesh[x, y] = node;
			}
			return node;
		}

		/// <summary>
		/// A random node of that floor kind that nobody holds and no module covers. Without one, any
		/// free node; without any, the node the AI stands on.
		/// </summary>
		public NavMeshNode GetFreeNavNode(eFloorId floorId, BaseAI ai)
		{
			List<NavMeshNode> candidates = new List<NavMeshNode>();
			if (floorId == eFloorId.eShopCounter)
			{
				foreach (NavMeshNode node in NodesBehindCounter())
				{
					if (node.IsFreeFor(ai))
					{
						candidates.Add(node);
					}
				}
			}
			if (candidates.Count == 0)
			{
				foreach (NavMeshNode node in _nodes)
				{
					if (node.floorId == floorId && node.IsFreeFor(ai))
					{
						candidates.Add(node);
					}
				}
			}

			if (candidates.Count == 0)
			{
				foreach (NavMeshNode node in _nodes)
				{
					if (node.floorId != eFloorId.eExterior && node.IsFreeFor(ai))
					{
						candidates.Add(node);
					}
				}
			}

			if (candidates.Count > 0)
			{
				return candidates[UnityEngine.Random.Range(0, candidates.Count)];
			}

			if (ai != null)
			{
				return GetNavNode(ai._isoX, ai._isoY);
			}
			return _nodes.Count > 0 ? _nodes[0] : GetNavNode(0, 0);
		}

		static readonly Vector2i[] _neighbours = new Vector2i[] { new Vector2i(1, 0), new Vector2i(-1, 0), new Vector2i(0, 1), new Vector2i(0, -1) };

		/// <summary>
		/// A* over the nav mesh, in straight steps. The list starts with the node the AI stands on
		/// and ends with the goal, which is reserved for the AI. Nodes under modules are avoided,
		/// except the start and the goal (a worker's station may stand inside its module). An
		/// unreachable goal gives the path to the reachable node closest to it; a start off the
		/// mesh first steps onto the nearest node. Start equal to goal gives that node twice, so
		/// the AI arrives at once.
		/// </summary>
		public LinkedList<NavMeshNode> FindPath(Vector2i start, Vector2i goal, BaseAI ai)
		{
			LinkedList<NavMeshNode> path = new LinkedList<NavMeshNode>();

			NavMeshNode startNode = _navMesh[start.x, start.y];
			NavMeshNode entry = startNode;
			if (entry == null)
			{
				entry = NearestNode(start);
				if (entry == null)
				{
					return null;
				}
			}

			NavMeshNode goalNode = _navMesh[goal.x, goal.y];

			Dictionary<NavMeshNode, NavMeshNode> cameFrom = new Dictionary<NavMeshNode, NavMeshNode>();
			Dictionary<NavMeshNode, int> cost = new Dictionary<NavMeshNode, int>();
			HashSet<NavMeshNode> closed = new HashSet<NavMeshNode>();
			PriorityQueue<NavMeshNode, int> open = new PriorityQueue<NavMeshNode, int>();

			cost[entry] = 0;
			open.Enqueue(entry, Distance(entry.isoPosition, goal));
			NavMeshNode best = entry;
			int bestH = Distance(entry.isoPosition, goal);
			NavMeshNode reached = null;

			while (open.Count > 0)
			{
				NavMeshNode current = open.Dequeue();
				if (!closed.Add(current))
				{
					continue;
				}
				if (current == goalNode)
				{
					reached = current;
					break;
				}

				int h = Distance(current.isoPosition, goal);
				if (h < bestH || (h == bestH && cost[current] < cost[best]))
				{
					best = current;
					bestH = h;
				}

				foreach (Vector2i step in _neighbours)
				{
					Vector2i pos = current.isoPosition + step;
					NavMeshNode next = _navMesh[pos.x, pos.y];
					if (next == null || closed.Contains(next) || !next.walkable)
					{
						continue;
					}
					if (next.blocked && next != goalNode)
					{
						continue;
					}

					int nextCost = cost[current] + 1;
					int known;
					if (!cost.TryGetValue(next, out known) || nextCost < known)
					{
						cost[next] = nextCost;
						cameFrom[next] = current;
						open.Enqueue(next, nextCost + Distance(pos, goal));
					}
				}
			}

			NavMeshNode end = reached != null ? reached : best;
			for (NavMeshNode node = end; node != null; )
			{
				path.AddFirst(node);
				NavMeshNode previous;
				node = cameFrom.TryGetValue(node, out previous) ? previous : null;
			}

			if (startNode == null)
			{
				path.AddFirst(GetNavNode(start.x, start.y));
			}
			if (path.Count == 1)
			{
				path.AddLast(path.First.Value);
			}

			if (ai != null && path.Last.Value.baseAI == null)
			{
				path.Last.Value.baseAI = ai;
			}
			return path;
		}

		static int Distance(Vector2i a, Vector2i b)
		{
			return Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y);
		}

		NavMeshNode NearestNode(Vector2i pos)
		{
			NavMeshNode nearest = null;
			int bestDistance = int.MaxValue;
			foreach (NavMeshNode node in _nodes)
			{
				if (!node.walkable || node.blocked)
				{
					continue;
				}
				int distance = Distance(node.isoPosition, pos);
				if (distance < bestDistance)
				{
					bestDistance = distance;
					nearest = node;
				}
			}
			return nearest;
		}

		#endregion

		#region Modules

		public IList<GameModule> modules
		{
			get { return _modules; }
		}

		static eModuleType TypeOf(GameModule gameModule)
		{
			if (gameModule.module == null || gameModule.module.Data == null)
			{
				return gameModule.wallOnly ? eModuleType.eWall : eModuleType.eObject;
			}
			return gameModule.module.type;
		}

		Sparse2DMatrix<int, int, GameModule> LayerOf(eModuleType type)
		{
			return type == eModuleType.eFloor ? _floorModules : _solidModules;
		}

		public eValidateTileId ValidateModulePos(Vector2i pos, GameModule gameModule)
		{
			return ValidateModulePos(gameModule, pos, new Vector2i(gameModule.sizeX, gameModule.sizeY));
		}

		/// <summary>
		/// Whether a module of that size fits with its lowest corner at pos: every sub-tile on the
		/// floor and open to modules (outside modules outside, the others inside), none taken by
		/// another module of the same layer (rugs lie under furniture), and wall modules against
		/// a back wall.
		/// </summary>
		public eValidateTileId ValidateModulePos(GameModule gameModule, Vector2i pos, Vector2i size)
		{
			eModuleType type = TypeOf(gameModule);
			Sparse2DMatrix<int, int, GameModule> layer = LayerOf(type);

			for (int x = pos.x; x < pos.x + size.x; x++)
			{
				for (int y = pos.y; y < pos.y + size.y; y++)
				{
					FloorTile tile = _tiles[x, y];
					if (tile == null)
					{
						return eValidateTileId.eOutOfFloor;
					}
					if (!tile.type.canPlaceModule)
					{
						return eValidateTileId.eInvalidFloor;
					}
					bool outside = tile.floorId == eFloorId.eExterior;
					if (outside != (type == eModuleType.eExterior))
					{
						return eValidateTileId.eInvalidFloor;
					}
					GameModule other = layer[x, y];
					if (other != null && other != gameModule)
					{
						return eValidateTileId.eOccupied;
					}
				}
			}

			if (type == eModuleType.eWall && _hasBounds)
			{
				int wallX = (_origin.x + _gfxSizeX) * SUB_TILES;
				int wallY = (_origin.y + _gfxSizeY) * SUB_TILES;
				if (pos.x + size.x != wallX && pos.y + size.y != wallY)
				{
					return eValidateTileId.eNotAgainstWall;
				}
			}

			return eValidateTileId.eValid;
		}

		/// <summary>
		/// Puts the module on the floor at its IsoPosition (a module already on it is moved): its
		/// sub-tiles are taken and, but for rugs, the nav nodes under it blocked.
		/// </summary>
		public void AddModule(GameModule gameModule)
		{
			RemoveModule(gameModule);

			eModuleType type = TypeOf(gameModule);
			Sparse2DMatrix<int, int, GameModule> layer = LayerOf(type);
			Vector2i pos = gameModule.IsoPosition;

			for (int x = pos.x; x < pos.x + gameModule.sizeX; x++)
			{
				for (int y = pos.y; y < pos.y + gameModule.sizeY; y++)
				{
					FloorTile tile = _tiles[x, y];
					if (tile == null)
					{
						continue;
					}
					layer[x, y] = gameModule;
					gameModule.tiles.Add(tile);

					NavMeshNode node = _navMesh[x, y];
					if (node != null)
					{
						gameModule.navNodes.Add(node);
						if (type != eModuleType.eFloor)
						{
							node.blocked = true;
						}
					}
				}
			}

			_modules.Add(gameModule);
			if (IsCounter(gameModule))
			{
				_counterModule = gameModule;
				UpdateCounter();
			}
		}

		/// <summary>
		/// Takes the module off the floor and frees what it covered.
		/// </summary>
		public void RemoveModule(GameModule gameModule)
		{
			foreach (FloorTile tile in gameModule.tiles)
			{
				if (_solidModules[tile.x, tile.y] == gameModule)
				{
					_solidModules.Remove(tile.x, tile.y);
				}
				if (_floorModules[tile.x, tile.y] == gameModule)
				{
					_floorModules.Remove(tile.x, tile.y);
				}
			}
			foreach (NavMeshNode node in gameModule.navNodes)
			{
				node.blocked = _solidModules[node.isoPosition.x, node.isoPosition.y] != null;
			}
			gameModule.tiles.Clear();
			gameModule.navNodes.Clear();
			_modules.Remove(gameModule);
			if (_counterModule == gameModule)
			{
				_counterModule = null;
				UpdateCounter();
			}

			if (_movingModule == gameModule)
			{
				StopMoveModule();
			}
		}

		public GameModule GetModuleAt(int x, int y)
		{
			GameModule gameModule = _solidModules[x, y];
			return gameModule != null ? gameModule : _floorModules[x, y];
		}

		/// <summary>
		/// A module is being dragged: the others and the AIs fade until it is dropped. The module
		/// keeps its place on the floor until the drop is committed with AddModule.
		/// </summary>
		public void StartMoveModule(GameModule gameModule)
		{
			if (_movingModule == gameModule)
			{
				return;
			}
			_movingModule = gameModule;
			_fadeTarget = MOVE_FADE;
			if (onMoveModuleStart != null)
			{
				onMoveModuleStart();
			}
		}

		public void StopMoveModule()
		{
			if (_movingModule == null)
			{
				return;
			}
			_movingModule = null;
			_fadeTarget = 0f;
			HidePlacementHelper();
			if (onMoveModuleEnd != null)
			{
				onMoveModuleEnd();
			}
		}

		/// <summary>
		/// Shows under a selected module the footprint it would take where it stands now, tinted
		/// by whether it fits.
		/// </summary>
		public void UpdatePlacementHelper(GameModule gameModule)
		{
			Vector2i size = new Vector2i(gameModule.sizeX, gameModule.sizeY);
			ShowPlacementHelper(gameModule.IsoPosition, size, ValidateModulePos(gameModule, gameModule.IsoPosition, size) == eValidateTileId.eValid);
		}

		/// <summary>
		/// Shows for a few seconds the footprint a module would take with another size (e.g. its
		/// next level), tinted by whether it fits.
		/// </summary>
		public void ShowModuleFootPrint(GameModule gameModule, Vector2i pos, Vector2i size)
		{
			ShowPlacementHelper(pos, size, ValidateModulePos(gameModule, pos, size) == eValidateTileId.eValid);
			_footprintTime = 3f;
		}

		void ShowPlacementHelper(Vector2i pos, Vector2i size, bool valid)
		{
			if (_placementHelper == null)
			{
				_placementHelper = new GameObject("PlacementHelper");
				_placementHelper.transform.SetParent(transform, false);
				_placementHelper.AddComponent<MeshFilter>();
				_placementHelper.AddComponent<MeshRenderer>();
			}

			Mesh mesh = new Mesh();
			Vector3 corner = GetLocalPosFromIsoPos(pos.x, pos.y);
			mesh.vertices = new Vector3[] {
				corner,
				corner + size.x * xUnitVector,
				corner + size.x * xUnitVector + size.y * yUnitVector,
				corner + size.y * yUnitVector
			};
			mesh.uv = new Vector2[] { Vector2.zero, new Vector2(1, 0), Vector2.one, new Vector2(0, 1) };
			mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
			_placementHelper.GetComponent<MeshFilter>().mesh = mesh;
			_placementHelper.GetComponent<MeshRenderer>().material.color = valid ? new Color(0f, 1f, 0f, 0.5f) : new Color(1f, 0f, 0f, 0.5f);
			_placementHelper.SetActive(true);
		}

		void HidePlacementHelper()
		{
			if (_placementHelper != null)
			{
				_placementHelper.SetActive(false);
			}
		}

		#endregion

		#region Mouse

		Camera mouseCamera
		{
			get
			{
				if (_camera != null)
				{
					return _camera;
				}
				if (IsoCamera.currentIsoCam != null && IsoCamera.currentIsoCam.camera != null)
				{
					return IsoCamera.currentIsoCam.camera;
				}
				return Camera.main;
			}
		}

		Vector3 MouseLocalPos()
		{
			Vector3 world = Input.mousePosition;
			Camera cam = mouseCamera;
			if (cam != null)
			{
				world = cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0f));
			}
			return world - WorldRootPos;
		}

		/// <summary>
		/// The sub-tile under the mouse.
		/// </summary>
		public void GetIsoPosFromMouse(out int x, out int y)
		{
			float fx, fy;
			GetIsoPosFromLocalPos(MouseLocalPos(), out fx, out fy);
			x = Mathf.FloorToInt(fx);
			y = Mathf.FloorToInt(fy);
		}

		/// <summary>
		/// The layout tile under the mouse.
		/// </summary>
		public Vector2i GetFloorIsoPosFromMouse()
		{
			return GetFloorIsoPosFromLocalPos(MouseLocalPos());
		}

		#endregion

		/// <summary>
		/// The floor as text, one row per x (highest first): the tile letters, '#' under a module,
		/// '@' where an AI holds the node.
		/// </summary>
		public string DebugNavMesh()
		{
			int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
			foreach (FloorTile tile in _tiles.Values)
			{
				minX = Mathf.Min(minX, tile.x);
				minY = Mathf.Min(minY, tile.y);
				maxX = Mathf.Max(maxX, tile.x);
				maxY = Mathf.Max(maxY, tile.y);
			}
			StringBuilder text = new StringBuilder();
			for (int x = maxX; x >= minX; x--)
			{
				for (int y = minY; y <= maxY; y++)
				{
					FloorTile tile = _tiles[x, y];
					NavMeshNode node = _navMesh[x, y];
					if (tile == null)
					{
						text.Append(' ');
					}
					else if (node != null && node.baseAI != null)
					{
						text.Append('@');
					}
					else if (GetModuleAt(x, y) != null)
					{
						text.Append('#');
					}
					else
					{
						text.Append(string.IsNullOrEmpty(tile.type.debugPrefab) ? "." : tile.type.debugPrefab.Substring(0, 1));
					}
				}
				text.Append('\n');
			}
			return text.ToString();
		}

		void Update()
		{
			if (fadeAlpha != _fadeTarget)
			{
				fadeAlpha = Mathf.MoveTowards(fadeAlpha, _fadeTarget, FADE_SPEED * Time.deltaTime);
			}

			if (_footprintTime > 0f)
			{
				_footprintTime -= Time.deltaTime;
				if (_footprintTime <= 0f && _movingModule == null)
				{
					HidePlacementHelper();
				}
			}
		}

		void OnDestroy()
		{
			if (_placementHelper != null)
			{
				Destroy(_placementHelper);
			}
		}
	}
}
