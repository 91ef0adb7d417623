/*
 * Keeps client-side chat state: three bounded queues of broadcasts (world, city, notifications),
 * per-channel population counts and listener actions for the UI. The constructor subscribes to the
 * server's chat and channel events, so Game.instance must exist, and Dispose unsubscribes them.
 * Incoming chat events and locally created notifications both pass through EnqueueBroadcast.
 * Connect and SendMessage send commands out through Game.ServerSend.
 */
using System;
using System.Collections.Generic;

namespace Bellanor {
	public class Chat : Disposable {
		public enum Target {
			World = 0,
			City = 1,
			Notification = 2,
		}

		[NetworkObjectMetaData]
		public class Broadcast : NetworkObject {
			[NetworkObjectAttributeAlias("time")]
			public long time;
			[NetworkObjectAttributeAlias("type")]
			public long targetType;
			[NetworkObjectAttributeAlias("id")]
			public string senderId;
			[NetworkObjectAttributeAlias("name")]
			public string senderName;
			[NetworkObjectAttributeAlias("city")]
			public string cityId;
			[NetworkObjectAttributeAlias("text")]
			public string text;
			[NetworkObjectAttributeAlias("level")]
			public long level;
			public object data;
		}

		/// <summary>
		/// Caps per queue. When one is full, the oldest entries are dropped before the new one is
		/// added, so the 76th world message pushes out the first.
		/// </summary>
		const int MAX_WORLD_BROADCAST = 75;
		const int MAX_CITY_BROADCAST = 75;
		const int MAX_NOTIFICATIONS = 50;

		Queue<Broadcast> worldBroadcasts = new Queue<Broadcast>();
		Queue<Broadcast> cityBroadcasts = new Queue<Broadcast>();
		Queue<Broadcast> notifications = new Queue<Broadcast>();

		public Dictionary<string, int> reportedPlayers = new Dictionary<string, int>();

		public Dictionary<string, int> invitedPlayers = new Dictionary<string, int>();

		bool _connected = false;
		public bool isConnected { get { return _connected; } }

		/// <summary>
		/// Filled by channel events. A key here marks that channel as active for passing broadcasts
		/// to onBroadcast.
		/// </summary>
		public Dictionary<long, long> channelPopulations = new Dictionary<long, long>();

		public System.Action<Broadcast> onBroadcast;
		public System.Action<long, long> onChannelPopulationChanged;


		public Chat() {
			Game.instance.serverEventDispatcher.AddListener<ChatEvent>(OnMessage, NetworkEventDispatcher.Priority.Normal);
			Game.instance.serverEventDispatcher.AddListener<ChatChannelEvent>(OnChannel, NetworkEventDispatcher.Priority.Normal);
		}

		void EnqueueBroadcast(Broadcast b) {
			// A targetType outside the three values matches no case and is not stored. It can
			// still reach onBroadcast if channelPopulations holds that number.
			switch ((Target)b.targetType) {
				case Target.World:
					while (worldBroadcasts.Count >= MAX_WORLD_BROADCAST) {
						DequeueBroadcast(Target.World);
					}
					worldBroadcasts.Enqueue(b);

					break;
				case Target.City:
					while (cityBroadcasts.Count >= MAX_CITY_BROADCAST) {
						DequeueBroadcast(Target.City);
					}
					cityBroadcasts.Enqueue(b);

					break;
				case Target.Notification:
					while (notifications.Count >= MAX_NOTIFICATIONS) {
						DequeueBroadcast(Target.Notification);
					}
					notifications.Enqueue(b);
					break;
			}


			// message should only be passed to UI if this channel is active
			if (channelPopulations.ContainsKey(b.targetType) || b.targetType == (long)Target.Notification) {
				// World and city broadcasts are queued even when their channel has no population
				// entry, but only then passed on; notifications always pass.
				Bellanor.Utils.Fire(onBroadcast, b);
			}
		}

		Broadcast DequeueBroadcast(Target t) {
			switch (t) {
				case Target.World:
					return worldBroadcasts.Count > 0 ? worldBroadcasts.Dequeue() : null;
				case Target.City:
					return cityBroadcasts.Count > 0 ? cityBroadcasts.Dequeue() : null;
				case Target.Notification:
					return notifications.Count > 0 ? notifications.Dequeue() : null;
				default:
					return null;
			}
		}

		/// <summary>
		/// Returns the live queue, oldest first, so callers see later changes, and anything they
		/// dequeue is gone from the history.
		/// </summary>
		public Queue<Broadcast> GetBroadcasts(Target t) {
			switch (t) {
				case Target.World:
					return worldBroadcasts;
				case Target.City:
					return cityBroadcasts;
				case Target.Notification:
					return notifications;
				default:
					return null;
			}
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if (Game.instance != null) {
				Game.instance.serverEventDispatcher.RemoveListener<ChatEvent>(OnMessage);
				Game.instance.serverEventDispatcher.RemoveListener<ChatChannelEvent>(OnChannel);
			}
		}

		public void Connect() {
			// A repeated Connect clears the old populations, so broadcasts are held back from the
			// UI until the server reports each channel again.
			if (_connected) {
				channelPopulations.Clear();
			}

			// Set before the send, so SendMessage works right after this call whatever the server
			// answers.
			_connected = true;
			Game.instance.ServerSend(
				"command", "ChatConnect",
				"lang", Game.instance.currentLanguage,
				"key", Game.instance.user.SecretKey,
				"uid", Game.instance.user.Id
			);
		}

		public void SendMessage(string message, Target target, string targetId = null) {
			// Messages sent before Connect are dropped without notice.
			if (_connected) {
				Game.instance.ServerSend("command", "ChatMessage", "text", message, "targetType", (int)target, "targetId", targetId);
			}
		}

		public void SendNotification(CityNotification cn) {
			Broadcast b = new Broadcast();
			b.targetType = (long)Target.Notification;
			// A notification carries its CityNotification in data and leaves the wire fields
			// unset.
			b.data = cn;
			EnqueueBroadcast(b);
		}

		void OnMessage(object sender, NetworkEventDispatcher.EventArgs e) {
			Broadcast b = new Broadcast();
			ChatEvent evt = e.evt as ChatEvent;
			// Fills a fresh Broadcast from the event data through the alias keys declared on its
			// fields.
			b.UpdateFrom(evt.data);

			EnqueueBroadcast(b);
		}

		void OnChannel(object sender, NetworkEventDispatcher.EventArgs e) {
			ChatChannelEvent evt = e.evt as ChatChannelEvent;
			// The count is stored in either case, and onChannelPopulationChanged fires on every
			// event, even when the value is unchanged.
			if (!channelPopulations.ContainsKey(evt.type) || channelPopulations[evt.type] != evt.pop) {
				channelPopulations[evt.type] = evt.pop;
			}

			Bellanor.Utils.Fire(onChannelPopulationChanged, evt.type, evt.pop);
		}
	}
}
