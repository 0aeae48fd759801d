/*
 * Tests a registered Verifone device end to end through the server's HTTP and WebSocket endpoints:
 * purchase, cancel, X and Z totals, report files, per-merchant reports, error codes, refusal of
 * concurrent operations, and how PrepareData maps a Result to an HTTP status. Most tests call
 * Register first, and its random id becomes a fresh device whose host is derived from that id.
 * This keeps batch totals from one test out of another's assertions. The Collection attribute puts
 * the class in the xUnit collection named server, whose tests do not run in parallel with each
 * other.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CommonClasses;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using POSServer.Controllers;
using POSServer.Interface;
using Xunit;

namespace POSServer.Tests
{
    /// <summary>
    /// Card operations on a Verifone device, through the server to the CardPay stand-in.
    /// </summary>
    [Collection("server")]
    public class CardOperationsTests
    {
        /// <summary>
        /// Failed operations are expected with 503; ResultsMapToStatusCodes below pins
        /// ErrorResponse and an empty Ok to that status.
        /// </summary>
        private const HttpStatusCode Unavailable = HttpStatusCode.ServiceUnavailable;
        private readonly ServerFixture server;

        public CardOperationsTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// A registered device; each gets its own terminal (the host names it).
        /// </summary>
        private async Task<string> Register(string protocol = "Verifone")
        {
            // Eight hex characters from a new GUID, so repeated runs and other tests never reuse a
            // device id or its host name.
            var id = "card" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Doubled braces in the interpolated string are literal JSON braces; the protocol
            // argument lets ErrorsGiveTheirCodes register Pax and KKM devices with the same body.
            await server.Json(HttpMethod.Post, "/api/devices/register",
                $"{{\"id\":\"{id}\",\"name\":\"till\",\"type\":\"privatbank\",\"protocol\":\"{protocol}\",\"properties\":{{\"host\":\"{id}.local\",\"port\":9100}}}}");
            return id;
        }

        /// <summary>
        /// The amount is spliced in unquoted, so "12.34" reaches the server as a JSON number, not a
        /// string.
        /// </summary>
        private Task<JToken> Purchase(string id, string amount) =>
            server.Json(HttpMethod.Post, $"/api/pos/{id}/purchase", $"{{\"amount\":{amount}}}");

        [Fact]
        public async Task PurchasesRefundAndReportsAreConsistent()
        {
            var id = await Register();
            var first = await Purchase(id, "12.34");
            Assert.True((bool)first["success"]);
            // The 12.34 sent in major units comes back as 1234, in minor units.
            Assert.Equal(1234, (int)first["result"]["amount"]);
            Assert.Equal(12, ((string)first["result"]["rrn"]).Length);
            await Purchase(id, "20.00");

            // The cancel reuses the first purchase's amount and rrn.
            var refund = await server.Json(HttpMethod.Post, $"/api/pos/{id}/cancel", $"{{\"amount\":12.34,\"rrn\":\"{first["result"]["rrn"]}\"}}");
            Assert.Equal((int)TransactionType.Refund, (int)refund["result"]["txn_type"]);

            var x = await server.Json(HttpMethod.Post, $"/api/pos/{id}/print_batch_totals");
            // Two debits, the 12.34 and 20.00 purchases; the refund does not raise the debit
            // count.
            Assert.Equal(2, (int)x["result"]["totals_debit_num"]);
            var z = await server.Json(HttpMethod.Post, $"/api/pos/{id}/settlement");
            // 1234 + 2000 = 3234 for the purchases, with the refunded 1234 as credit rather than
            // subtracted from the debits.
            Assert.Equal(3234, (int)z["result"]["totals_debit_amt"]);
            Assert.Equal(1234, (int)z["result"]["totals_credit_amt"]);
            var after = await server.Json(HttpMethod.Post, $"/api/pos/{id}/settlement");
            // A second settlement straight after the first finds no debits, because the first one
            // closed the batch.
            Assert.Equal(0, (int)after["result"]["totals_debit_num"]);

            // Reports are filed under the device id and today's date in yyyyMMdd form; the X
            // report and the two settlements give three files.
            var files = Directory.GetFiles(Path.Combine(server.Reports, id, DateTime.Now.ToString("yyyyMMdd")));
            Assert.Equal(3, files.Length);
            // The X report file states the purchase count and their sum in major units, 12.34 +
            // 20.00 = 32.34.
            Assert.Contains(files, f => Path.GetFileName(f).StartsWith("X_") && File.ReadAllText(f).Contains("PURCHASES 2 32.34"));
        }

        [Fact]
        public async Task ReportsForOneMerchant()
        {
            var id = await Register();
            var merchants = await server.Json(HttpMethod.Post, "/api/devices/privatbank/Verifone/merchants", $"{{\"host\":\"{id}.local\",\"port\":9100}}");
            // Index 1 is the second merchant the terminal lists for this host and port.
            var second = (string)merchants["merchants"][1]["id"];
            // 5 is charged to the second merchant and 7, through Purchase, to the device's default
            // merchant.
            await server.Json(HttpMethod.Post, $"/api/pos/{id}/purchase", $"{{\"amount\":5,\"merchant_id\":\"{second}\"}}");
            await Purchase(id, "7");

            var x = await server.Json(HttpMethod.Post, $"/api/pos/{id}/print_batch_totals/{second}");
            Assert.Equal(1, (int)x["result"]["totals_debit_num"]);
            var z = await server.Json(HttpMethod.Post, $"/api/pos/{id}/settlement/{second}");
            Assert.Equal(500, (int)z["result"]["totals_debit_amt"]);
            // The full X report still shows 700 after settling the second merchant, so that
            // settlement left the default merchant's 7.00 in the batch.
            Assert.Equal(700, (int)(await server.Json(HttpMethod.Post, $"/api/pos/{id}/print_batch_totals"))["result"]["totals_debit_amt"]);
        }

        [Fact]
        public async Task PurchaseAndCancelOverWebSocket()
        {
            var id = await Register();
            // WebSocket sends the body on the path and returns the reply text; 3.5 comes back as
            // 350.
            var purchase = JObject.Parse(await server.WebSocket($"/api/pos/{id}/purchase", "{\"amount\":3.5}"));
            Assert.Equal(350, (int)purchase["result"]["amount"]);
            var cancel = JObject.Parse(await server.WebSocket($"/api/pos/{id}/cancel", $"{{\"amount\":3.5,\"rrn\":\"{purchase["result"]["rrn"]}\"}}"));
            Assert.True((bool)cancel["success"]);
            // The last result is now the cancel, not the purchase, so its rrn must match the
            // cancel's.
            var last = JObject.Parse(await server.WebSocket($"/api/pos/{id}/last-result", "?"));
            Assert.Equal((string)cancel["result"]["rrn"], (string)last["result"]["rrn"]);
            // Over a WebSocket an unknown device is reported by the code in the reply body.
            var unknown = JObject.Parse(await server.WebSocket("/api/pos/nobody/purchase", "{\"amount\":1}"));
            Assert.Equal(TerminalStatuses.DeviceIdNotFound.Code(), (int)unknown["code"]);
        }

        [Fact]
        public async Task PingLastResultAndAcquirers()
        {
            var id = await Register();
            var ping = await server.Json(HttpMethod.Get, $"/api/pos/{id}/ping");
            Assert.StartsWith("T", (string)ping["result"]["terminal_id"]);
            var purchase = await Purchase(id, "1.5");
            var last = await server.Json(HttpMethod.Get, $"/api/pos/{id}/last-result");
            // Right after a purchase, last-result returns that purchase, matched by rrn.
            Assert.Equal((string)purchase["result"]["rrn"], (string)last["result"]["rrn"]);
            var acquirers = await server.Json(HttpMethod.Get, $"/api/devices/{id}/acquirers");
            // The acquirers reply spells its flag Success with a capital S.
            Assert.True((bool)acquirers["Success"]);
        }

        [Fact]
        public async Task TerminalInfoAndMerchantsFromConnectionParameters()
        {
            // Information and merchants take connection parameters directly, with no registered
            // device.
            var info = await server.Json(HttpMethod.Post, "/api/device/Verifone/information", "{\"host\":\"info.local\",\"port\":9100}");
            Assert.Contains("S/N", (string)info["result"]["terminal_info"]);
            var merchants = await server.Json(HttpMethod.Post, "/api/devices/privatbank/Verifone/merchants", "{\"host\":\"info.local\",\"port\":9100}");
            Assert.Equal("Merchant 1", (string)merchants["merchants"][0]["name"]);
            // Send returns the status and raw body, so a 503 can be checked without JSON parsing;
            // a body with only a baudrate gets no terminal.
            var (status, _) = await server.Send(HttpMethod.Post, "/api/device/Verifone/information", "{\"baudrate\":1}");
            Assert.Equal(Unavailable, status);
        }

        [Fact]
        public async Task OperationsTheDriverAnswersWithoutData()
        {
            var id = await Register();
            foreach (var operation in new[] { "get_batch_totals", "print_batch_journal", "print_last_settle_copy/M1" })
            {
                // Each of these operations must fail with 503 and CommandExecutionError.
                var answer = await server.Json(HttpMethod.Post, $"/api/pos/{id}/{operation}", expected: Unavailable);
                Assert.Equal(TerminalStatuses.CommandExecutionError.Code(), (int)answer["code"]);
            }
        }

        [Fact]
        public async Task ErrorsGiveTheirCodes()
        {
            // Posts the body, requires 503 and compares the code in the reply with the expected
            // status.
            async Task Expect(TerminalStatuses status, string path, string body)
            {
                var answer = await server.Json(HttpMethod.Post, path, body, Unavailable);
                Assert.Equal(status.Code(), (int)answer["code"]);
            }
            await Expect(TerminalStatuses.DeviceIdNotFound, "/api/pos/unknown-device/purchase", "{\"amount\":1}");
            // Pax and KKM devices fail with different statuses: the first as an unsupported
            // terminal, the second as an unsupported method.
            await Expect(TerminalStatuses.POSTerminalIsNotSupported, $"/api/pos/{await Register("Pax")}/purchase", "{\"amount\":1}");
            await Expect(TerminalStatuses.MethodIsNotSupported, $"/api/pos/{await Register("KKM")}/purchase", "{\"amount\":1}");
            var id = await Register();
            // 10.51 is declined and 10.28 yields KeepAlive; a JSON array body instead of an object
            // gives ArgumentError.
            await Expect(TerminalStatuses.Decline, $"/api/pos/{id}/purchase", "{\"amount\":10.51}");
            await Expect(TerminalStatuses.KeepAlive, $"/api/pos/{id}/purchase", "{\"amount\":10.28}");
            await Expect(TerminalStatuses.ArgumentError, $"/api/pos/{id}/purchase", "[]");
        }

        [Fact]
        public async Task ASecondOperationOnABusyDeviceIsRefused()
        {
            var id = await Register();
            // Three purchases of 4 start together on one device; at least one must succeed and at
            // least one must be refused, because First throws when no 503 exists.
            var answers = await Task.WhenAll(Enumerable.Range(0, 3).Select(_ => server.Send(HttpMethod.Post, $"/api/pos/{id}/purchase", "{\"amount\":4}")));
            Assert.Contains(answers, a => a.status == HttpStatusCode.OK);
            var busy = answers.First(a => a.status == Unavailable);
            Assert.Equal(TerminalStatuses.DeviceBusy.Code(), (int)JObject.Parse(busy.body)["code"]);
        }

        [Fact]
        public void ResultsMapToStatusCodes()
        {
            int StatusOf(Result result)
            {
                // A DefaultHttpContext with a MemoryStream body lets SetResponse write its reply
                // and be read back as a status code.
                var context = new DefaultHttpContext();
                context.Response.Body = new MemoryStream();
                PrepareData.SetResponse(result, context);
                return context.Response.StatusCode;
            }
            Assert.Equal(200, StatusOf(Result.Ok(new BaseResponseDTO())));
            Assert.Equal(200, StatusOf(Result.Ok(new[] { new DeviceDTO() })));
            Assert.Equal(400, StatusOf(Result.Fail(new HTTPValidationError())));
            Assert.Equal(422, StatusOf(Result.Fail(new ValidationError())));
            Assert.Equal(503, StatusOf(Result.Fail(new ErrorResponse())));
            // An Ok with a null value counts as a failure, 503, while Fail with a plain string
            // gives 500.
            Assert.Equal(503, StatusOf(Result.Ok<BaseResponseDTO>(null)));
            Assert.Equal(500, StatusOf(Result.Fail("plain")));
        }
    }
}
