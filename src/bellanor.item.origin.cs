/*
 * Pairs an origin kind with an optional starter package reference; both are set in the
 * constructor, and the package stays null unless one is passed, whatever the origin.
 */
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// This type is used whenever an item is created, we use this to denote some kind of origin or how to find it
	/// Using somthing like Package implies that package data passed via package also needs to be set to retrieve the data
	/// from the later stage
	/// </summary>
	public class ItemOriginData
	{
		public enum Origin
		{
			Default = 0,
			Package = 1
		}

		public Origin origin;
		public StarterPackageData package;

		public ItemOriginData(Origin origin, StarterPackageData package = null)
		{
			this.origin = origin;
			this.package = package;
		}
	}
}
