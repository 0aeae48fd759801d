/*
 * Drives the server's KKM endpoints against a terminal simulator, checking three things: the
 * information reply, the failure when the register answers EOT, and that a sale is refused as
 * unsupported. Each test creates its own simulator with port 0 and disposes it at the end. The
 * port is read back from KkmPort after Start, and the server comes from the shared fixture.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using POSServer.Interface;
using TerminalSimulator;
using Xunit;

namespace POSServer.Tests
{
    /// <summary>
    /// A KKM cash register on the terminal simulator, through the server.
    /// </summary>
    [Collection("server")]
    public class KkmTests
    {
        private readonly ServerFixture server;

        public KkmTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Posts the loopback address and the simulator's KKM port to the information endpoint. The
        /// expected status defaults to 200, and the fixture's Json asserts it before parsing the
        /// body.
        /// </summary>
        private Task<JToken> Information(Simulator simulator, HttpStatusCode expected = HttpStatusCode.OK)
        {
            return server.Json(HttpMethod.Post, "/api/device/KKM/information", $"{{\"host\":\"127.0.0.1\",\"port\":{simulator.KkmPort}}}", expected);
        }

        [Fact]
        public async Task TerminalInfoIsTheRegistersId()
        {
            using var simulator = new Simulator(kkmPort: 0);
            simulator.Start();
            var info = await Information(simulator);
            Assert.True((bool)info["success"]);
            // The terminal id is K plus the port padded to seven digits; for example, port 5123
            // gives K0005123.
            Assert.Equal($"K{simulator.KkmPort:D7}", (string)info["result"]["terminal_id"]);
        }

        [Fact]
        public async Task RegisterAnsweringEotFails()
        {
            using var simulator = new Simulator(kkmPort: 0) { KkmEot = true };
            simulator.Start();
            var info = await Information(simulator, HttpStatusCode.ServiceUnavailable);
            Assert.Equal(TerminalStatuses.ValueIsNullOrEmpty.Code(), (int)info["code"]);
            Assert.Contains("Error waiting for ACK code", (string)info["description"]);
        }

        [Fact]
        public async Task OtherOperationsAreNotSupported()
        {
            using var simulator = new Simulator(kkmPort: 0);
            simulator.Start();
            // Purchase is addressed by registry id, so the device must be registered first; its id
            // is KKM joined to the port.
            var id = await SsiTests.Register(server, "KKM", simulator.KkmPort);
            var purchase = await server.Json(HttpMethod.Post, $"/api/pos/{id}/purchase", "{\"amount\":1.00}", HttpStatusCode.ServiceUnavailable);
            Assert.Equal(TerminalStatuses.MethodIsNotSupported.Code(), (int)purchase["code"]);
        }
    }
}
