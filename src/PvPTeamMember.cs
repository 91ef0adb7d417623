/*
 * A team slot with an index and a hero uid. The hero Customer is looked up lazily from the user
 * and cached until uid changes. Init must run first so a uid change clears the cache, and Shutdown
 * removes that handler.
 */
using System;
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkObjectMetaData]
	public class PvPTeamMember : NetworkObject, IComparable
	{
		[NetworkObjectAttributeAlias("index")]
		public long index;

		[NetworkObjectAttributeAlias("uid")]
		public Field<string> uid;
        
		#region Convenience
		private Customer _hero;

		public void Init()
		{
			uid.onChange += OnChange;
		}

		public void Shutdown()
		{
			uid.onChange -= OnChange;
		}

		private void OnChange(object sender, CallbackArg e)
		{
			_hero = null;
		}

		public Customer hero
		{
			get
			{
				// A null or empty uid yields null, and nothing is cached in that case.
				if(_hero == null && !string.IsNullOrEmpty(uid))
					_hero = Game.instance.user.FindCustomerByUid(uid);
				
				return _hero;
			}
		}

		public int CompareTo(object obj)
		{
			// Compares against a raw dictionary, not another member. obj must be a Dictionary
			// whose "index" is a boxed long, or this throws.
			Dictionary<string, object> dict = obj as Dictionary<string, object>;
			return index.CompareTo((long)dict["index"]);	
		}
		#endregion
	}
}
