// Stand-in for the vendor's update service, the one CommonClasses.Update asks for channels, the
// newest version and packages. It serves a folder laid out as
// <folder>/<component>/<channel>/<version>.zip on 127.0.0.1, under /update-service/api/v1:
//   GET components/{component}/channels                              → [{"name":...}], the channel folders
//   GET components/{component}/channels/{channel}/latest             → {"version","date"}: the highest
//       dotted version among the channel's zips, dated by the file's last write time (UTC)
//   GET components/{component}/channels/{channel}/versions/{version} → that zip
// A component, channel or version the folder does not hold answers 404.
// Command line: UpdateService <folder> [port] (port 9030 by default).
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;

namespace UpdateService
{
    /// <summary>
    /// The update service stand-in: Build gives the app, to start in-process or from Main.
    /// </summary>
    public static class UpdateServer
    {
        public const string Prefix = "/update-service/api/v1";

        public static WebApplication Build(string folder, int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            RouteGroupBuilder api = app.MapGroup(Prefix + "/components/{component}/channels");

            api.MapGet("", (string component) =>
            {
                string dir = Path.Combine(folder, component);
                if (!Directory.Exists(dir))
                    return Results.NotFound();
                return Results.Json(Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).Select(n => new { name = n }));
            });

            api.MapGet("{channel}/latest", (string component, string channel) =>
            {
                string dir = Path.Combine(folder, component, channel);
                var newest = (Directory.Exists(dir) ? Directory.GetFiles(dir, "*.zip") : new string[0])
                    .Select(f => new { file = f, version = Path.GetFileNameWithoutExtension(f) })
                    .Where(v => Version.TryParse(v.version, out _))
                    .OrderByDescending(v => Version.Parse(v.version))
                    .FirstOrDefault();
                if (newest == null)
                    return Results.NotFound();
                return Results.Json(new { version = newest.version, date = File.GetLastWriteTimeUtc(newest.file) });
            });

            api.MapGet("{channel}/versions/{version}", (string component, string channel, string version) =>
            {
                string file = Path.Combine(folder, component, channel, version + ".zip");
                return File.Exists(file) ? Results.File(Path.GetFullPath(file), "application/zip") : Results.NotFound();
            });

            return app;
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("UpdateService <folder> [port]");
                return;
            }
            var app = Build(args[0], args.Length > 1 ? int.Parse(args[1]) : 9030);
            Console.WriteLine($"Update service: {Path.GetFullPath(args[0])} on http://127.0.0.1:{(args.Length > 1 ? args[1] : "9030")}{Prefix}");
            app.Run();
        }
    }
}
