/*
 * Builds a floor's sparse tile grid and navigation mesh from raw layout data. The constructor
 * turns each raw cell from the b, f and e lists into a grid position relative to the origin. It
 * expands each cell into a square block of Floor.SUB_TILES by Floor.SUB_TILES sub-tiles, and adds
 * navigation nodes only for cells from b and f. It also tracks the bounding box of the b and f
 * cells, from which the layout size is derived; e cells do not affect it.
 */
using System.Collections.Generic;
using UnityEngine;
using SparseCollections;

namespace Bellanor
{
	public class LayoutFloor
	{
		private Sparse2DMatrix<int, int, FloorTile> _tiles;
		private Sparse2DMatrix<int, int, NavMeshNode> _navMesh;
		private Vector2i _layoutSize;
		private Vector2i _origin;

		/// <summary>
		/// Bounds start at opposite extremes, so the first b or f cell sets all four.
		/// </summary>
		public long shopMaxX = long.MinValue;
		public long shopMinX = long.MaxValue;
		public long shopMaxY = long.MinValue;
		public long shopMinY = long.MaxValue;

		public LayoutFloor (LayoutRawData layoutRawData)
		{
			_origin = new Vector2i(layoutRawData.origin["x"], layoutRawData.origin["y"]);
			_tiles = new Sparse2DMatrix<int, int, FloorTile>();
			_navMesh = new Sparse2DMatrix<int, int, NavMeshNode>();

			var sTile = new FloorType { floorId = eFloorId.eShop, walkable = true, canPlaceModule = true, debugPrefab = "X" };
			var xTile = new FloorType { floorId = eFloorId.eExterior, walkable = false, canPlaceModule = true, debugPrefab = "D" };
			var WsTile = new FloorType { floorId = eFloorId.eWorkshop, walkable = true, canPlaceModule = true, debugPrefab = "X" };

			foreach (List<int> sTileRaw in layoutRawData.b)
			{
				// A position is the origin minus the raw coordinates; origin (5,5) and raw (2,1)
				// give (3,4).
				Vector2i pos = _origin - new Vector2i(sTileRaw[0], sTileRaw[1]);
				CreateSubTiles(WsTile, pos.x, pos.y, true);

				shopMaxX = System.Math.Max(pos.x, shopMaxX);
				shopMinX = System.Math.Min(pos.x, shopMinX);
				shopMaxY = System.Math.Max(pos.y, shopMaxY);
				shopMinY = System.Math.Min(pos.y, shopMinY);
			}
			
			foreach (List<int> sTileRaw in layoutRawData.f)
			{
				Vector2i pos = _origin - new Vector2i(sTileRaw[0], sTileRaw[1]);
				CreateSubTiles(sTile, pos.x, pos.y, true);

				shopMaxX = System.Math.Max(pos.x, shopMaxX);
				shopMinX = System.Math.Min(pos.x, shopMinX);
				shopMaxY = System.Math.Max(pos.y, shopMaxY);
				shopMinY = System.Math.Min(pos.y, shopMinY);
			}

			foreach (List<int> xTileRaw in layoutRawData.e)
			{
				Vector2i pos = _origin - new Vector2i(xTileRaw[0], xTileRaw[1]);
				CreateSubTiles(xTile, pos.x, pos.y, false);
			}

			// Size counts cells inclusively: x bounds 3 and 7 give a width of 5.
			_layoutSize = new Vector2i(System.Math.Abs(shopMaxX - shopMinX) + 1, System.Math.Abs(shopMaxY - shopMinY) + 1);
		}

		public Sparse2DMatrix<int, int, FloorTile> tiles
		{
			get
			{
				return _tiles;
			}
		}

		public Sparse2DMatrix<int, int, NavMeshNode> navMesh
		{
			get
			{
				return _navMesh;
			}
		}

		public Vector2i layoutSize
		{
			get
			{
				return _layoutSize;
			}
		}

		/// <summary>
		/// Each layout cell covers a block of sub-tiles; if Floor.SUB_TILES were 2, cell (3,4)
		/// would fill sub-tiles with x 6–7 and y 8–9. e cells pass false, so they get tiles but no
		/// nav nodes.
		/// </summary>
		private void CreateSubTiles(FloorType type, int baseX, int baseY, bool createNaveNode)
		{
			for (int x = 0; x < Floor.SUB_TILES; x++)
			{
				for (int y = 0; y < Floor.SUB_TILES; y++)
				{
					//Create Subtiles
					Vector2i pos = new Vector2i(baseX * Floor.SUB_TILES + x, baseY * Floor.SUB_TILES + y);
					_tiles[pos.x, pos.y] = new FloorTile(type, pos.x, pos.y);

					//Create Nav Mesh Nodes
					if(createNaveNode)
                        _navMesh[pos.x, pos.y] =  new NavMeshNode(pos, type.floorId);
				}
			}
		}
	}
}
