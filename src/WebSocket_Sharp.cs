/*
 * Adapts the WebSocketSharp client to the project's WebSocket base class. The constructor creates
 * the client and sends its trace-level log to Logger under the Net category. It also forwards the
 * client's open, close, message and error events as the base class's own event types.
 */
namespace Bellanor
{
	using System;

	public class WebSocket_Sharp : WebSocket
	{
		WebSocketSharp.WebSocket _webSocket;

		public WebSocket_Sharp(string url, string name)
			: base(url, name)
		{
			_webSocket = new WebSocketSharp.WebSocket(url);
			_webSocket.Log.Level = WebSocketSharp.LogLevel.Trace;
			_webSocket.Log.SetOutput(Log);
			_webSocket.OnOpen += WebSocketOnOpen;
			_webSocket.OnClose += WebSocketOnClose;
			_webSocket.OnMessage += WebSocketOnMessage;
			_webSocket.OnError += WebSocketOnError;
		}

		void Log(WebSocketSharp.LogData data, string msg)
		{
			// Only the log entry's message is written, prefixed with this socket's name.
			Logger.Log(LogCategory.Net, string.Format("{0}: Message: {1}", name, data.Message));
		}

		public override void Connect()
		{
			_webSocket.ConnectAsync();
		}

		public override void Close()
		{
			_webSocket.Close();
			// Drops the client, so any later Send, Connect or Close on this object throws a
			// NullReferenceException.
			_webSocket = null;
		}

		public override void Close(ushort code)
		{
			_webSocket.Close(code);
			_webSocket = null;
		}

		public override void Send(string data)
		{
			_webSocket.Send(data);
		}

		void WebSocketOnError(object sender, WebSocketSharp.ErrorEventArgs e)
		{
			// Listeners get an empty ErrorEvent, with none of the client's error details.
			FireOnError(new ErrorEvent());
		}

		void WebSocketOnMessage(object sender, WebSocketSharp.MessageEventArgs e)
		{
			FireOnMessage(new MessageEvent(e.Data));
		}

		void WebSocketOnClose(object sender, WebSocketSharp.CloseEventArgs e)
		{
			FireOnClose(new CloseEvent(e.Code));
		}

		void WebSocketOnOpen(object sender, EventArgs e)
		{
			FireOnOpen(new OpenEvent());
		}
	}
}
