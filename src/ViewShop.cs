using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// The shop's iso world (the workshop screen; read-only while visiting through
	/// ViewShopVisit). Showing it builds the Floor from the shop's layout, the walls and floor
	/// tiles with their customizations, the modules of the shown user and every character on it:
	/// the workers (who walk to the modules their crafts need), the visitors, the shopkeeper, the
	/// bulk customer and the tutorial guide. It follows the user's modules, workers, visitors and
	/// slots while shown, and serves the module placement (new, from limbo, respawn) and the shop
	/// editor painters.
	/// </summary>
	public class ViewShop : View
	{
		public enum ShopMode
		{
			eShopMode,
			eEditMode
		}

		/// <summary>
		/// The layout asset of shop level N is named LAYOUT_ASSET + N.
		/// </summary>
		public const string LAYOUT_ASSET = "shop_layout_";
		public const string SHOPKEEPER_NAME = "Shopkeeper";
		public const string TUTORIAL_GIRL_ASSET = "tutorialgirl";
		public const string BULK_ASSET = "bulk";
		public const float WALL_HEIGHT = 9f;

		public GameObject moduleMoveBase;

		ShopMode _mode = ShopMode.eShopMode;
		Floor _floor;
		IsoCamera _isoCamera;
		Transform _wallRoot;
		Transform _tileRoot;
		GameObject _moveArrows;
		WallPainter _wallPainter;
		FloorPainter _floorPainter;
		BasePainter _currentPainter;

		List<GameModule> _gameModules = new List<GameModule>();
		List<WorkerAI> _workers = new List<WorkerAI>();
		Dictionary<string, VisitorAI> _visitors = new Dictionary<string, VisitorAI>();
		List<Job> _jobs = new List<Job>();
		ShopKeeperAI _shopkeeper;
		BulkAI _bulkAI;
		TutorialGirlAI _tutorialGirl;

		User _shopUser;
		bool _built;
		bool _modulesDirty;
		bool _workersDirty;
		bool _visitorsDirty;
		bool _jobsDirty;
		bool _rebuild;

		public ShopEditorControl shopEditor { get; set; }

		public Floor currentFloor
		{
			get { return _floor; }
		}

		public IsoCamera isoCamera
		{
			get { return _isoCamera; }
		}

		public BasePainter currentPainter
		{
			get { return _currentPainter; }
		}

		/// <summary>
		/// The user whose shop is shown.
		/// </summary>
		protected virtual User shopUser
		{
			get { return Game.instance.user; }
		}

		public ShopMode mode
		{
			get { return _mode; }
			set
			{
				_mode = value;
				if (_mode == ShopMode.eShopMode)
				{
					if (_wallPainter != null)
					{
						_wallPainter.gameObject.SetActive(false);
					}
					if (_floorPainter != null)
					{
						_floorPainter.gameObject.SetActive(false);
					}
					ShowModules(true);
				}
				else
				{
					GameModule.UnselectCurrent(false);
				}
			}
		}

		#region View

		protected override void OnViewInit()
		{
			base.OnViewInit();

			if (moduleMoveBase == null)
			{
				moduleMoveBase = new GameObject("moduleMoveBase");
			}
			Ensure<MeshFilter>(moduleMoveBase);
			Ensure<MeshRenderer>(moduleMoveBase);
			Ensure<IsoSorting>(moduleMoveBase);
			MeshFilter baseFilter = moduleMoveBase.GetComponent<MeshFilter>();
			if (baseFilter.mesh == null)
			{
				baseFilter.mesh = new Mesh();
			}
			moduleMoveBase.SetActive(false);
		}

		protected override void OnViewShow()
		{
			base.OnViewShow();
			Build();
		}

		protected override void OnViewHide()
		{
			base.OnViewHide();
			GameModule.UnselectCurrent(false);
		}

		protected override void OnViewShutdown()
		{
			Unbuild();
			base.OnViewShutdown();
		}

		void OnDestroy()
		{
			Unsubscribe();
		}

		#endregion

		#region Building

		/// <summary>
		/// Builds the whole world of the shown user's shop.
		/// </summary>
		void Build()
		{
			if (_built)
			{
				return;
			}
			_shopUser = shopUser;
			if (_shopUser == null)
			{
				return;
			}
			_built = true;

			GameObject floorObject = new GameObject("Floor");
			floorObject.transform.SetParent(transform, false);
			_floor = floorObject.AddComponent<Floor>();
			_floor.Init(LoadLayout((int)_shopUser.ShopLevel.value));

			CreateCamera();
			CreateGround();
			CreateMoveArrows();
			CreateTiles();
			CreatePainters();

			foreach (Module module in _shopUser.Modules)
			{
				if (!module.inLimbo && HasData(module))
				{
					SpawnGameModule(module);
				}
			}

			SpawnWorkers(true);
			SpawnVisitors(true);
			SpawnShopkeeper();
			UpdateBulk(true);
			UpdateJobs();

			Subscribe();
		}

		void Unbuild()
		{
			Unsubscribe();
			GameModule.UnselectCurrent(false);

			foreach (Job job in _jobs)
			{
				if (job.gameModule != null)
				{
					job.gameModule.currentlyUsed = false;
				}
			}
			_jobs.Clear();
			_walls.Clear();
			_tiles.Clear();
			_tileTextures.Clear();
			_gameModules.Clear();
			_workers.Clear();
			_visitors.Clear();
			_shopkeeper = null;
			_bulkAI = null;
			_tutorialGirl = null;

			if (moduleMoveBase != null)
			{
				moduleMoveBase.transform.SetParent(transform, false);
				moduleMoveBase.SetActive(false);
			}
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
			if (_moveArrows != null)
			{
				Destroy(_moveArrows);
				_moveArrows = null;
			}
			_wallPainter = null;
			_floorPainter = null;
			_currentPainter = null;
			_built = false;
			_shopUser = null;
		}

		/// <summary>
		/// The shop layout of that level: the layout asset when there is one, else a square shop
		/// growing with the level (workshop at the back, shop at the front, a door and the outside
		/// in front, the counter between shop and workshop).
		/// </summary>
		public static LayoutRawData LoadLayout(int shopLevel)
		{
			TextAsset asset = null;
			if (Game.instance != null && Game.instance.assets != null)
			{
				asset = Game.instance.assets.LoadTextAsset(LAYOUT_ASSET + shopLevel);
			}
			if (asset != null && asset.bytes != null && asset.bytes.Length > 0)
			{
				try
				{
					LayoutRawData layout = new LayoutRawData();
					using (BinaryReader reader = new BinaryReader(new MemoryStream(asset.bytes)))
					{
						layout.DeSerialize(reader);
					}
					if (layout.origin != null && layout.origin.ContainsKey("x") && layout.origin.ContainsKey("y"))
					{
						return layout;
					}
				}
				catch (IOException)
				{
				}
			}
			return DefaultLayout(shopLevel);
		}

		/// <summary>
		/// A square shop of 4 + level tiles a side (at most 12), its front corner at tile 7,4: the
		/// cells the tutorial puts bought pieces on (33,17 and 27,25) lie in the workshop of the
		/// first level and on the floor of every level. Coordinates are written as the layout
		/// asset holds them: subtracted from the origin.
		/// </summary>
		public static LayoutRawData DefaultLayout(int shopLevel)
		{
			int size = Mathf.Clamp(4 + shopLevel, 5, 12);
			int o = 20;
			LayoutRawData layout = new LayoutRawData();
			layout.b = new List<List<int>>();
			layout.f = new List<List<int>>();
			layout.t = new List<List<int>>();
			layout.d = new List<List<int>>();
			layout.s = new List<List<int>>();
			layout.e = new List<List<int>>();
			layout.origin = new Dictionary<string, int> { { "x", o + 7 }, { "y", o + 4 } };

			int door = size / 2;
			int counterX = size / 2;
			int counterY = size - 1 - counterX;
			for (int x = 0; x < size; x++)
			{
				for (int y = 0; y < size; y++)
				{
					List<int> raw = new List<int> { o - x, o - y };
					if (x == counterX && y == counterY)
					{
						layout.s.Add(raw);
					}
					else if (x + y >= size)
					{
						layout.b.Add(raw);
					}
					else
					{
						layout.f.Add(raw);
					}
				}
			}
			for (int i = -1; i < size; i++)
			{
				List<int> front = new List<int> { o + 1, o - i };
				if (i == door)
				{
					layout.d.Add(front);
				}
				else
				{
					layout.e.Add(front);
				}
				if (i >= 0)
				{
					layout.e.Add(new List<int> { o - i, o + 1 });
				}
			}
			return layout;
		}

		void CreateCamera()
		{
			GameObject cameraObject = new GameObject("IsoCamera");
			cameraObject.transform.SetParent(transform, false);
			cameraObject.AddComponent<Camera>();
			_isoCamera = cameraObject.AddComponent<IsoCamera>();
			_floor._camera = _isoCamera.camera;

			Vector3 min = Floor.GetLocalPosFromIsoPos(_floor.origin.x * Floor.SUB_TILES, _floor.origin.y * Floor.SUB_TILES);
			Vector3 max = Floor.GetLocalPosFromIsoPos((_floor.origin.x + _floor.gfxSizeX) * Floor.SUB_TILES, (_floor.origin.y + _floor.gfxSizeY) * Floor.SUB_TILES);
			Vector3 center = _floor.transform.position + (min + max) * 0.5f;
			float width = Mathf.Abs(_floor.gfxSizeX * Floor.xGraphicUnitVector.x) + Mathf.Abs(_floor.gfxSizeY * Floor.yGraphicUnitVector.x);
			float height = Mathf.Abs(max.y - min.y) + WALL_HEIGHT;
			_isoCamera.bounds = new Rect(center.x - width * 0.5f, center.y - height * 0.5f, width, height);
			_isoCamera.SetZoom(height * 0.6f);
			cameraObject.transform.position = new Vector3(center.x, center.y, -100f);
		}

		/// <summary>
		/// The ground around and under the shop, behind everything the camera shows: a tap on it
		/// (Grass) drops the selected module, installing a new one.
		/// </summary>
		void CreateGround()
		{
			GameObject ground = new GameObject("Grass");
			ground.transform.SetParent(_floor.transform, false);
			ground.transform.position = new Vector3(_isoCamera.bounds.center.x, _isoCamera.bounds.center.y, 20f);
			BoxCollider2D area = ground.AddComponent<BoxCollider2D>();
			area.size = new Vector2(_isoCamera.bounds.width, _isoCamera.bounds.height);
			ground.AddComponent<Grass>();
		}

		/// <summary>
		/// The four arrows GameModule shows around a selected module, found by name.
		/// </summary>
		void CreateMoveArrows()
		{
			_moveArrows = new GameObject("MoveArrows");
			_moveArrows.transform.SetParent(_floor.transform, false);
			for (int i = 0; i < 4; i++)
			{
				GameObject arrow = new GameObject("MoveArrow" + i);
				arrow.transform.SetParent(_moveArrows.transform, false);
				arrow.AddComponent<SpriteRenderer>();
				arrow.AddComponent<IsoSorting>();
				arrow.SetActive(false);
			}
		}

		/// <summary>
		/// The floor tiles and the two back walls, painted with the user's customizations.
		/// </summary>
		void CreateTiles()
		{
			_tileRoot = new GameObject("Tiles").transform;
			_tileRoot.SetParent(_floor.transform, false);
			_wallRoot = new GameObject("Walls").transform;
			_wallRoot.SetParent(_floor.transform, false);

			List<string> floorUids = ParseCustomizations(_shopUser.ShopCustomizations != null ? _shopUser.ShopCustomizations.Floor.value : null, _floor.gfxSizeX * _floor.gfxSizeY, false);
			int index = 0;
			for (int x = 0; x < _floor.gfxSizeX; x++)
			{
				for (int y = 0; y < _floor.gfxSizeY; y++)
				{
					Vector2i pos = new Vector2i(x, y) + _floor.origin;
					GameObject tile = new GameObject(string.Format("Tile_{0}_{1}", pos.x, pos.y));
					tile.transform.SetParent(_tileRoot, false);
					tile.AddComponent<MeshFilter>();
					tile.AddComponent<MeshRenderer>();
					IsoMesh isoMesh = tile.AddComponent<IsoMesh>();
					isoMesh.sizeX = 1;
					isoMesh.sizeY = 1;
					isoMesh.UpdateMesh();
					tile.transform.localPosition = pos.x * Floor.xGraphicUnitVector + pos.y * Floor.yGraphicUnitVector + new Vector3(0f, 0f, 10f);
					string uid = floorUids[index++];
					_tiles[pos] = tile;
					_tileTextures[pos] = "shop" + uid;
					LoadShopTexture(tile, uid, delegate (Texture texture)
					{
						tile.GetComponent<MeshRenderer>().material.mainTexture = texture;
					});
				}
			}

			// The walls: the row past the highest y (along x), then the column past the highest x
			// (along y), in the order the wall customization string lists them.
			List<string> wallUids = ParseCustomizations(_shopUser.ShopCustomizations != null ? _shopUser.ShopCustomizations.Wall.value : null, _floor.gfxSizeX + _floor.gfxSizeY, true);
			index = 0;
			for (int i = 0; i < _floor.gfxSizeX; i++)
			{
				CreateWall(new Vector2i(i, _floor.gfxSizeY) + _floor.origin, true, wallUids[index++]);
			}
			for (int i = 0; i < _floor.gfxSizeY; i++)
			{
				CreateWall(new Vector2i(_floor.gfxSizeX, i) + _floor.origin, false, wallUids[index++]);
			}
		}

		Dictionary<Vector2i, WallMesh> _walls = new Dictionary<Vector2i, WallMesh>();
		Dictionary<Vector2i, GameObject> _tiles = new Dictionary<Vector2i, GameObject>();
		Dictionary<Vector2i, string> _tileTextures = new Dictionary<Vector2i, string>();

		void CreateWall(Vector2i pos, bool alongX, string uid)
		{
			GameObject wall = new GameObject(string.Format("Wall_{0}_{1}", pos.x, pos.y));
			wall.transform.SetParent(_wallRoot, false);
			wall.AddComponent<MeshFilter>();
			wall.AddComponent<MeshRenderer>();
			wall.AddComponent<PolygonCollider2D>();
			WallMesh mesh = wall.AddComponent<WallMesh>();
			mesh.height = WALL_HEIGHT;
			mesh.isoWidth = 1;
			mesh.UpdateMeshAndCollider();
			IsoPlacementGfxTile placement = wall.AddComponent<IsoPlacementGfxTile>();
			placement.isoPos = pos;
			placement.PlaceFromIsoPos();
			// The mesh runs along y; the walls along x are its mirror.
			if (alongX)
			{
				wall.transform.localScale = new Vector3(-1f, 1f, 1f);
			}
			_walls[pos] = mesh;

			mesh.textureName = "shop" + uid;
			LoadShopTexture(wall, uid, delegate (Texture texture)
			{
				mesh.SetTexture(texture, "shop" + uid);
			});
		}

		/// <summary>
		/// The customization uid of each tile, from a string of identifiers (one per tile, all of
		/// the same length); missing or unknown entries get the first customization of that kind.
		/// </summary>
		List<string> ParseCustomizations(string placement, int count, bool wall)
		{
			List<string> uids = new List<string>();
			Dictionary<string, string> byIdentifier = new Dictionary<string, string>();
			string fallback = string.Empty;
			int length = 1;
			if (Game.instance.data != null && Game.instance.data.ShopCustomizations != null)
			{
				foreach (ShopCustomizationData data in Game.instance.data.ShopCustomizations)
				{
					if ((data.type == ShopCustomizationData.Type.Wall) != wall || string.IsNullOrEmpty(data.identifier))
					{
						continue;
					}
					byIdentifier[data.identifier] = data.uid;
					length = data.identifier.Length;
					if (fallback.Length == 0)
					{
						fallback = data.uid;
					}
				}
			}
			for (int i = 0; i < count; i++)
			{
				string uid = fallback;
				if (!string.IsNullOrEmpty(placement) && (i + 1) * length <= placement.Length)
				{
					string found;
					if (byIdentifier.TryGetValue(placement.Substring(i * length, length), out found))
					{
						uid = found;
					}
				}
				uids.Add(uid);
			}
			return uids;
		}

		delegate void TextureLoaded(Texture texture);

		/// <summary>
		/// Loads the prefab "shop" + uid holding a tile texture and hands the texture over.
		/// </summary>
		void LoadShopTexture(GameObject owner, string uid, TextureLoaded onLoaded)
		{
			if (string.IsNullOrEmpty(uid))
			{
				return;
			}
			LoadingReference reference = new LoadingReference();
			reference.OnAsyncResult += delegate (LoadResult result)
			{
				if (result != LoadResult.Success || owner == null)
				{
					return;
				}
				GameObject textureObject = reference.Instanciate<GameObject>();
				if (textureObject == null)
				{
					return;
				}
				TextureReference textureReference = textureObject.GetComponent<TextureReference>();
				if (textureReference != null)
				{
					onLoaded(textureReference.texture);
				}
				Game.Destroy(textureObject);
			};
			reference.LoadAsync("shop" + uid, typeof(GameObject));
		}

		/// <summary>
		/// The shop editor's two brushes, built hidden.
		/// </summary>
		void CreatePainters()
		{
			GameObject wallObject = new GameObject("WallPainter");
			wallObject.transform.SetParent(_floor.transform, false);
			wallObject.AddComponent<Animator>();
			_wallPainter = wallObject.AddComponent<WallPainter>();
			if (_wallPainter.viewShop != null && _wallPainter.viewShop != this)
			{
				Destroy(_wallPainter.viewShop.gameObject);
			}
			_wallPainter.viewShop = this;
			_currentPainter = _wallPainter;
			foreach (WallMesh mesh in new WallMesh[] { _wallPainter.wall, _wallPainter.wallContour, _wallPainter.wallShadow, _wallPainter.painterCollider })
			{
				if (mesh != null)
				{
					Ensure<MeshRenderer>(mesh.gameObject);
					mesh.height = WALL_HEIGHT;
				}
			}
			if (_wallPainter.painterCollider != null)
			{
				Ensure<PolygonCollider2D>(_wallPainter.painterCollider.gameObject);
			}
			AddController(_wallPainter.leftController, PainterController.PainterControllerDirection.eLeft);
			AddController(_wallPainter.rightController, PainterController.PainterControllerDirection.eRight);
			foreach (KeyValuePair<Vector2i, WallMesh> wall in _walls)
			{
				_wallPainter.RegisterWall(wall.Key, wall.Value.gameObject);
			}
			wallObject.SetActive(false);

			GameObject floorObject = new GameObject("FloorPainter");
			floorObject.transform.SetParent(_floor.transform, false);
			_floorPainter = floorObject.AddComponent<FloorPainter>();
			_floorPainter.viewShop = this;
			foreach (KeyValuePair<Vector2i, GameObject> tile in _tiles)
			{
				_floorPainter.RegisterTile(tile.Key, tile.Value, _tileTextures[tile.Key]);
			}
			floorObject.SetActive(false);
		}

		void AddController(IsoPlacementGfxTile handle, PainterController.PainterControllerDirection direction)
		{
			if (handle == null)
			{
				return;
			}
			PainterController controller = Ensure<PainterController>(handle.gameObject);
			controller.direction = direction;
			controller.painter = _wallPainter;
		}

		/// <summary>
		/// Shows the wall brush or the floor brush.
		/// </summary>
		public void SetWallPainter(bool wall)
		{
			if (_wallPainter == null || _floorPainter == null)
			{
				return;
			}
			_currentPainter = wall ? (BasePainter)_wallPainter : _floorPainter;
			_wallPainter.gameObject.SetActive(wall);
			_floorPainter.gameObject.SetActive(!wall);
		}

		/// <summary>
		/// Shows or hides the furniture (the shop editor hides it to see the floor).
		/// </summary>
		public void ShowModules(bool show)
		{
			foreach (GameModule gameModule in _gameModules)
			{
				if (gameModule != null && gameModule.transform.parent != null)
				{
					gameModule.transform.parent.gameObject.SetActive(show);
				}
			}
		}

		public void ActionShowNavMesh()
		{
			if (_floor == null)
			{
				return;
			}
			_floor.showDebugMavMesh = !_floor.showDebugMavMesh;
			if (_floor.showDebugMavMesh)
			{
				Debug.Log(_floor.DebugNavMesh());
			}
		}

		static T Ensure<T>(GameObject go) where T : Component
		{
			T component = go.GetComponent<T>();
			if (component == null)
			{
				component = go.AddComponent<T>();
			}
			return component;
		}

		#endregion

		#region Modules

		/// <summary>
		/// Puts a module of the user on the floor: a root (moved by GameModule, holding the module
		/// animations) with the module's asset under it.
		/// </summary>
		GameModule SpawnGameModule(Module module)
		{
			string assetName = module.GetAssetName();
			GameObject root = new GameObject("Module");
			root.transform.SetParent(_floor.transform, false);
			root.AddComponent<Animation>();

			GameObject moduleObject = Game.instance.assets.CloneGameObject(assetName);
			if (moduleObject == null)
			{
				moduleObject = new GameObject();
			}
			moduleObject.name = assetName;
			Ensure<IsoSorting>(moduleObject);
			Ensure<SpriteRenderer>(moduleObject);
			Ensure<PolygonCollider2D>(moduleObject);
			Ensure<SpriteRendererLoader>(moduleObject);
			moduleObject.transform.SetParent(root.transform, false);

			GameModule gameModule = Ensure<GameModule>(moduleObject);
			gameModule.isoWorld = this;
			gameModule.floor = _floor;
			gameModule.isoCamera = _isoCamera.camera;
			gameModule.LoadFromModule(module);
			gameModule.UpdatePos();
			gameModule.LoadSprite(assetName);

			if (!module.inLimbo)
			{
				_floor.AddModule(gameModule);
			}
			_gameModules.Add(gameModule);
			return gameModule;
		}

		public GameModule FindGameModule(string id)
		{
			foreach (GameModule gameModule in _gameModules)
			{
				if (gameModule != null && gameModule.module != null && gameModule.module.Id == id)
				{
					return gameModule;
				}
			}
			return null;
		}

		/// <summary>
		/// Starts placing a module just bought: it appears where a tutorial forces it (flipped if it
		/// says so) if it fits there, else at the first free spot nearest the view centre, selected
		/// and moving; dropping it installs it.
		/// </summary>
		public void PlaceNewModule(ModuleData moduleData, bool useGems)
		{
			if (!_built || Game.instance.visiting)
			{
				return;
			}
			Module module = new Module();
			module.Id = string.Empty;
			module.Family.value = moduleData.family;
			module.Level.value = moduleData.level;
			module.inLimbo.value = false;

			GameModule gameModule = SpawnGameModule(module);
			_floor.RemoveModule(gameModule);
			gameModule.isNewUsingGems = useGems;
			if (Game.instance.user.ForceModulePosition)
			{
				if (Game.instance.user.ForceModuleFlip)
				{
					gameModule.Flip();
				}
				gameModule.IsoPosition = Game.instance.user.ForcedModulePosition;
				gameModule.UpdatePos();
			}
			if (!Game.instance.user.ForceModulePosition || _floor.ValidateModulePos(gameModule.IsoPosition, gameModule) != eValidateTileId.eValid)
			{
				PlaceAtFreeSpot(gameModule);
			}
			gameModule.state = GameModule.State.New;
		}

		/// <summary>
		/// Brings a stored module back on the floor, selected and moving; dropping it places it.
		/// </summary>
		public void PlaceModuleFromLimbo(Module module)
		{
			if (!_built || Game.instance.visiting)
			{
				return;
			}
			GameModule gameModule = FindGameModule(module.Id);
			if (gameModule == null)
			{
				gameModule = SpawnGameModule(module);
			}
			_floor.RemoveModule(gameModule);
			PlaceAtFreeSpot(gameModule);
			gameModule.state = GameModule.State.NewLimbo;
		}

		void PlaceAtFreeSpot(GameModule gameModule)
		{
			Vector2i center = new Vector2i(
				(_floor.origin.x * 2 + _floor.gfxSizeX) * Floor.SUB_TILES / 2,
				(_floor.origin.y * 2 + _floor.gfxSizeY) * Floor.SUB_TILES / 2);
			if (_isoCamera != null)
			{
				int cx, cy;
				Floor.GetRoundIsoPosFromLocalPos(_isoCamera.transform.position - _floor.WorldRootPos, out cx, out cy);
				center = new Vector2i(cx, cy);
			}

			Vector2i best = center;
			int bestDistance = int.MaxValue;
			int minX = _floor.origin.x * Floor.SUB_TILES - Floor.SUB_TILES;
			int minY = _floor.origin.y * Floor.SUB_TILES - Floor.SUB_TILES;
			int maxX = (_floor.origin.x + _floor.gfxSizeX) * Floor.SUB_TILES;
			int maxY = (_floor.origin.y + _floor.gfxSizeY) * Floor.SUB_TILES;
			for (int x = minX; x <= maxX; x++)
			{
				for (int y = minY; y <= maxY; y++)
				{
					Vector2i pos = new Vector2i(x, y);
					int distance = (pos - center).SquareLenght();
					if (distance < bestDistance && _floor.ValidateModulePos(pos, gameModule) == eValidateTileId.eValid)
					{
						best = pos;
						bestDistance = distance;
					}
				}
			}
			gameModule.IsoPosition = best;
			gameModule.UpdatePos();
		}

		/// <summary>
		/// A module goes to storage: it leaves the floor, plays its leaving animation and goes.
		/// </summary>
		public void AddModuleInLimbo(GameModule gameModule)
		{
			if (_floor != null)
			{
				_floor.RemoveModule(gameModule);
			}
			_gameModules.Remove(gameModule);
			StopJobsOn(gameModule);
			StartCoroutine(DestroyLater(gameModule, 0.5f));
		}

		IEnumerator DestroyLater(GameModule gameModule, float delay)
		{
			yield return new WaitForSeconds(delay);
			if (gameModule != null)
			{
				DestroyModule(gameModule);
			}
		}

		/// <summary>
		/// Destroys a module's root, keeping the shared move base (it may sit under the module).
		/// </summary>
		void DestroyModule(GameModule gameModule)
		{
			GameObject root = gameModule.transform.parent != null ? gameModule.transform.parent.gameObject : gameModule.gameObject;
			if (moduleMoveBase != null)
			{
				for (Transform t = moduleMoveBase.transform.parent; t != null; t = t.parent)
				{
					if (t == root.transform)
					{
						moduleMoveBase.transform.SetParent(transform, false);
						moduleMoveBase.SetActive(false);
						break;
					}
				}
			}
			Destroy(root);
		}

		/// <summary>
		/// A module whose asset changed (a level up) is rebuilt from its new asset, where it stood.
		/// </summary>
		public void RespawnModule(GameModule gameModule)
		{
			Module module = gameModule.module;
			bool selected = gameModule.selectionMode == GameModule.SelectionMode.Selected;
			if (selected)
			{
				GameModule.UnselectCurrent(false);
			}
			_floor.RemoveModule(gameModule);
			_gameModules.Remove(gameModule);
			StopJobsOn(gameModule);
			DestroyModule(gameModule);

			GameModule respawned = SpawnGameModule(module);
			Game.instance.fxManager.ModuleLevelUp(respawned, respawned.GetFxSize());
			_jobsDirty = true;
		}

		/// <summary>
		/// Follows the user's module list: new modules (bought, back from storage elsewhere) are
		/// spawned, removed ones taken away. A module still being installed is kept.
		/// </summary>
		void SyncModules()
		{
			HashSet<string> ids = new HashSet<string>();
			foreach (Module module in _shopUser.Modules)
			{
				if (string.IsNullOrEmpty(module.Id))
				{
					continue;
				}
				ids.Add(module.Id);
				GameModule gameModule = FindGameModule(module.Id);
				if (gameModule == null && !module.inLimbo && !IsBeingInstalled(module) && HasData(module))
				{
					SpawnGameModule(module);
				}
			}

			for (int i = _gameModules.Count - 1; i >= 0; i--)
			{
				GameModule gameModule = _gameModules[i];
				if (gameModule == null)
				{
					_gameModules.RemoveAt(i);
					continue;
				}
				Module module = gameModule.module;
				if (module != null && !string.IsNullOrEmpty(module.Id) && !ids.Contains(module.Id))
				{
					_floor.RemoveModule(gameModule);
					_gameModules.RemoveAt(i);
					StopJobsOn(gameModule);
					DestroyModule(gameModule);
				}
			}
			_jobsDirty = true;
		}

		/// <summary>
		/// A module of a family or level the static data lacks cannot be shown.
		/// </summary>
		static bool HasData(Module module)
		{
			if (module.Data != null)
			{
				return true;
			}
			Debug.Warning(false, string.Format("ViewShop: no data for module {0} level {1}", module.Family.value, module.Level.value));
			return false;
		}

		bool IsBeingInstalled(Module module)
		{
			foreach (GameModule gameModule in _gameModules)
			{
				if (gameModule != null && gameModule.module != null && string.IsNullOrEmpty(gameModule.module.Id)
					&& gameModule.IsoPosition.x == module.X.value && gameModule.IsoPosition.y == module.Y.value
					&& gameModule.module.Family.value == module.Family.value)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Characters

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
			ai.goOutPos = doorPos;
			ai._isoX = pos.x;
			ai._isoY = pos.y;
			return ai;
		}

		/// <summary>
		/// Where characters come in and go out.
		/// </summary>
		public Vector2i doorPos
		{
			get
			{
				if (_floor != null && _floor.doors.Count > 0)
				{
					return _floor.doors[0];
				}
				return _floor != null ? new Vector2i(_floor.origin.x * Floor.SUB_TILES, _floor.origin.y * Floor.SUB_TILES) : new Vector2i(0, 0);
			}
		}

		public WorkerAI FindWorkerAi(string uid)
		{
			foreach (WorkerAI worker in _workers)
			{
				if (worker != null && worker.aiName == uid)
				{
					return worker;
				}
			}
			return null;
		}

		/// <summary>
		/// One worker per hired employee, standing in the workshop.
		/// </summary>
		void SpawnWorkers(bool initial)
		{
			_workers.RemoveAll(w => w == null);
			HashSet<string> hired = new HashSet<string>();
			foreach (Employee employee in _shopUser.Employees)
			{
				Worker worker = employee.Locked.value ? null : employee.Worker;
				if (worker == null)
				{
					continue;
				}
				string uid = (string)worker.Uid;
				hired.Add(uid);
				if (FindWorkerAi(uid) != null)
				{
					continue;
				}
				Vector2i pos = initial ? _floor.GetFreeNavNode(eFloorId.eWorkshop, null).isoPosition : doorPos;
				WorkerAI ai = SpawnAI<WorkerAI>("Worker_" + uid, uid, uid, pos);
				_workers.Add(ai);
			}
			for (int i = _workers.Count - 1; i >= 0; i--)
			{
				if (!hired.Contains(_workers[i].aiName))
				{
					StopJobsOf(_workers[i].aiName);
					_workers[i].GoOutAndDestroy();
					_workers.RemoveAt(i);
				}
			}
			_jobsDirty = true;
		}

		/// <summary>
		/// One character per visitor in the shop. Visitors already there when the shop is built
		/// stand in it; new ones walk in. A visitor leaves on its own when served.
		/// </summary>
		void SpawnVisitors(bool initial)
		{
			foreach (Visitor visitor in _shopUser.Visitors)
			{
				string uid = visitor.Uid.value;
				if (string.IsNullOrEmpty(uid) || visitor.Type == Visitor.BULK)
				{
					continue;
				}
				VisitorAI existing;
				if (_visitors.TryGetValue(uid, out existing) && existing != null)
				{
					continue;
				}
				VisitorAI ai = SpawnAI<VisitorAI>("Visitor_" + uid, uid, uid, doorPos);
				ai.teleport = initial;
				ai.onAiGoOut += OnVisitorGone;
				_visitors[uid] = ai;
			}
		}

		void OnVisitorGone(BaseAI ai)
		{
			if (ai != null && ai.aiName != null)
			{
				VisitorAI known;
				if (_visitors.TryGetValue(ai.aiName, out known) && known == ai)
				{
					_visitors.Remove(ai.aiName);
				}
			}
		}

		void SpawnShopkeeper()
		{
			string gender = _shopUser.Shopkeeper != null && _shopUser.Shopkeeper.gender != null ? _shopUser.Shopkeeper.gender.value : null;
			string asset = string.IsNullOrEmpty(gender) ? "shopkeeper" : "shopkeeper_" + gender;
			NavMeshNode node = _floor.GetFreeNavNode(eFloorId.eShopCounter, null);
			_shopkeeper = SpawnAI<ShopKeeperAI>(SHOPKEEPER_NAME, _shopUser.Name, asset, node.isoPosition);
		}

		/// <summary>
		/// The bulk customer stands in the shop while a bulk order visits.
		/// </summary>
		void UpdateBulk(bool initial)
		{
			if (Game.instance.visiting || _shopUser.Bulk == null)
			{
				return;
			}
			bool visiting = _shopUser.Bulk.currentState == Bulk.State.Visit;
			if (visiting && _bulkAI == null)
			{
				_bulkAI = SpawnAI<BulkAI>("Bulk", BULK_ASSET, BULK_ASSET, doorPos);
				_bulkAI.isShop = true;
				_bulkAI.teleport = initial;
			}
			else if (!visiting && _bulkAI != null)
			{
				_bulkAI.GoOutAndDestroy();
				_bulkAI = null;
			}
		}

		/// <summary>
		/// Shows the tutorial guide, walking in (or standing at pos when teleport).
		/// </summary>
		public void SpawnTutorialGirl(bool teleport, Vector2i pos)
		{
			if (!_built || _tutorialGirl != null)
			{
				return;
			}
			Vector2i start = teleport ? pos : doorPos;
			_tutorialGirl = SpawnAI<TutorialGirlAI>("TutorialGirl", TUTORIAL_GIRL_ASSET, TUTORIAL_GIRL_ASSET, start);
			_tutorialGirl.onAiGoOut += delegate (BaseAI ai)
			{
				if (_tutorialGirl == ai)
				{
					_tutorialGirl = null;
				}
			};
		}

		#endregion

		#region Jobs

		/// <summary>
		/// Who works where: for every item being crafted, each discipline it needs is worked by a
		/// hired worker with that discipline at a free module of that discipline.
		/// </summary>
		void UpdateJobs()
		{
			_jobsDirty = false;
			if (Game.instance.data == null)
			{
				return;
			}

			List<Job> wanted = new List<Job>();
			HashSet<string> busyWorkers = new HashSet<string>();
			HashSet<GameModule> busyModules = new HashSet<GameModule>();

			foreach (Slot slot in _shopUser.Slots)
			{
				if (slot.Locked.value || slot.Done.value || string.IsNullOrEmpty(slot.Uid.value) || slot.Type.value != Slot.ITEM)
				{
					continue;
				}
				ItemData item = Game.instance.data.FindItem(slot.Uid.value);
				if (item == null)
				{
					continue;
				}
				foreach (string discipline in Worker.DISCIPLINES)
				{
					System.Reflection.FieldInfo field = typeof(ItemData).GetField(discipline);
					if (field == null || (int)field.GetValue(item) <= 0)
					{
						continue;
					}
					Employee employee = FindEmployee(discipline, busyWorkers);
					GameModule gameModule = FindModule(discipline, busyModules);
					if (employee == null || gameModule == null)
					{
						continue;
					}
					busyWorkers.Add((string)employee.Worker.Uid);
					busyModules.Add(gameModule);
					wanted.Add(new Job(employee, gameModule, this));
				}
			}

			// Jobs that go on are kept; the others stop, then the new ones start.
			for (int i = _jobs.Count - 1; i >= 0; i--)
			{
				Job job = _jobs[i];
				Job same = wanted.Find(j => j.gameModule == job.gameModule && j.employee == job.employee);
				if (same != null)
				{
					wanted.Remove(same);
					continue;
				}
				StopJob(job);
				_jobs.RemoveAt(i);
			}
			foreach (Job job in wanted)
			{
				if (FindWorkerAi((string)job.employee.Worker.Uid) == null)
				{
					continue;
				}
				job.StartJob();
				_jobs.Add(job);
			}
		}

		Employee FindEmployee(string discipline, HashSet<string> busy)
		{
			foreach (Employee employee in _shopUser.Employees)
			{
				Worker worker = employee.Locked.value ? null : employee.Worker;
				if (worker == null || busy.Contains((string)worker.Uid))
				{
					continue;
				}
				if (worker.GetDiscipline(discipline) > 0)
				{
					return employee;
				}
			}
			return null;
		}

		GameModule FindModule(string discipline, HashSet<GameModule> busy)
		{
			foreach (GameModule gameModule in _gameModules)
			{
				if (gameModule == null || gameModule.module == null || busy.Contains(gameModule) || gameModule.module.inLimbo)
				{
					continue;
				}
				if (gameModule.module.Data != null && gameModule.module.Discipline == discipline)
				{
					return gameModule;
				}
			}
			return null;
		}

		void StopJob(Job job)
		{
			if (FindWorkerAi((string)job.employee.Worker.Uid) != null)
			{
				job.Stop();
			}
			else if (job.gameModule != null)
			{
				job.gameModule.currentlyUsed = false;
			}
		}

		void StopJobsOn(GameModule gameModule)
		{
			for (int i = _jobs.Count - 1; i >= 0; i--)
			{
				if (_jobs[i].gameModule == gameModule)
				{
					StopJob(_jobs[i]);
					_jobs.RemoveAt(i);
				}
			}
		}

		void StopJobsOf(string workerUid)
		{
			for (int i = _jobs.Count - 1; i >= 0; i--)
			{
				if (_jobs[i].employee.Worker != null && (string)_jobs[i].employee.Worker.Uid == workerUid)
				{
					StopJob(_jobs[i]);
					_jobs.RemoveAt(i);
				}
			}
		}

		#endregion

		#region Following the user

		void Subscribe()
		{
			_shopUser.Modules.onChange += OnModulesChange;
			_shopUser.Modules.onChildChange += OnModulesChange;
			_shopUser.Employees.onChange += OnEmployeesChange;
			_shopUser.Employees.onChildChange += OnEmployeesChange;
			_shopUser.Visitors.onChange += OnVisitorsChange;
			_shopUser.Visitors.onChildChange += OnVisitorsChange;
			_shopUser.Slots.onChange += OnSlotsChange;
			_shopUser.Slots.onChildChange += OnSlotsChange;
			_shopUser.ShopLevel.onChange += OnShopLevelChange;
			if (_shopUser.Bulk != null)
			{
				_shopUser.Bulk.callbackContext.onChanges += OnBulkChange;
			}
		}

		void Unsubscribe()
		{
			if (_shopUser == null)
			{
				return;
			}
			_shopUser.Modules.onChange -= OnModulesChange;
			_shopUser.Modules.onChildChange -= OnModulesChange;
			_shopUser.Employees.onChange -= OnEmployeesChange;
			_shopUser.Employees.onChildChange -= OnEmployeesChange;
			_shopUser.Visitors.onChange -= OnVisitorsChange;
			_shopUser.Visitors.onChildChange -= OnVisitorsChange;
			_shopUser.Slots.onChange -= OnSlotsChange;
			_shopUser.Slots.onChildChange -= OnSlotsChange;
			_shopUser.ShopLevel.onChange -= OnShopLevelChange;
			if (_shopUser.Bulk != null)
			{
				_shopUser.Bulk.callbackContext.onChanges -= OnBulkChange;
			}
		}

		void OnModulesChange(object sender, CallbackArg e)
		{
			_modulesDirty = true;
		}

		void OnEmployeesChange(object sender, CallbackArg e)
		{
			_workersDirty = true;
		}

		void OnVisitorsChange(object sender, CallbackArg e)
		{
			_visitorsDirty = true;
		}

		void OnSlotsChange(object sender, CallbackArg e)
		{
			_jobsDirty = true;
		}

		void OnBulkChange(object sender, CallbackArgs e)
		{
			UpdateBulk(false);
		}

		/// <summary>
		/// A bigger shop has another layout: the world is built again.
		/// </summary>
		void OnShopLevelChange(object sender, CallbackArg e)
		{
			_rebuild = true;
		}

		/// <summary>
		/// Changes are applied once a frame, after the server events of that frame.
		/// </summary>
		void Update()
		{
			if (!_built)
			{
				// The visited user arrives after the layout is shown.
				if (visible)
				{
					Build();
				}
				return;
			}
			if (_rebuild)
			{
				_rebuild = false;
				Unbuild();
				Build();
				return;
			}
			// A new module dropped where it does not fit destroys itself.
			_gameModules.RemoveAll(m => m == null);
			if (_modulesDirty)
			{
				_modulesDirty = false;
				SyncModules();
			}
			if (_workersDirty)
			{
				_workersDirty = false;
				SpawnWorkers(false);
			}
			if (_visitorsDirty)
			{
				_visitorsDirty = false;
				SpawnVisitors(false);
			}
			if (_jobsDirty)
			{
				UpdateJobs();
			}
		}

		#endregion
	}
}
