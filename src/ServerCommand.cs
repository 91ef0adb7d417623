/*
 * Sends one server message at a time and waits for its acknowledgement. Send keeps the ack id from
 * Game.ServerSend and listens for acknowledgements. OnServerResponse accepts only the matching id,
 * stops listening and exposes respondEvents just while onServerResponseEvent runs.
 * GetResponseEvent is therefore meant to be called from inside that handler.
 */
using System;
using System.Collections.Generic;

// Event acknowledge from the server events

namespace Bellanor
{
	public class ServerCommand
	{
		public event Action onServerResponseEvent;
		/// <summary>
		/// Stays -1 until the first send.
		/// </summary>
		protected int _ackId = -1;
		private bool _isInCall = false;

		public bool isInCall 
		{ 
			get {
				return _isInCall;
			}
		}

		public List<INetworkEvent> respondEvents { get; private set; }

		/// <summary>
		/// When set, Send goes out even while a call is pending; the pending call's reply is then
		/// ignored and only the newest one is reported.
		/// </summary>
		public bool ignorePrevCall { get; set; }

		public ServerCommand ()
		{
		}

		// Returns ackId. -1 returns if failed
		public int Send(params object[] data)
		{
			if (!_isInCall || ignorePrevCall)
			{
				// The old listener is removed before a new one is added, so exactly one listens.
				// The earlier call's id is overwritten and its reply no longer matches.
				if (_isInCall)
					Game.instance.onWebSocketAcknowledged -= OnServerResponse;

				_isInCall = true;
				_ackId = Game.instance.ServerSend(data);
				Game.instance.onWebSocketAcknowledged += OnServerResponse;
				return _ackId;
			}
			return -1;
		}

		private void OnServerResponse(int ackId, List<INetworkEvent> respondEvents)
		{
			// Acknowledgements for other ids are ignored and leave the call pending.
			if (_ackId == ackId)
			{
				_isInCall = false;

				Game.instance.onWebSocketAcknowledged -= OnServerResponse;

				this.respondEvents = respondEvents;

				Utils.Fire(onServerResponseEvent);

				// Cleared after the handlers return, so the events are readable only during them.
				this.respondEvents = null;
			}
		}

		/// <summary>
		/// Drops the response listeners and forgets a pending call, so its reply reaches no one
		/// and the command can be sent again.
		/// </summary>
		public void ClearCallbacks()
		{
			onServerResponseEvent = null;

			if (_isInCall)
			{
				_isInCall = false;
				if (Game.instance != null)
					Game.instance.onWebSocketAcknowledged -= OnServerResponse;
			}
		}

		public T GetResponseEvent<T>() where T : NetworkEvent
		{
			// Returns the first event of type T in the server's order, or null when none matches.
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
