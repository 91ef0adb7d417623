/*
 * A saved team with its index and its member list kept as one string; LogData writes the members
 * to the Unity log.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkObjectMetaData]
	public class Team : NetworkObject
    {
		#region NetworkObjectAttributes
		[NetworkObjectAttributeAlias("members")]
		public string Members;

		[NetworkObjectAttributeAlias("index")]
		public long Index;
		#endregion

		#region Convenience
		public void LogData()
		{
			Debug.Log("members:" + Members);
		}
		#endregion
	}
}
