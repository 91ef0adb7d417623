/*
 * Carries the error and result strings of an account-link reply and overrides no NetworkEvent
 * behaviour.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class LinkAccountResultEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("error")]
		public string error;
		[NetworkEventAttributeAlias("result")]
		public string result;
		
		public LinkAccountResultEvent()
		{
		}
	}	
}
