using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using POSServer.Interface;
using POSServer.POSTerminals.Ingenico_linux;
using Xunit;

namespace POSServer.Tests
{
    /// <summary>
    /// The Ingenico driver over the libcBPOSLib.so stand-in: its terminal answers from the link
    /// it is opened on and declines at TCP ports 4001..4099 with ResponseCode port - 4000.
    /// </summary>
    [Collection("server")]
    public class IngenicoTests
    {
        private readonly ServerFixture server;

        public IngenicoTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Posts connection properties to the IngenicoBPOS information endpoint and parses the
        /// reply; error cases pass 503 as the expected status.
        /// </summary>
        private Task<JToken> Information(string properties, HttpStatusCode expected = HttpStatusCode.OK)
        {
            return server.Json(HttpMethod.Post, "/api/device/IngenicoBPOS/information", properties, expected);
        }

        private async Task<string> Register(string protocol, string properties)
        {
            // A full GUID keeps each registered device id unique.
            var id = "ingenico-" + Guid.NewGuid().ToString("N");
            await server.Json(HttpMethod.Post, "/api/devices/register", $"{{\"id\":\"{id}\",\"name\":\"Ingenico\",\"protocol\":\"{protocol}\",\"properties\":{properties}}}");
            return id;
        }

        [Fact]
        public async Task TerminalInfoOverTcp()
        {
            // Port 3005 lies outside 4001..4099, so the terminal answers; the link appears in
            // terminal_info, and the ids are 8 and 15 digits long.
            var info = await Information("{\"host\":\"127.0.0.1\",\"port\":3005}");
            Assert.True((bool)info["success"]);
            Assert.StartsWith("BPOS simulator; link tcp 127.0.0.1:3005; sn ", (string)info["result"]["terminal_info"]);
            Assert.Matches("^[0-9]{8}$", (string)info["result"]["terminal_id"]);
            Assert.Matches("^[0-9]{15}$", (string)info["result"]["merchant_id"]);
        }

        [Fact]
        public async Task TerminalInfoOverASerialPort()
        {
            var byName = await Information("{\"port\":\"/dev/ttyS9\",\"baudrate\":9600}");
            // The requested 9600 baud is not what the link reports, which is 115200; a numeric
            // port 3 is named COM3.
            Assert.Contains("link serial /dev/ttyS9 115200;", (string)byName["result"]["terminal_info"]);
            var byNumber = await Information("{\"port\":3,\"baudrate\":9600}");
            Assert.Contains("link serial COM3 115200;", (string)byNumber["result"]["terminal_info"]);
        }

        [Fact]
        public async Task HostDeclineComesBackWithTheResponseCode()
        {
            // Port 4051 gives ResponseCode 4051 - 4000 = 51, which the server returns as
            // ResultCodeIsUnknown with the code and text in its description.
            var error = await Information("{\"host\":\"127.0.0.1\",\"port\":4051}", HttpStatusCode.ServiceUnavailable);
            Assert.False((bool)error["success"]);
            Assert.Equal(TerminalStatuses.ResultCodeIsUnknown.Code(), (int)error["code"]);
            Assert.Equal("ResponseCode=51 : Недостатньо коштів", (string)error["description"]);
        }

        [Fact]
        public async Task ALinkThatDoesNotOpenAnswersItsStatus()
        {
            // Port 0 cannot be opened and gives NoConnectionWithHost; /dev/null as a serial port
            // gives ErrorOpenComPort.
            var tcp = await Information("{\"host\":\"127.0.0.1\",\"port\":0}", HttpStatusCode.ServiceUnavailable);
            Assert.Equal(TerminalStatuses.NoConnectionWithHost.Code(), (int)tcp["code"]);
            var serial = await Information("{\"port\":\"/dev/null\"}", HttpStatusCode.ServiceUnavailable);
            Assert.Equal(TerminalStatuses.ErrorOpenComPort.Code(), (int)serial["code"]);
        }

        [Fact]
        public void WithoutTheLibraryTheDriverReportsItNotInstalled()
        {
            // With a library file name that cannot be loaded, the constructor throws
            // DriverNotInstalled and names the file in its message.
            var error = Assert.Throws<ServiceCommandsExceptions>(() => new CBPOSClient("libcBPOSLib-absent.so"));
            Assert.Equal(TerminalStatuses.DriverNotInstalled.Code(), error.ErrorCode);
            Assert.Equal("Driver not installed => libcBPOSLib-absent.so", error.Message);
        }

        [Fact]
        public async Task DeviceConnectsAndPings()
        {
            var id = await Register("BPOS1_NO_CONFIRM", "{\"host\":\"127.0.0.1\",\"port\":3010}");
            // Connecting by id uses the registered properties; ping then echoes the same TCP link
            // on port 3010.
            var device = await server.Json(HttpMethod.Post, "/api/device/connect/" + id);
            Assert.True((bool)device["connected"]);
            var ping = await server.Json(HttpMethod.Get, $"/api/pos/{id}/ping");
            Assert.StartsWith("BPOS simulator; link tcp 127.0.0.1:3010;", (string)ping["result"]["terminal_info"]);
        }

        [Fact]
        public async Task PurchaseIsNotSupported()
        {
            var id = await Register("IngenicoBPOS", "{\"host\":\"127.0.0.1\",\"port\":3011}");
            // Under the IngenicoBPOS protocol a purchase is refused with 503 and
            // MethodIsNotSupported.
            var error = await server.Json(HttpMethod.Post, $"/api/pos/{id}/purchase", "{\"amount\":1.00}", HttpStatusCode.ServiceUnavailable);
            Assert.Equal(TerminalStatuses.MethodIsNotSupported.Code(), (int)error["code"]);
        }
    }
}
