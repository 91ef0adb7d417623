/*
 * Holds the "error" and "result" strings of a link-info reply and keeps the base Execute.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetLinkInfoResultEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("error")]
		public string error;

		[NetworkEventAttributeAlias("result")]
		public string result;
	}
}
