// Event to update the local city information

namespace Bellanor
{
	[NetworkEventMetaData]
	public class UpdateCityEvent : NetworkEvent
	{
		public UpdateCityEvent()
		{
		}

		public override NetworkEventExecuteResult Execute() 
		{
			// Without a "name" key, only the city data is applied, with no join or leave handling.
			if (data.ContainsKey("name"))
			{
				// A null or non-string name means the player has left the city.
				string cityName = data["name"] as string;
				if (cityName == null)
				{
					// City left
					TutorialData tutorialData = Game.instance.data.tutorials["name_city"];
					// The name_city tutorial flag is cleared and its trigger is added again when
					// the tutorial view exists, so the player is prompted to name a city.
					Game.instance.user.Tutorials.UnsetFlag(tutorialData.index);
					ViewTutorial viewTutorial = Game.instance.views.GetLayoutView<ViewTutorial>();
					if (viewTutorial != null)
					{
						name_city tutorial = new name_city();
						tutorial.data = tutorialData;
						tutorial.name = "TutorialNameCity";
						viewTutorial.AddTutorialTrigger(tutorial);
					}

					// The join cooldown is set from the constants both on leaving and when
					// switching from one named city to another.
					Game.instance.user.canJoinCityLocalAt.Set(Game.instance.data.constants.cityJoinCooldown);
				}
				else if (cityName != (string)Game.instance.user.City.name)
				{
					// New city joined
					if (!string.IsNullOrEmpty(Game.instance.user.City.name.value))
					{
						// Joined or Switched
						Game.instance.user.canJoinCityLocalAt.Set(Game.instance.data.constants.cityJoinCooldown);
					}
					// Runs for any new city name, including a first join.
					Game.instance.chat.Connect();

					ViewNavigation viewNavigation = Game.instance.views.GetLayoutView<ViewNavigation>();
					if (viewNavigation != null && viewNavigation.notificationsControl != null)
					{
						viewNavigation.notificationsControl.Register();
					}
				}
			}

			// Applied after the comparison above, which needs the previous name.
			Game.instance.user.City.UpdateFrom (data);

			return base.Execute();
		}
	}
}
