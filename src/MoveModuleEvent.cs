/*
 * Applies a module move. An "error" entry in the module dictionary is logged and asserted;
 * otherwise the module with the given id is refreshed from the dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	class MoveModuleEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("module")]
		public Dictionary<string, object> module;
		
		public MoveModuleEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			if(module.ContainsKey("error"))
			{
				Debug.LogError(module["error"]);
				Debug.Assert(false);
			}
			else
			{
				Module m = Game.instance.user.FindModuleById(module["id"] as string);
				m.UpdateFrom(module);
			}
			
			return base.Execute ();
		}
	}	
}
