/*
 * Handles the reply to a name change. Any message other than "success" pushes the
 * invalid-character error, and Execute always returns Stop instead of the base result.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class PlayerNameEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("message")]
		public string message;
		
		[NetworkEventAttributeAlias("name")]
		public string name;

		#region Convenience
		public bool isSuccess
		{
			get
			{
				// An exact, case-sensitive match; a null message counts as failure.
				return message == "success";
			}
		}
		#endregion

		public override NetworkEventExecuteResult Execute()
		{
			if(!isSuccess)
			{
				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("name_contains_invalid_character"), InfoPanel.MessageType.Error);
			}

			return NetworkEventExecuteResult.Stop;
		}
	}
}
