using System.Collections.Generic;
using Bellanor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The shop floor as the world views use it: built from a layout, modules placed on it, AIs
	/// walking around them.
	/// </summary>
	public class SceneTests
	{
		/// <summary>
		/// A shop three layout tiles long: sub-tiles x 0..8, y 0..2.
		/// </summary>
		static Floor MakeFloor()
		{
			EngineLoop.Reset();
			LayoutRawData layout = new LayoutRawData();
			layout.b = new List<List<int>>();
			layout.t = new List<List<int>>();
			layout.d = new List<List<int>>();
			layout.s = new List<List<int>>();
			layout.e = new List<List<int>>();
			layout.f = new List<List<int>> { new List<int> { 5, 5 }, new List<int> { 4, 5 }, new List<int> { 3, 5 } };
			layout.origin = new Dictionary<string, int> { { "x", 5 }, { "y", 5 } };
			Floor floor = new GameObject("Floor").AddComponent<Floor>();
			floor.Init(layout);
			return floor;
		}

		static GameModule MakeModule(int x, int y, int sizeX, int sizeY)
		{
			GameModule module = new GameObject("Module").AddComponent<GameModule>();
			module.sizeX = sizeX;
			module.sizeY = sizeY;
			module.IsoPosition = new Vector2i(x, y);
			return module;
		}

		[Fact]
		public void PathGoesAroundAPlacedModule()
		{
			Floor floor = MakeFloor();
			GameModule wall = MakeModule(4, 0, 1, 2);
			floor.AddModule(wall);

			LinkedList<NavMeshNode> path = floor.FindPath(new Vector2i(0, 0), new Vector2i(8, 0), null);

			Assert.Equal(new Vector2i(0, 0), path.First.Value.isoPosition);
			Assert.Equal(new Vector2i(8, 0), path.Last.Value.isoPosition);
			NavMeshNode previous = null;
			foreach (NavMeshNode node in path)
			{
				Assert.False(node.blocked);
				if (previous != null)
				{
					Assert.Equal(1, (node.isoPosition - previous.isoPosition).SquareLenght());
				}
				previous = node;
			}
			// Straight would be 9 nodes; going round x = 4 through y = 2 and back costs 4 more.
			Assert.Equal(13, path.Count);
		}

		[Fact]
		public void ModuleFitsOnlyOnFreeFloor()
		{
			Floor floor = MakeFloor();
			GameModule table = MakeModule(0, 0, 2, 2);
			Assert.Equal(eValidateTileId.eValid, floor.ValidateModulePos(table.IsoPosition, table));
			floor.AddModule(table);

			GameModule chair = MakeModule(1, 1, 2, 2);
			Assert.Equal(eValidateTileId.eOccupied, floor.ValidateModulePos(chair.IsoPosition, chair));
			Assert.Equal(eValidateTileId.eOutOfFloor, floor.ValidateModulePos(new Vector2i(8, 1), chair));
			Assert.Equal(eValidateTileId.eValid, floor.ValidateModulePos(new Vector2i(2, 0), chair));

			// Moving the table away frees its place.
			table.IsoPosition = new Vector2i(6, 0);
			floor.AddModule(table);
			Assert.Equal(eValidateTileId.eValid, floor.ValidateModulePos(chair.IsoPosition, chair));
			Assert.False(floor.GetNavNode(0, 0).blocked);
			Assert.True(floor.GetNavNode(7, 1).blocked);
		}

		[Fact]
		public void UnreachableGoalLeadsToTheClosestNode()
		{
			Floor floor = MakeFloor();
			floor.AddModule(MakeModule(4, 0, 1, 3));

			LinkedList<NavMeshNode> path = floor.FindPath(new Vector2i(0, 1), new Vector2i(8, 1), null);

			Assert.Equal(new Vector2i(3, 1), path.Last.Value.isoPosition);
		}
	}
}
