using Bellanor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The game's own scripts run on the engine stand-in as Unity runs them (issue 2's first test).
	/// </summary>
	public class BuildTests
	{
		[Fact]
		public void PoolParksReleasedObjectsUnderItsRootAndHandsThemBack()
		{
			EngineLoop.Reset();
			Pool pool = new GameObject("Pool").AddComponent<Pool>();
			EngineLoop.Frame();
			Assert.False(pool.gameObject.activeSelf);

			GameObject item = new GameObject("Item");
			pool.Release("item", item);
			Assert.Same(pool.poolRoot, item.transform.parent);
			Assert.False(item.activeInHierarchy);

			Assert.Same(item, pool.Acquire("item"));
			Assert.Null(pool.Acquire("item"));
			EngineLoop.Reset();
		}
	}
}
