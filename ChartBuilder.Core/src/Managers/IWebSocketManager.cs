using ChartBuilder.Core.Enum;
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Managers
{
	public interface IWebSocketManager
	{
		event EventHandler<string> MessageReceived;
		event EventHandler<WebSocketState> StateChanged;

		WebSocketState State { get; }

		bool IsConnected { get; }

		/// <summary>
		/// Attempts to connect to the specified server with the specified subprotocols
		/// </summary>
		/// <param name="ipAddress">the websocket server ip address</param>
		/// <param name="serverPort">the websocket port address</param>
		Task<WebSocketConnectionResult> ConnectAsync (string ipAddress, int serverPort, List<string> subProtocols = null);
		void Disconnect ();
	}
}
