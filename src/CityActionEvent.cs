/*
 * Turns a server "msg" code for a city action into a localized error in the info panel. The three
 * join-error codes first clear a placeholder city name.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class CityActionEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("msg")]
		public string msg;

		/// <summary>
		/// Execute compares msg against these codes. They are static but not readonly, so
		/// reassigning one changes what Execute matches. CITY_INVITE_SUCCESS is never compared, so
		/// a success code, like any unknown code, pushes no message.
		/// </summary>
		public static string CITY_ERROR_FULL = "city_full";
		public static string CITY_ERROR_NO_LONGER_EXISTS = "city_no_longer_exists";
		public static string CITY_ERROR_UNKNOWN = "city_unknown_error";
		public static string CITY_INVITE_SUCCESS = "city_invite_success";
		public static string CITY_INVITE_INVALID_USER = "city_invite_invalid_user";
		public static string CITY_INVITE_OWN_MEMBER = "city_invite_own_member";
		public static string CITY_INVITE_INVALID_OR_EXPIRED = "city_invite_invalid_or_expired";

		public override NetworkEventExecuteResult Execute()
		{
			if(msg == CITY_ERROR_FULL)
			{
				// A city name that equals a single space is reset to null before the error shows.
				// Any other name is left as is.
				if(Game.instance.user.City.name == " ")
				{
					Game.instance.user.City.name.Set(null);
				}

				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("error_city_join_full"), InfoPanel.MessageType.Error);
			}
			else if(msg == CITY_ERROR_NO_LONGER_EXISTS)
			{
				if(Game.instance.user.City.name == " ")
				{
					Game.instance.user.City.name.Set(null);
				}

				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("error_city_no_longer_exists"), InfoPanel.MessageType.Error);
			}
			else if(msg == CITY_ERROR_UNKNOWN)
			{
				if(Game.instance.user.City.name == " ")
				{
					Game.instance.user.City.name.Set(null);
				}

				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("error_city_unknown"), InfoPanel.MessageType.Error);
			}
			else if(msg == CITY_INVITE_INVALID_USER)
			{
				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("error_city_invite_invalid"), InfoPanel.MessageType.Error);
			}
			else if(msg == CITY_INVITE_OWN_MEMBER)
			{
				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("error_city_invite_already_in_city"), InfoPanel.MessageType.Error);
			}
			else if(msg == CITY_INVITE_INVALID_OR_EXPIRED)
			{
				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("error_city_invite_invalid_or_expired"), InfoPanel.MessageType.Error);
			}
			// Every branch, including no match, ends with the base result.
			return base.Execute();
		}

	}
}
