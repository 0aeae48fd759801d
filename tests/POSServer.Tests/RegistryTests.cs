/*
 * Covers the device registry over HTTP and WebSocket. The tests register TCP and serial devices,
 * list them, filter by registration code, read one by id, refuse a device without an id, delete,
 * save the config file and reload it after a restart. Every test shares one running server and its
 * saved config. For that reason, each id and registration code gets a random suffix from Id, so no
 * test sees another's devices. Dto builds the registration body, with properties passed in as raw
 * JSON.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace POSServer.Tests
{
    [Collection("server")]
    public class RegistryTests
    {
        private readonly ServerFixture server;

        public RegistryTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Appends the first six hex digits of a new GUID; for example, tcp plus 3f9a1c gives
        /// tcp3f9a1c.
        /// </summary>
        private static string Id(string name) => name + Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// The codeRegistation field name is sent as spelled here. The values are interpolated
        /// without escaping, so they must not contain quotes.
        /// </summary>
        private static string Dto(string id, string code, string properties, string protocol = "Verifone") =>
            $"{{\"id\":\"{id}\",\"name\":\"n-{id}\",\"type\":\"privatbank\",\"protocol\":\"{protocol}\",\"codeRegistation\":\"{code}\",\"properties\":{properties}}}";

        [Fact]
        public async Task RegisteredDevicesAreListedAndFilteredByRegistrationCode()
        {
            string tcp = Id("tcp"), rs = Id("rs"), linux = Id("lx"), code = Id("code");
            // This request is built by hand to add an Accept header of application/json. Its
            // status is not checked, only the parsed body.
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/devices/register") { Content = new StringContent(Dto(tcp, code, "{\"host\":\"127.0.0.1\",\"port\":9100}"), Encoding.UTF8, "application/json") };
            request.Headers.Accept.ParseAdd("application/json");
            var registered = JToken.Parse(await (await server.Http.SendAsync(request)).Content.ReadAsStringAsync());
            Assert.Equal("Verifone", (string)registered["protocol"]);
            await server.Json(HttpMethod.Post, "/api/devices/register", Dto(rs, "other", "{\"port\":3,\"baudrate\":9600}"));
            await server.Json(HttpMethod.Post, "/api/devices/register", Dto(linux, "other", "{\"port\":\"/dev/ttyS9\",\"baudrate\":9600}"));

            var all = (JArray)await server.Json(HttpMethod.Get, "/api/devices");
            var listed = all.ToDictionary(d => (string)d["id"]);
            Assert.Equal("127.0.0.1", (string)listed[tcp]["properties"]["host"]);
            // A numeric serial port such as 3 must come back as a JSON integer, while the Linux
            // device path stays a string.
            Assert.Equal(JTokenType.Integer, listed[rs]["properties"]["port"].Type);
            Assert.Equal("/dev/ttyS9", (string)listed[linux]["properties"]["port"]);

            var filtered = (JArray)await server.Json(HttpMethod.Get, "/api/devices?CodeRegistration=" + code);
            // Only the TCP device used the random code; the other two used other. The filter must
            // therefore return exactly that one device.
            Assert.Equal(tcp, (string)Assert.Single(filtered)["id"]);
        }

        [Fact]
        public async Task OneDeviceIsReadByIdAndAnUnknownIdIsNotFound()
        {
            var id = Id("one");
            await server.Json(HttpMethod.Post, "/api/devices/register", Dto(id, "c", "{\"host\":\"127.0.0.1\",\"port\":9100}"));
            Assert.Equal("Verifone", (string)(await server.Json(HttpMethod.Get, "/api/devices/" + id))["protocol"]);

            // An unknown id answers 404, with a msg field in place of a device.
            var missing = await server.Json(HttpMethod.Get, "/api/devices/nope-" + id, expected: HttpStatusCode.NotFound);
            Assert.Equal("POS terminal not found", (string)missing["msg"]);
        }

        [Fact]
        public async Task ADeviceWithoutIdIsRefused()
        {
            var (status, _) = await server.Send(HttpMethod.Post, "/api/devices/register", "{\"name\":\"no id\",\"protocol\":\"Verifone\"}");
            // A registration body without an id is expected to get 422; only the status is
            // checked.
            Assert.Equal(HttpStatusCode.UnprocessableEntity, status);
        }

        [Fact]
        public async Task SavedDevicesSurviveARestartAndDeletedOnesAreGone()
        {
            string kept = Id("kept"), deleted = Id("del");
            await server.Json(HttpMethod.Post, "/api/devices/register", Dto(kept, "c", "{\"port\":\"/dev/ttyUSB0\",\"baudrate\":115200}"));
            await server.Json(HttpMethod.Post, "/api/devices/register", Dto(deleted, "c", "{\"host\":\"127.0.0.1\",\"port\":9100}"));
            await server.Json(HttpMethod.Delete, "/api/devices/" + deleted);

            // saveconfig answers with the saved file's path in msg. That file must exist and
            // mention the Verifone protocol.
            var saved = await server.Json(HttpMethod.Post, "/api/pos/saveconfig");
            Assert.True(File.Exists((string)saved["msg"]));
            Assert.Contains("\"Verifone\"", File.ReadAllText((string)saved["msg"]));

            // Restart stops the app and builds a new one on a fresh port over the same config
            // folder, so the list now reflects the saved file.
            server.Restart();
            var ids = ((JArray)await server.Json(HttpMethod.Get, "/api/devices")).Select(d => (string)d["id"]).ToList();
            Assert.Contains(kept, ids);
            Assert.DoesNotContain(deleted, ids);
            // The serial port string /dev/ttyUSB0 must survive the save and reload unchanged.
            Assert.Equal("/dev/ttyUSB0", (string)(await server.Json(HttpMethod.Get, "/api/devices/" + kept))["properties"]["port"]);
        }

        [Fact]
        public async Task WebSocketPathsAnswerTheSameData()
        {
            var id = Id("ws");
            var registered = JObject.Parse(await server.WebSocket("/api/devices/register", Dto(id, "wscode", "{\"host\":\"127.0.0.1\",\"port\":9100}")));
            Assert.Equal(id, (string)registered["id"]);
            var split = Id("split");
            // With split true, the body goes out as two frames and must still be handled as one
            // registration.
            Assert.Equal(split, (string)JObject.Parse(await server.WebSocket("/api/devices/register", Dto(split, "wscode", "{\"host\":\"127.0.0.1\",\"port\":9100}"), split: true))["id"]);

            // On this path the message text is only a trigger. The answer is parsed as an array of
            // devices and must include the registered id.
            var list = JArray.Parse(await server.WebSocket("/api/devices", "list"));
            Assert.Contains(list, d => (string)d["id"] == id);

            var saved = JObject.Parse(await server.WebSocket("/api/pos/saveconfig", "save"));
            Assert.True((bool)saved["success"]);
            Assert.Contains(id, File.ReadAllText((string)saved["msg"]));
        }

        [Fact]
        public async Task ConnectAndDisconnectADevice()
        {
            // Connecting an unknown id answers 422, unlike the 404 returned when reading one.
            var missing = await server.Json(HttpMethod.Post, "/api/device/connect/none-" + Id("x"), expected: HttpStatusCode.UnprocessableEntity);
            Assert.Equal("POS terminal not found", (string)missing["msg"]);

            var id = Id("dc");
            await server.Json(HttpMethod.Post, "/api/devices/register", Dto(id, "c", "{\"host\":\"127.0.0.1\",\"port\":9100}"));
            // The ping only has to answer 200; its body is not inspected.
            await server.Json(HttpMethod.Get, $"/api/pos/{id}/ping");
            await server.Json(HttpMethod.Delete, "/api/device/" + id);
            // Reads the server's static deviceObject directly, because the delete reply itself is
            // not inspected.
            Assert.False(Program.deviceObject.ContainsKey(id));
        }
    }
}
