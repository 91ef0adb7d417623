/*
 * Carries a sign-in failure reason and an estimateTime value; the class has no Execute override.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class SignInErrorEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("reason")]
		public string reason;
		[NetworkEventAttributeAlias("estimateTime")]
		public long estimateTime;
		
		public SignInErrorEvent()
		{
		}
	}
}
