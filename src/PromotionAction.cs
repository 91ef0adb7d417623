/*
 * One promotion action with a numeric id and a data string, plus an Action enum that numbers
 * opening a webpage 0 and opening a menu 1.
 */
namespace Bellanor
{
	[NetworkObjectMetaData]
	public class PromotionAction : NetworkObject
    {
		#region Enums
		public enum Action
		{
			OpenWebpage = 0,
			OpenMenu = 1
		}
		#endregion

		#region NetworkObjectAttributes
		[NetworkObjectAttributeAlias("id")]
		public long id;

		[NetworkObjectAttributeAlias("data")]
		public string data;
		#endregion
	}
}
