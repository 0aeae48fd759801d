/*
 * Hosts one in-process server for the whole server test collection, under a temporary root with
 * its own config, logs and reports folders. It also gives tests helpers for HTTP requests and
 * WebSocket messages. Start picks a free loopback port and writes it into config/server.json
 * before BuildApp runs, passing the folders on the command line. Restart stops the app and repeats
 * Start over the same root. Dispose stops the app and deletes the root. ServerCollection binds
 * every class marked server to this single instance.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Xunit;

namespace POSServer.Tests
{
    /// <summary>
    /// The real server (Program.BuildApp) on a free 127.0.0.1 port, with its own config, logs and
    /// reports folders.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "posserver-tests-" + Guid.NewGuid().ToString("N"));
        public string Reports => Path.Combine(Root, "reports");
        public int Port { get; private set; }
        public HttpClient Http { get; private set; }
        private WebApplication app;

        public ServerFixture()
        {
            // Terminal operations block their thread for the whole exchange; concurrent requests
            // in the tests must not wait for the thread pool to grow.
            ThreadPool.SetMinThreads(32, 32);
            Directory.CreateDirectory(Path.Combine(Root, "config"));
            Start();
        }

        /// <summary>
        /// Binds port 0 so the OS picks a free loopback port, then releases it so the caller can
        /// bind it again.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Start()
        {
            Port = FreePort();
            // This is written on every start, so a restart moves the server to a new port while
            // saved devices stay in the same folder.
            File.WriteAllText(Path.Combine(Root, "config", "server.json"), $"{{\"server\":\"127.0.0.1\",\"port\":{Port}}}");
            app = Program.BuildApp(new[] { "--config", Path.Combine(Root, "config"), "--logs", Path.Combine(Root, "logs"), "--reports", Reports });
            app.StartAsync().GetAwaiter().GetResult();
            // A new client replaces the old one on each start because the base address carries the
            // new port. The three-minute timeout covers terminal exchanges that block for seconds.
            Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{Port}"), Timeout = TimeSpan.FromMinutes(3) };
        }

        public void Restart()
        {
            app.StopAsync().GetAwaiter().GetResult();
            Start();
        }

        public async Task<(HttpStatusCode status, string body)> Send(HttpMethod method, string path, string json = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await Http.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Asserts the status before parsing. On failure, the message shows the method, path,
        /// numeric status and body; a body that is not JSON makes Parse throw.
        /// </summary>
        public async Task<JToken> Json(HttpMethod method, string path, string json = null, HttpStatusCode expected = HttpStatusCode.OK)
        {
            var (status, body) = await Send(method, path, json);
            Assert.True(status == expected, $"{method} {path}: {(int)status} {body}");
            return JToken.Parse(body);
        }

        /// <summary>
        /// Opens a WebSocket on the path, sends the message (in two frames when split) and returns
        /// the first answer.
        /// </summary>
        public async Task<string> WebSocket(string path, string message, bool split = false)
        {
            using var socket = new ClientWebSocket();
            using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(2));
            await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{Port}{path}"), timeout.Token);
            var data = Encoding.UTF8.GetBytes(message);
            // For a 101-byte message, split sends bytes 0 to 49 with endOfMessage false, then the
            // remaining 51 as the final frame. Without split, half is 0 and a single frame carries
            // everything.
            var half = split ? data.Length / 2 : 0;
            if (split)
                await socket.SendAsync(data.AsMemory(0, half), WebSocketMessageType.Text, false, timeout.Token);
            await socket.SendAsync(data.AsMemory(half), WebSocketMessageType.Text, true, timeout.Token);
            var buffer = new byte[64 * 1024];
            // Only the first receive is returned, up to 64 KiB. The two-minute token cancels
            // connect, send and receive alike.
            var received = await socket.ReceiveAsync(buffer, timeout.Token);
            return Encoding.UTF8.GetString(buffer, 0, received.Count);
        }

        public void Dispose()
        {
            app?.StopAsync().GetAwaiter().GetResult();
            // Errors from the recursive delete are swallowed, so a failed cleanup does not fail
            // the test run.
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// DisableParallelization stops this collection from running alongside any other, because its
    /// classes share one server and its registry.
    /// </summary>
    [CollectionDefinition("server", DisableParallelization = true)]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
