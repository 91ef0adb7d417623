using System.Collections.Generic;

namespace Bellanor
{
	public static class CollectionUtils
	{
		/// <summary>
		/// True when the collection exists and holds something.
		/// </summary>
		public static bool NotEmpty<T>(ICollection<T> collection)
		{
			return collection != null && collection.Count > 0;
		}
	}
}
