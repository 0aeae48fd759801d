/*
 * Runs SSI terminal operations through the server against a simulator: terminal information,
 * purchase, refund, void, X and Z reports with their saved files, and the last settlement copy. It
 * also maps declines, busy replies and a bad LRC to status codes. Device starts a simulator and
 * registers it, and each test disposes that simulator when done. Register is shared with the KKM
 * and PrivatJSON tests. Amounts are sent in units and come back in hundredths, so 12.34 returns as
 * 1234.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using POSServer.Interface;
using POSServer.POSTerminals.SSI;
using TerminalSimulator;
using Xunit;

namespace POSServer.Tests
{
    /// <summary>
    /// An SSI JSON device on the terminal simulator, through the server. Refunds, voids and reports
    /// wait for the terminal's standby (one status poll, about a second each).
    /// </summary>
    [Collection("server")]
    public class SsiTests
    {
        private readonly ServerFixture server;

        public SsiTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Registers a device of the protocol on a simulator port; its id.
        /// </summary>
        internal static async Task<string> Register(ServerFixture server, string protocol, int port)
        {
            // The id is the protocol and port joined by a hyphen, such as SSI-40123. A later
            // simulator that receives the same port therefore gets the same id.
            var id = $"{protocol}-{port}";
            await server.Json(HttpMethod.Post, "/api/devices/register",
                $"{{\"id\":\"{id}\",\"name\":\"{id}\",\"type\":\"privatbank\",\"protocol\":\"{protocol}\",\"properties\":{{\"host\":\"127.0.0.1\",\"port\":{port}}}}}");
            return id;
        }

        /// <summary>
        /// The simulator is returned undisposed, and callers wrap it in a using block so it is
        /// disposed even when an assertion fails.
        /// </summary>
        private async Task<(Simulator, string)> Device()
        {
            var simulator = new Simulator(ssiPort: 0);
            simulator.Start();
            return (simulator, await Register(server, "SSI", simulator.SsiPort));
        }

        private Task<JToken> Purchase(string id, string amount)
        {
            // Every purchase sends merchant id M1, which is expected back in the result.
            return server.Json(HttpMethod.Post, $"/api/pos/{id}/purchase", $"{{\"amount\":{amount},\"merchant_id\":\"M1\"}}");
        }

        [Fact]
        public async Task TerminalInfoComesFromTheTerminal()
        {
            using var simulator = new Simulator(ssiPort: 0);
            simulator.Start();
            var info = await server.Json(HttpMethod.Post, "/api/device/SSI/information", $"{{\"host\":\"127.0.0.1\",\"port\":{simulator.SsiPort}}}");
            Assert.Equal($"S{simulator.SsiPort:D7}", (string)info["result"]["terminal_id"]);
            // Terminal info joins a fixed model name with a serial number made of SN plus the
            // seven-digit port.
            Assert.Equal($"Model SSI-SIM, S/N SN{simulator.SsiPort:D7}", (string)info["result"]["terminal_info"]);
        }

        [Fact]
        public async Task PurchaseAnswersWithTheTransaction()
        {
            var (simulator, id) = await Device();
            using (simulator)
            {
                var result = (await Purchase(id, "12.34"))["result"];
                Assert.Equal(1234, (int)result["amount"]);
                Assert.Equal((int)OperationType.Sale, (int)result["txn_type"]);
                // The first purchase on a fresh simulator is expected to carry invoice_num 1.
                Assert.Equal(1, (int)result["invoice_num"]);
                Assert.Equal("M1", (string)result["merchant_id"]);
                // Only the rrn's length of 12 characters is checked.
                Assert.Equal(12, ((string)result["rrn"]).Length);
            }
        }

        [Fact]
        public async Task RefundIsReadAfterStandby()
        {
            var (simulator, id) = await Device();
            using (simulator)
            {
                // Cancel with an amount and an rrn is expected to run as a refund: 5.00 comes back
                // as 500 with the Refund type.
                var result = (await server.Json(HttpMethod.Post, $"/api/pos/{id}/cancel", "{\"amount\":5.00,\"rrn\":\"100000000001\"}"))["result"];
                Assert.Equal(500, (int)result["amount"]);
                Assert.Equal((int)OperationType.Refund, (int)result["txn_type"]);
            }
        }

        [Fact]
        public async Task VoidCancelsThePurchaseOfTheInvoice()
        {
            var (simulator, id) = await Device();
            using (simulator)
            {
                var purchase = (await Purchase(id, "7.00"))["result"];
                // Cancel with only invoicenum is expected to void that invoice, returning the
                // purchase's own amount and rrn.
                var result = (await server.Json(HttpMethod.Post, $"/api/pos/{id}/cancel", $"{{\"invoicenum\":\"{purchase["invoice_num"]}\"}}"))["result"];
                Assert.Equal((int)OperationType.Void, (int)result["txn_type"]);
                Assert.Equal(700, (int)result["amount"]);
                Assert.Equal((string)purchase["rrn"], (string)result["rrn"]);
            }
        }

        [Fact]
        public async Task XReportTotalsTheBatchAndIsSaved()
        {
            var (simulator, id) = await Device();
            using (simulator)
            {
                await Purchase(id, "10.00");
                await Purchase(id, "2.50");
                var result = (await server.Json(HttpMethod.Post, $"/api/pos/{id}/print_batch_totals"))["result"];
                // The totals cover both purchases: 10.00 plus 2.50 gives 2 debits for 1250
                // hundredths.
                Assert.Equal(2, (int)result["totals_debit_num"]);
                Assert.Equal(1250, (int)result["totals_debit_amt"]);
                Assert.Equal((int)OperationType.XReport, (int)result["txn_type"]);
                // The X report is saved under the reports folder in a subfolder named by device
                // id, searched at any depth, and must be the only X file there.
                var file = Assert.Single(Directory.GetFiles(Path.Combine(server.Reports, id), "X_*.txt", SearchOption.AllDirectories));
                // The report line gives the operation, count and amount in units, such as SALE 2
                // 12.50.
                Assert.Contains("SALE 2 12.50", File.ReadAllText(file));
            }
        }

        [Fact]
        public async Task ZReportClosesTheBatch()
        {
            var (simulator, id) = await Device();
            using (simulator)
            {
                await Purchase(id, "3.00");
                var result = (await server.Json(HttpMethod.Post, $"/api/pos/{id}/settlement"))["result"];
                Assert.Equal(1, (int)result["totals_debit_num"]);
                Assert.Equal(300, (int)result["totals_debit_amt"]);
                // Settlement also writes exactly one Z file for the device.
                Assert.Single(Directory.GetFiles(Path.Combine(server.Reports, id), "Z_*.txt", SearchOption.AllDirectories));
                var after = (await server.Json(HttpMethod.Post, $"/api/pos/{id}/get_batch_totals"))["result"];
                // Reading totals after settlement shows an empty batch, confirming that the Z
                // report closed it.
                Assert.Equal(0, (int)after["totals_debit_num"]);
            }
        }

        [Fact]
        public async Task LastSettlementCopyIsTheZReceipt()
        {
            var (simulator, id) = await Device();
            using (simulator)
            {
                await Purchase(id, "4.00");
                await server.Json(HttpMethod.Post, $"/api/pos/{id}/settlement");
                var copy = await server.Json(HttpMethod.Post, $"/api/pos/{id}/print_last_settle_copy");
                // The copy is the Z receipt text, holding the single 4.00 sale line.
                Assert.Contains("SALE 1 4.00", (string)copy["result"]["receipt"]);
            }
        }

        [Fact]
        public async Task TerminalErrorsAndStatusesMapToTheirCodes()
        {
            var (simulator, id) = await Device();
            using (simulator)
            {
                // A purchase of 1.51 is expected to be declined as InsufficientFundsOnAccount,
                // with the terminal's (51) text in the description.
                var declined = await server.Json(HttpMethod.Post, $"/api/pos/{id}/purchase", "{\"amount\":1.51}", HttpStatusCode.ServiceUnavailable);
                Assert.Equal(TerminalStatuses.InsufficientFundsOnAccount.Code(), (int)declined["code"]);
                Assert.Contains("(51) Insufficient funds", (string)declined["description"]);
                // A refund of 1.28 is expected to come back as DeviceBusy with the terminal's busy
                // text.
                var busy = await server.Json(HttpMethod.Post, $"/api/pos/{id}/cancel", "{\"amount\":1.28,\"rrn\":\"100000000001\"}", HttpStatusCode.ServiceUnavailable);
                Assert.Equal(TerminalStatuses.DeviceBusy.Code(), (int)busy["code"]);
                Assert.Contains("Terminal is busy", (string)busy["description"]);
            }
        }

        [Fact]
        public async Task ReplyWithAWrongLrcIsACommandError()
        {
            // SsiBadLrc gives the simulator's reply a wrong LRC, which the server must report as
            // CommandExecutionError.
            using var simulator = new Simulator(ssiPort: 0) { SsiBadLrc = true };
            simulator.Start();
            var info = await server.Json(HttpMethod.Post, "/api/device/SSI/information", $"{{\"host\":\"127.0.0.1\",\"port\":{simulator.SsiPort}}}", HttpStatusCode.ServiceUnavailable);
            Assert.Equal(TerminalStatuses.CommandExecutionError.Code(), (int)info["code"]);
        }
    }
}
