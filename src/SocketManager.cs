/*
 * Wraps a WebSocketSharp connection so game code sees its events on the scheduler's update instead
 * of in socket callbacks. The callbacks only push status events and received messages onto
 * lock-guarded queues. SocketUpdate, registered at construction, drains status events first and
 * then messages. While doing so it moves the state from Connecting to Connected or to Disconnected
 * and fires the public events, and then it sends at most one queued string. Dispose unregisters
 * the update and closes a connected socket.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using WebSocketSharp;

namespace Bellanor {
	public class SocketManager : Disposable
	{
		public class SocketEvent : EventArgs
		{
			/// <summary>
			/// 1000 is the standard WebSocket normal-closure code.
			/// </summary>
			public static ushort	OK						= 1000;
			public SocketState		previousState			{ get; private set; }
			public ushort			code					{ get; private set; }


			public SocketEvent(SocketState previousState, ushort code)
			{
				this.previousState = previousState;
				this.code = code;
			}
		}

		public class SocketDisconnectedEvent : SocketEvent
		{
			/// <summary>
			/// 1001 is the standard WebSocket going-away code, also used here for a failed Connect.
			/// </summary>
			public static ushort	DISCONNECTED_SHUTDOWN	= 1001;


			public SocketDisconnectedEvent(SocketState previousState, ushort code)
				: base(previousState, code) { }
		}

		public class SocketConnectedEvent : SocketEvent
		{
			public SocketConnectedEvent(SocketState previousState, ushort code)
				: base(previousState, code) { }
		}

		public enum SocketState
		{
			Connecting,
			Connected,
			Disconnecting,
			Disconnected
		}


		public event EventHandler<SocketDisconnectedEvent>	OnDisconnected;
		public event EventHandler<SocketConnectedEvent>		OnConnected;
		public event EventHandler<MessageEventArgs>			OnMessage;


		private WebSocket						_socket;
		private string							_socketAddress;
		private string							_socketName;
		/// <summary>
		/// Written only by the public calls and the update; callbacks read it just for logging and
		/// for a close event's previous state.
		/// </summary>
		protected SocketState					_socketState		= SocketState.Disconnected;
		private Queue<string>					_sendedData			= new Queue<string>();
		private Queue<MessageEventArgs>			_receivedData		= new Queue<MessageEventArgs>();
		private object							_receivedDataLock	= new object();
		private Queue<EventArgs>				_socketStatusQueue	= new Queue<EventArgs>();
		private object							_socketStatusQueueLock = new object();



		public SocketState						socketState			{ get { return _socketState; } }
		public string							socketAddress		{ get { return _socketAddress; } }


		public SocketManager(string socketName, string socketAddress)
		{
			// Registered at construction, so the update runs before Connect too, doing nothing
			// while the queues are empty.
			Game.instance.gameScheduler.RegisterUpdate(SocketUpdate, Scheduler.Priority.ServerEvent);

			_socketAddress		= socketAddress;
			_socketName			= socketName;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (Game.instance != null)
					Game.instance.gameScheduler.UnregisterUpdate(SocketUpdate);

				// Disconnect acts only when Connected, so a socket still Connecting is not closed
				// here.
				if (_socket != null && _socketState != SocketState.Disconnected)
					Disconnect();
			}
			base.Dispose(disposing);
		}
		
		public void Connect()
		{
			// Ignored in any other state, so Connect never replaces a live or pending socket.
			if (_socketState == SocketState.Disconnected)
			{
				_socket = new WebSocket(_socketAddress, _socketName);
				_socket.onOpen += SocketOnOpen;
				_socket.onClose += SocketOnClose;
				_socket.onMessage += SocketOnMessage;
				_socket.onError += SocketOnError;

				try
				{
					// The state is set before Connect so the update, which takes an open socket only
					// while Connecting, sees it.
					_socketState = SocketState.Connecting;
					_socket.Connect();
				}
				catch (Exception e)
				{
					// A failed connect fires OnDisconnected at once with 1001 and leaves the state
					// Disconnected, so Connect can be retried.
					Disconnected(SocketDisconnectedEvent.DISCONNECTED_SHUTDOWN);
					Logger.Log(LogCategory.Net, "{0}: Connect() error: {1}", _socketName, e.Message);
				}
			}
		}

		public void Disconnect()
		{
			Logger.Log(LogCategory.Net, "{0}: Disconnect() previous state: {1}", _socketName, _socketState);
			if (_socket != null && _socketState == SocketState.Connected)
			{
				// The state reaches Disconnected only when the update handles the close callback's
				// event.
				_socketState		= SocketState.Disconnecting;
				_socket.Close();
			}
		}

		public virtual void Send(params object[] data)
		{
			if (data.Length > 0)
			{
				string stringData;

				if (data.Length == 1)
				{
					Debug.Assert(data[0] is string);
					stringData = data[0] as string;
				}
				else
					stringData = Json.Construct(data);

				// Strings are only queued here; they go out one per update once Connected, so data
				// queued earlier waits.
				_sendedData.Enqueue(stringData);
			}
		}

		private void EnqueueReceivedData(MessageEventArgs args)
		{
			lock (_receivedDataLock)
				_receivedData.Enqueue(args);
		}

		private bool DequeueServerReceivedData(ref MessageEventArgs args)
		{
			lock (_receivedDataLock)
			{
				// When the queue is empty it returns false with args null, so callers loop until
				// the queue is drained.
				if (_receivedData.Count > 0)
				{
					args = _receivedData.Dequeue();
					return true;
				}

				args = null;
				return false;
			}
		}

		private void EnqueueWebSocketStatus(EventArgs args)
		{
			lock (_socketStatusQueueLock)
				_socketStatusQueue.Enqueue(args);
		}

		private bool DequeueWebSocketStatus(ref EventArgs args)
		{
			lock (_socketStatusQueueLock)
			{
				if (_socketStatusQueue.Count > 0)
				{
					args = _socketStatusQueue.Dequeue();
					return true;
				}

				args = null;
				return false;
			}
		}

		/* UPDATE */
		private void SocketUpdate()
		{
			ProcessReceivedData();
			ProcessSendedEvent();
		}

		protected virtual void ProcessReceivedData()
		{
			EventArgs args = null;
			while (DequeueWebSocketStatus(ref args))
			{
				// A close is honored in any state, but an open only while Connecting, so a late
				// open after a failed connect is ignored. Only the event's type and close code are
				// used.
				if (args is SocketDisconnectedEvent)
					Disconnected((args as SocketDisconnectedEvent).code);
				else if (args is SocketConnectedEvent && _socketState == SocketState.Connecting)
					Connected();
			}

			MessageEventArgs messageArgs = null;
			// Status events run first, so messages queued alongside the open event fire in this
			// same update.
			while (DequeueServerReceivedData(ref messageArgs))
				if (_socketState == SocketState.Connected)
					Utils.Fire(OnMessage, this, messageArgs);
		}

		protected virtual void ProcessSendedEvent()
		{
			// One send per update: three queued strings take three updates.
			if (_sendedData.Count > 0 && _socket != null && _socketState == SocketState.Connected)
			{
				var data				= _sendedData.Dequeue();
				Logger.Log(LogCategory.Net, "{0}: ProcessSendedEvent() {1}", _socketName, data);
				_socket.Send(data);
			}
		}

		/* EVENTS */
		private void SocketOnOpen(object sender, EventArgs e)
		{
			Logger.Log(LogCategory.Net, "{0}: SocketOnOpen() previous state: {1}", _socketName, _socketState);
			EnqueueWebSocketStatus(new SocketConnectedEvent(SocketState.Connecting, SocketEvent.OK));
		}

		private void SocketOnClose(object sender, CloseEventArgs e)
		{
			Logger.Log(LogCategory.Net, "{0}: SocketOnClose() previous state: {1}", _socketName, _socketState);
			EnqueueWebSocketStatus(new SocketDisconnectedEvent(_socketState, e.Code));
		}

		private void SocketOnMessage(object sender, MessageEventArgs e)
		{
			// Messages handled outside the Connected state are dropped on the update.
			EnqueueReceivedData(e);
		}

		private void SocketOnError(object sender, WebSocketSharp.ErrorEventArgs e)
		{
			// Errors are only logged; they change no state and fire no event.
			Logger.Log(LogCategory.Net, "{0}: SocketOnError() previous state: {1}, error: {2}", _socketName, _socketState, e.Message);
		}

		private void Connected()
		{
			// Listeners run while the state is still Connecting, which the event also carries as
			// previousState.
			Utils.Fire(OnConnected, this, new SocketConnectedEvent(_socketState, SocketEvent.OK));
			_socketState = SocketState.Connected;
		}

		private void Disconnected(ushort code)
		{
			// The socket is dropped before listeners run, and the state is not yet Disconnected,
			// so a Connect call from a handler is ignored.
			_socket = null;
			Utils.Fire(OnDisconnected, this, new SocketDisconnectedEvent(_socketState, code));
			_socketState = SocketState.Disconnected;
		}

	}
}
