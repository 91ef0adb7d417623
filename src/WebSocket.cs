using System;

namespace Bellanor
{
	/// <summary>
	/// A named client socket over websocket-sharp. It passes on the library's own event arguments:
	/// onOpen (EventArgs), onClose (CloseEventArgs.Code), onMessage (MessageEventArgs.Data) and
	/// onError (ErrorEventArgs.Message). The library raises them on its own threads, so listeners
	/// must queue what they receive (Game and SocketManager do). One instance makes one connection:
	/// after Close a new WebSocket is needed.
	/// </summary>
	public class WebSocket
	{
		WebSocketSharp.WebSocket _socket;
		string _url;
		string _name;

		public event EventHandler onOpen;
		public event EventHandler<WebSocketSharp.CloseEventArgs> onClose;
		public event EventHandler<WebSocketSharp.MessageEventArgs> onMessage;
		public event EventHandler<WebSocketSharp.ErrorEventArgs> onError;

		public WebSocket(string url, string name)
		{
			_url = url;
			_name = name;
		}

		public string name { get { return _name; } }
		public string url { get { return _url; } }

		/// <summary>
		/// Returns at once; the outcome comes as onOpen, or onError and onClose. A malformed url
		/// throws here (the callers catch it and report a disconnect).
		/// </summary>
		public virtual void Connect()
		{
			if (_socket != null)
				throw new InvalidOperationException(string.Format("{0}: already connected or connecting", _name));

			_socket = new WebSocketSharp.WebSocket(_url);
			_socket.Log.Output = Log;
			_socket.Log.Level = WebSocketSharp.LogLevel.Warn;
			_socket.OnOpen += SocketOnOpen;
			_socket.OnClose += SocketOnClose;
			_socket.OnMessage += SocketOnMessage;
			_socket.OnError += SocketOnError;

			// The library's ConnectAsync relies on delegate BeginInvoke, which .NET does not
			// support; its blocking Connect runs on a pool thread instead.
			var socket = _socket;
			System.Threading.Tasks.Task.Run(() =>
			{
				try
				{
					socket.Connect();
				}
				catch (Exception e)
				{
					Logger.Log(LogCategory.Net, "{0}: connect failed: {1}", _name, e.Message);
				}
			});
		}

		public virtual void Close()
		{
			if (_socket != null)
				_socket.Close();
		}

		/// <summary>
		/// Closes with a status code (1000, or an application code 4000-4999).
		/// </summary>
		public virtual void Close(ushort code)
		{
			if (_socket != null)
				_socket.Close(code);
		}

		/// <summary>
		/// Sends a text frame; while not open the library reports an error instead.
		/// </summary>
		public virtual void Send(string data)
		{
			if (_socket == null)
			{
				Logger.Log(LogCategory.Net, "{0}: Send before Connect dropped", _name);
				return;
			}
			_socket.Send(data);
		}

		void Log(WebSocketSharp.LogData data, string path)
		{
			Logger.Log(LogCategory.Net, "{0}: {1}", _name, data.Message);
		}

		void SocketOnOpen(object sender, EventArgs e)
		{
			Utils.Fire(onOpen, this);
		}

		void SocketOnClose(object sender, WebSocketSharp.CloseEventArgs e)
		{
			var socket = _socket;
			if (socket != null)
			{
				socket.OnOpen -= SocketOnOpen;
				socket.OnClose -= SocketOnClose;
				socket.OnMessage -= SocketOnMessage;
				socket.OnError -= SocketOnError;
			}

			Utils.Fire(onClose, this, e);
		}

		void SocketOnMessage(object sender, WebSocketSharp.MessageEventArgs e)
		{
			// Only text frames carry the protocol; pings and binary frames are not passed on.
			if (e.IsText)
				Utils.Fire(onMessage, this, e);
		}

		void SocketOnError(object sender, WebSocketSharp.ErrorEventArgs e)
		{
			Logger.Log(LogCategory.Net, "{0}: error: {1}", _name, e.Message);
			Utils.Fire(onError, this, e);
		}
	}
}
