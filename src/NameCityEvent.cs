/*
 * Handles a city-naming reply. A message of exactly "success" sets the city name, and any other
 * message shows the name-taken error; Stop is returned in both cases.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class NameCityEvent : NetworkEvent
	{
		public bool isSuccess { get { return message == "success"; } }
		
		[NetworkEventAttributeAlias("message")]
		public string message;
		[NetworkEventAttributeAlias("name")]
		public string name;
		
		public NameCityEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			if(isSuccess)
			{
				Game.instance.user.City.name.Set(name);
			}
			else
			{
				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("city_name_already_taken", true), InfoPanel.MessageType.Error);
			}
			return NetworkEventExecuteResult.Stop;
		}
	}	
}
