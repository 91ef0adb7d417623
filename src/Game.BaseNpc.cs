/*
 * Network data shapes: BaseNpc holds uid, experience and level, with the next level's experience
 * left to subclasses, and Bin holds a quantity, begin, end and a local next time.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Bellanor {
	[NetworkObjectMetaData]
	public abstract class BaseNpc : NetworkObject {
		[NetworkObjectAttributeAlias("uid")]
		public Field<string> Uid;

		[NetworkObjectAttributeAlias("xp")]
		public Field<long> Xp;
		[NetworkObjectAttributeAlias("level")]
		public Field<long> Level;

		abstract public long nextLevelXp { get; }
	}

	[NetworkObjectMetaData]
	public class Bin : NetworkObject, IComparable {
		[NetworkObjectAttributeAlias("id")]
		public string Id;
		[NetworkObjectAttributeAlias("quantity")]
		public Field<long> Quantity;
		[NetworkObjectAttributeAlias("begin")]
		public Field<long> Begin;
		[NetworkObjectAttributeAlias("end")]
		public Field<long> End;

		[NetworkObjectAttributeAlias("secondsNextIn")]
		public FieldTime LocalNextAt;

		/// <summary>
		/// obj must be a Dictionary&lt;string, object&gt; with an "id" entry, not another Bin, and
		/// Id is compared with that entry.
		/// </summary>
		public int CompareTo(object obj) {
			Dictionary<string, object> dic = obj as Dictionary<string, object>;
			return Id.CompareTo(dic["id"]);
		}
	}
}
