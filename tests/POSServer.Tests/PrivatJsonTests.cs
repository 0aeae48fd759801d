/*
 * Exercises PrivatJSON devices through the server: registering a simulator-backed device,
 * connecting, pinging and deleting it, reading terminal information, and mapping terminal failures
 * to status codes. One test plays the terminal with a bare TcpListener that closes without
 * replying. Another feeds canned replies through the testprotocol endpoint with no socket at all.
 * Devices are registered through SsiTests.Register, so their ids take the form PrivatJSON-port.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.Http;
using System.Threading.Tasks;
using POSServer.Interface;
using TerminalSimulator;
using Xunit;

namespace POSServer.Tests
{
    /// <summary>
    /// A PrivatJSON device on the terminal simulator, through the server. Each terminal command
    /// waits 3 s before reading the reply (the driver's own pause).
    /// </summary>
    [Collection("server")]
    public class PrivatJsonTests
    {
        private readonly ServerFixture server;

        public PrivatJsonTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task DeviceConnectsAndDisconnects()
        {
            using var simulator = new Simulator(privatPort: 0);
            simulator.Start();
            var id = await SsiTests.Register(server, "PrivatJSON", simulator.PrivatPort);
            // Connect answers with the device record, whose connected flag and id are checked
            // before the device is deleted.
            var device = await server.Json(HttpMethod.Post, $"/api/device/connect/{id}");
            Assert.True((bool)device["connected"]);
            Assert.Equal(id, (string)device["id"]);
            await server.Json(HttpMethod.Delete, $"/api/device/{id}");
            // After the delete, the registry still answers for the id but reports it as not
            // connected.
            Assert.False((bool)(await server.Json(HttpMethod.Get, $"/api/devices/{id}"))["connected"]);
        }

        [Fact]
        public async Task PingReachesTheTerminal()
        {
            using var simulator = new Simulator(privatPort: 0);
            simulator.Start();
            var id = await SsiTests.Register(server, "PrivatJSON", simulator.PrivatPort);
            var ping = await server.Json(HttpMethod.Get, $"/api/pos/{id}/ping");
            Assert.True((bool)ping["success"]);
            // Ping relays the terminal's id, which is P plus the port in seven digits; for
            // example, port 40210 gives P0040210.
            Assert.Equal($"P{simulator.PrivatPort:D7}", (string)ping["result"]["terminal_id"]);
        }

        [Fact]
        public async Task TerminalInfoComesFromTheTerminal()
        {
            using var simulator = new Simulator(privatPort: 0);
            simulator.Start();
            var info = await server.Json(HttpMethod.Post, "/api/device/PrivatJSON/information", $"{{\"host\":\"127.0.0.1\",\"port\":{simulator.PrivatPort}}}");
            Assert.Equal($"P{simulator.PrivatPort:D7}", (string)info["result"]["terminal_id"]);
            // The merchant id follows the same port pattern with an M prefix.
            Assert.Equal($"M{simulator.PrivatPort:D7}", (string)info["result"]["merchant_id"]);
        }

        [Fact]
        public async Task TerminalErrorFailsTheCommand()
        {
            // With PrivatError set, the simulator answers with an error, and the server is
            // expected to turn it into a 503 carrying the Error code and the terminal's text.
            using var simulator = new Simulator(privatPort: 0) { PrivatError = true };
            simulator.Start();
            var info = await server.Json(HttpMethod.Post, "/api/device/PrivatJSON/information", $"{{\"host\":\"127.0.0.1\",\"port\":{simulator.PrivatPort}}}", HttpStatusCode.ServiceUnavailable);
            Assert.Equal(TerminalStatuses.Error.Code(), (int)info["code"]);
            Assert.Contains("Device busy", (string)info["description"]);
        }

        [Fact]
        public async Task TerminalClosingWithoutAReplyFailsTheCommand()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The fake terminal accepts one connection, reads the request once, then disposes the
            // client. This closes the socket with no reply, which the server must report as
            // ValueIsNullOrEmpty.
            var terminal = Task.Run(async () =>
            {
                using var client = await listener.AcceptTcpClientAsync();
                await client.GetStream().ReadAsync(new byte[1024]);
            });
            var info = await server.Json(HttpMethod.Post, "/api/device/PrivatJSON/information", $"{{\"host\":\"127.0.0.1\",\"port\":{((IPEndPoint)listener.LocalEndpoint).Port}}}", HttpStatusCode.ServiceUnavailable);
            Assert.Equal(TerminalStatuses.ValueIsNullOrEmpty.Code(), (int)info["code"]);
            // Awaiting the accept task after the assertions surfaces any exception it threw; the
            // listener is stopped last.
            await terminal;
            listener.Stop();
        }

        [Fact]
        public async Task TestProtocolChecksAReply()
        {
            // The body describes a reply for PingDevice at step 0. With error false, the
            // terminalId from params comes back as terminal_id.
            var good = await server.Json(HttpMethod.Post, "/api/testprotocol/PrivatJSON", "{\"method\":\"PingDevice\",\"step\":0,\"error\":false,\"params\":{\"terminalId\":\"T1\"}}");
            Assert.Equal("T1", (string)good["result"]["terminal_id"]);
            // With error true, the errorDescription must reach the 503 description under the Error
            // code.
            var bad = await server.Json(HttpMethod.Post, "/api/testprotocol/PrivatJSON", "{\"method\":\"PingDevice\",\"step\":0,\"error\":true,\"errorDescription\":\"No paper\"}", HttpStatusCode.ServiceUnavailable);
            Assert.Equal(TerminalStatuses.Error.Code(), (int)bad["code"]);
            Assert.Contains("No paper", (string)bad["description"]);
        }
    }
}
