/*
 * Mirrors the user's settings from server keys: display toggles, notification flags, push flags
 * and volumes. SetSetting writes a value by server key through reflection and always sends
 * SaveSetting. GetSetting reads only the push flags, and AddToken and RemoveToken send push-token
 * commands.
 */
namespace Bellanor
{
	[NetworkObjectMetaData]
	public class Settings : NetworkObject
    {
		#region Constants
		/// <summary>
		/// Server keys for the push flags. Each serves as both a field alias and a GetSetting case,
		/// so renaming one changes both at once.
		/// </summary>
		public const string CRAFT_PUSH_NOTIFICATIONS_NAME = "craft_push_notifications";
		public const string QUEST_PUSH_NOTIFICATIONS_NAME = "quest_push_notifications";
		public const string TRADE_PUSH_NOTIFICATIONS_NAME = "trade_push_notifications";
		public const string MODULE_UPGRADE_PUSH_NOTIFICATIONS_NAME = "module_upgrade_push_notifications";
		public const string PVP_PUSH_NOTIFICATIONS_NAME = "pvp_push_notifications";
		public const string DAILY_PUSH_NOTIFICATIONS_NAME = "daily_push_notifications";
		#endregion
		
		#region NetworkObjectAttributes
		[NetworkObjectAttributeAlias("hide_uncraftable")]
		public bool hideUncraftable;

		[NetworkObjectAttributeAlias("multicraft")]
		public bool multicraft;

		[NetworkObjectAttributeAlias("auto_quest_select")]
		public bool auto_quest_select;

		[NetworkObjectAttributeAlias("city_notifications")]
		public bool cityNotifications;

		[NetworkObjectAttributeAlias("world_notifications")]
		public bool worldNotifications;

		[NetworkObjectAttributeAlias("notif_notifications")]
		public bool notifNotifications;

		[NetworkObjectAttributeAlias("refill_energy_prompt")]
		public bool refillEnergyPrompt;

		[NetworkObjectAttributeAlias(CRAFT_PUSH_NOTIFICATIONS_NAME)]
		public bool craftPushNotifications;

		[NetworkObjectAttributeAlias(QUEST_PUSH_NOTIFICATIONS_NAME)]
		public bool questPushNotifications;

		[NetworkObjectAttributeAlias(TRADE_PUSH_NOTIFICATIONS_NAME)]
		public bool tradePushNotifications;

		[NetworkObjectAttributeAlias(MODULE_UPGRADE_PUSH_NOTIFICATIONS_NAME)]
		public bool moduleUpgradePushNotifications;
		
		[NetworkObjectAttributeAlias(PVP_PUSH_NOTIFICATIONS_NAME)]
		public bool pvpPushNotifications;

		[NetworkObjectAttributeAlias(DAILY_PUSH_NOTIFICATIONS_NAME)]
		public bool dailyPushNotifications;

		[NetworkObjectAttributeAlias("music_volume")]
		public Field<float> musicVolume;
		
		[NetworkObjectAttributeAlias("sound_volume")]
		public Field<float> soundVolume;

		[NetworkObjectAttributeAlias("gpdr_accepted")]
		public bool gpdrAccepted;
		#endregion

		#region Convenience
		/// <summary>
		/// name is the server key, not the C# field name: memberInfos maps it to a member, whose
		/// name then finds the public field. Field wrappers take the value through TrySetValue, and
		/// plain fields through SetValue, which throws if T does not fit. Example:
		/// SetSetting("music_volume", 0.5f) calls TrySetValue on musicVolume and sends
		/// "music_volume" with 0.5.
		/// </summary>
		public void SetSetting<T>(string name, T value)
		{
			NetworkObjectMetaData metaData = GetMetaData();
			System.Reflection.MemberInfo memberInfo;
			if(metaData.memberInfos.TryGetValue(name, out memberInfo))
			{
				var property = this.GetType().GetField(memberInfo.Name);
				if(property != null)
				{
					if(typeof(Field).IsAssignableFrom(property.FieldType))
					{
						(property.GetValue(this) as Field).TrySetValue(value);
					}
					else
					{
						property.SetValue(this, value);
					}
				}
			}

			// Sent even when no local field matched, so an unknown key still reaches the server.
			Game.instance.ServerSend("command", "SaveSetting", "name", name, "value", value);
		}

		/// <summary>
		/// Each token command goes through its own ServerCommand.
		/// </summary>
		private ServerCommand _command = new ServerCommand();
		private ServerCommand _removeCommand = new ServerCommand();
			
		public void AddToken(string platform, string id)
		{
			// The arguments alternate key then value.
			_command.Send("command", "AddPushToken", "platform", platform,"value", id);
		}
		
		public void RemoveToken(string platform, string id)
		{
			_removeCommand.Send("command", "RemovePushToken", "platform", platform, "value", id);
		}

		/// <summary>
		/// Only the six push keys are handled. Any other name, including keys such as "multicraft",
		/// returns false.
		/// </summary>
		public bool GetSetting(string name)
		{
			switch(name)
			{
				case CRAFT_PUSH_NOTIFICATIONS_NAME:
					return craftPushNotifications;
				case QUEST_PUSH_NOTIFICATIONS_NAME:
					return questPushNotifications;
				case TRADE_PUSH_NOTIFICATIONS_NAME:
					return tradePushNotifications;
				case MODULE_UPGRADE_PUSH_NOTIFICATIONS_NAME:
					return moduleUpgradePushNotifications;
				case PVP_PUSH_NOTIFICATIONS_NAME:
					return pvpPushNotifications;
				case DAILY_PUSH_NOTIFICATIONS_NAME:
					return dailyPushNotifications;
				default:
					return false;
			}
		}
		#endregion
	}
}
