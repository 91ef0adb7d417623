using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// The reply to Authorize. Execute only records the server version and pauses the receive
	/// path (ServerProcessMessage false: later pushes wait until StatePlay turns it back on, when
	/// the user and the static data exist). StateLogin then loads the static data for
	/// serverVersion, calls BeginAsyncLoading and Update each frame until done: the player's data
	/// goes into Game.instance.user a few keys a frame, then the city, the secret key and the chat.
	/// Payload: {"version", "user":{...}, "city":{...}|null, "key", "notifications":[...],
	/// "allowCheats"}.
	/// </summary>
	[NetworkEventMetaData]
	public class SignInEvent : NetworkEvent
	{
		/// <summary>
		/// How many top-level user keys are applied per Update.
		/// </summary>
		const int USER_KEYS_PER_FRAME = 8;

		[NetworkEventAttributeAlias("version")]
		public string serverVersion;

		[NetworkEventAttributeAlias("user")]
		public Dictionary<string, object> user;

		[NetworkEventAttributeAlias("city")]
		public Dictionary<string, object> city;

		[NetworkEventAttributeAlias("key")]
		public string secretKey;

		[NetworkEventAttributeAlias("notifications")]
		public List<object> notifications;

		[NetworkEventAttributeAlias("allowCheats")]
		public bool allowCheats;

		enum Step
		{
			NotStarted,
			User,
			City,
			Chat,
			Done
		}

		Step _step = Step.NotStarted;
		List<string> _userKeys;
		int _userKeyIndex;

		public SignInEvent()
		{
		}

		public bool done { get { return _step == Step.Done; } }

		public override NetworkEventExecuteResult Execute()
		{
			Game.instance.ServerVersion = serverVersion;
			Game.instance.ServerProcessMessage = false;
			return NetworkEventExecuteResult.Stop;
		}

		public void BeginAsyncLoading()
		{
			Debug.Assert(Game.instance.user != null, "SignInEvent: no user to load into");
			_userKeys = user != null ? new List<string>(user.Keys) : new List<string>();
			_userKeyIndex = 0;
			_step = Step.User;
		}

		public void Update()
		{
			switch (_step)
			{
				case Step.User:
					UpdateUser();
					break;
				case Step.City:
					UpdateCity();
					_step = Step.Chat;
					break;
				case Step.Chat:
					UpdateChat();
					Game.instance.trySoftReconnect = false;
					_step = Step.Done;
					break;
			}
		}

		void UpdateUser()
		{
			User target = Game.instance.user;
			var part = new Dictionary<string, object>();
			for (int n = 0; n < USER_KEYS_PER_FRAME && _userKeyIndex < _userKeys.Count; ++n, ++_userKeyIndex)
			{
				string key = _userKeys[_userKeyIndex];
				part[key] = user[key];
			}

			if (part.Count > 0)
				target.UpdateFrom(part);

			if (_userKeyIndex >= _userKeys.Count)
			{
				target.SecretKey = secretKey;
				_step = Step.City;
			}
		}

		void UpdateCity()
		{
			var newCity = new City();
			if (city != null)
			{
				newCity.UpdateFrom(city);
				newCity.initNotifications = notifications;
			}
			Game.instance.user.City = newCity;
		}

		void UpdateChat()
		{
			if (Game.instance.chat != null)
				Game.instance.chat.Dispose();

			Game.instance.chat = new Chat();
			Game.instance.chat.Connect();

			if (allowCheats)
				Game.instance.allowCheats = true;
		}
	}
}
