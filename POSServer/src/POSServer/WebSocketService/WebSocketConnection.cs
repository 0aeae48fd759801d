using System.Collections.Generic;
using System.Net.WebSockets;

namespace POSServer.WebSocketService
{
    /// <summary>
    /// The WebSocket clients of one device: sockets are added when they open and dropped when they
    /// close.
    /// </summary>
    public class WebSocketConnection
    {
        private readonly List<WebSocket> sockets = new List<WebSocket>();

        public void AddConnection(WebSocket socket)
        {
            lock (sockets)
            {
                sockets.RemoveAll(s => s.State == WebSocketState.Closed || s.State == WebSocketState.Aborted);
                if (!sockets.Contains(socket))
                    sockets.Add(socket);
            }
        }

        public void OnOpen(WebSocket socket)
        {
            AddConnection(socket);
        }

        /// <summary>
        /// Messages are answered by WebSocketHandler; the connection only tracks its sockets.
        /// </summary>
        public void OnMessage(WebSocket socket, string message)
        {
        }

        public void OnBinary(WebSocket socket, byte[] data)
        {
        }

        public void OnClose(WebSocket socket)
        {
            lock (sockets)
            {
                sockets.Remove(socket);
            }
        }
    }
}
