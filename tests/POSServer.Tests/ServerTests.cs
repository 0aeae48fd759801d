/*
 * Checks the server's plain endpoints: the fixed test answers, the Swagger page and document, log
 * files in the logs folder, and the exit endpoint. The exit test starts a separate dotnet process
 * of POSServer.dll with its own config folder and port. That way only the child process ends, not
 * the shared in-process server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace POSServer.Tests
{
    [Collection("server")]
    public class ServerTests
    {
        private readonly ServerFixture server;

        public ServerTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task TestEndpointsAnswer()
        {
            // Send keeps the raw body, which here is a JSON string literal including its quotes.
            Assert.Equal("\"This is an HTTP GET request\"", (await server.Send(HttpMethod.Get, "/api/test")).body);
            var get = await server.Json(HttpMethod.Get, "/api/get");
            Assert.True((bool)get["success"]);
            Assert.Equal("The test is completed", (string)get["msg"]);
            Assert.Equal("\"Test abc\"", (await server.Send(HttpMethod.Get, "/api/GetInfo/abc")).body);
        }

        [Fact]
        public async Task SwaggerShowsTheApi()
        {
            var (status, page) = await server.Send(HttpMethod.Get, "/swagger/index.html");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("swagger-ui", page);
            var document = await server.Json(HttpMethod.Get, "/swagger/v1/swagger.json");
            // The Swagger document must list the purchase path with its device_id template.
            Assert.NotNull(document["paths"]["/api/pos/{device_id}/purchase"]);
        }

        [Fact]
        public void LogsAreWrittenToTheLogsFolder()
        {
            Serilog.Log.Information("log check");
            // CloseAndFlush pushes buffered entries to disk before the folder is searched for
            // posserver_*.log files.
            Serilog.Log.CloseAndFlush();
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(server.Root, "logs"), "posserver_*.log"));
        }

        [Fact]
        public async Task ExitEndsTheServerProcess()
        {
            var root = Path.Combine(Path.GetTempPath(), "posserver-exit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            var port = ServerFixture.FreePort();
            // Here server.json sits directly in root with host localhost, while requests go to
            // 127.0.0.1.
            File.WriteAllText(Path.Combine(root, "server.json"), $"{{\"server\":\"localhost\",\"port\":{port}}}");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "POSServer.dll"), "--config", root, "--logs", root })
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
            // Polls /api/test up to 100 times, 200 ms apart (about 20 seconds in all), until the
            // child accepts connections. The exit request is sent whether or not polling
            // succeeded.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    await http.GetAsync("/api/test");
                    break;
                }
                catch (HttpRequestException)
                {
                    await Task.Delay(200);
                }
            }
            try
            {
                await http.GetAsync("/api/exit");
            }
            catch (HttpRequestException)
            {
                // The process may end before its answer is sent.
            }
            // The process must end within 15 seconds with exit code 0.
            Assert.True(process.WaitForExit(15000));
            Assert.Equal(0, process.ExitCode);
        }
    }
}
