/*
 * Adds a newly installed module. It refreshes the resource named in the event if one is present,
 * then builds a Module from the module dictionary and copies tryPlace onto it. Finally it appends
 * the module to the user's modules and logs a purchase analytics event.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	class InstallModuleEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("module")]
		public Dictionary<string, object> module;
		[NetworkEventAttributeAlias("resource")]
		public Dictionary<string, object> resource;
		[NetworkEventAttributeAlias("tryPlace")]
		public bool tryPlace;
		
		public InstallModuleEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			if(resource != null)
				Game.instance.user.FindResourceByUid(resource["uid"] as string).UpdateFrom(resource);
			Module m = new Module();
			m.UpdateFrom(module);
			m.tryPlace = tryPlace;
			Game.instance.user.Modules.Add(m);

			Analytics.LogEvent(string.Format("{0}:{1}:{2}", "Module:Purchase", m.speciality.speciality.ToString(), m.Family));

			return base.Execute ();
		}
	}	
}
