/*
 * Accepts every WebSocket request that reaches it and reports the connection's events to the
 * shared WebSocketConnection; other requests go on to the next middleware. Receive joins frames
 * into whole messages. InvokeAsync passes text to OnMessage, binary to OnBinary and close frames
 * to OnClose, and it also calls OnClose on any exception.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace POSServer.WebSocketService
{
    class WebSocketManagerMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly WebSocketConnection _connection;

        public WebSocketManagerMiddleware(RequestDelegate next, WebSocketConnection connection)
        {
            _next = next;
            _connection = connection;
        }

        /// <summary>
        /// Awaiting the receive loop keeps the request open until the socket leaves the Open state.
        /// </summary>
        public async Task InvokeAsync(HttpContext context)
        {
            if (context.WebSockets.IsWebSocketRequest)
            {
                WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();

                _connection.OnOpen(socket);

                try
                {
                    await Receive(socket, (result, buffer) =>
                    {
                        switch (result.MessageType)
                        {
                            case WebSocketMessageType.Text:
                                string s = Encoding.UTF8.GetString(buffer, 0, result.Count);
                                _connection.OnMessage(socket, s);
                                break;
                            // Binary messages get the whole joined array, since it holds nothing
                            // beyond the message.
                            case WebSocketMessageType.Binary:
                                _connection.OnBinary(socket, buffer);
                                break;
                            case WebSocketMessageType.Close:
                                _connection.OnClose(socket);
                                break;
                        }
                    });
                }
                catch (Exception)
                {
                    // The client went away without a close frame.
                    _connection.OnClose(socket);
                }
            }
            else
            {
                await _next.Invoke(context);
            }
        }

        private async Task Receive(WebSocket socket, Action<WebSocketReceiveResult, byte[]> handler)
        {
            // Joins frames the same way as WebSocketHandler.Receive, but with a 1024-byte buffer:
            // a 3000-byte message takes at least three reads (1024, 1024, 952).
            byte[] buffer = new byte[1024];

            while (socket.State == WebSocketState.Open)
            {
                // A message may come in several frames; the handler gets it whole.
                using var message = new System.IO.MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                handler(new WebSocketReceiveResult((int)message.Length, result.MessageType, true), message.ToArray());
            }
        }
    }
}
