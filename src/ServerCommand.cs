using System;
using System.Collections.Generic;

// Event acknowledge from the server events

namespace Bellanor
{
	public class ServerCommand
	{
		public event Action onServerResponseEvent;
		protected int _ackId = -1;
		private bool _isInCall = false;

		public bool isInCall 
		{ 
			get {
				return _isInCall;
			}
		}

		public List<INetworkEvent> respondEvents { get; private set; }

		public ServerCommand ()
		{
		}

		// Returns ackId. -1 returns if failed
		public int Send(params object[] data)
		{
			if (!_isInCall)
			{
				_isInCall = true;
				_ackId = Game.instance.ServerSend(data);
				Game.instance.onWebSocketAcknowledged += OnServerResponse;
				return _ackId;
			}
			return -1;
		}

		private void OnServerResponse(int ackId, List<INetworkEvent> respondEvents)
		{
			if (_ackId == ackId)
			{
				_isInCall = false;

				Game.instance.onWebSocketAcknowledged -= OnServerResponse;

				this.respondEvents = respondEvents;

				Utils.Fire(onServerResponseEvent);

				this.respondEvents = null;
			}
		}

		public T GetResponseEvent<T>() where T : NetworkEvent
		{
			foreach (INetworkEvent respondEvent in respondEvents) 
			{
				T eventOfT = respondEvent as T;
				if (eventOfT != null)
				{
					return eventOfT;
				}
			}

			return null;
		}
	}
}
