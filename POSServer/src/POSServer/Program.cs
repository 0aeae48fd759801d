/*
 * Builds and runs the web host. BuildApp reads command-line settings, registers code page
 * encodings, loads server.json and sets up the global Serilog logger. It then loads devices.json
 * and gives each configured device an empty WebSocketConnection keyed by its id. The static fields
 * are process-wide state that other code reads, and BuildApp replaces them on every call, so it
 * must run before they are used. Finally it configures Kestrel, controllers, Swagger and the
 * middleware order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CommonClasses;
using CommonClasses.Consts;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using POSServer.Devices;
using POSServer.POSTerminals;
using POSServer.Swagger;
using POSServer.WebSocketService;
using Serilog;
using Swashbuckle.AspNetCore.Filters;

namespace POSServer
{
    /// <summary>
    /// The POS server: settings from the command line, server.json, the device store, then the
    /// REST and WebSocket API on http://server:port.
    /// </summary>
    public static class Program
    {
        private const string SentryPointLog = "https://SENTRY_PUBLIC_KEY@sentry.example/17";

        public static ProgramSettings settings;
        public static ServerConfig POSConfig = new ServerConfig();
        public static DevicesConfig deviceConfig;
        /// <summary>
        /// Keys ignore case, so "pos1" and "POS1" name the same device.
        /// </summary>
        public static Dictionary<string, WebSocketConnection> devices = new Dictionary<string, WebSocketConnection>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Starts empty here; nothing in this method adds drivers to it.
        /// </summary>
        public static Dictionary<string, POSInterfaceBase> deviceObject = new Dictionary<string, POSInterfaceBase>(StringComparer.OrdinalIgnoreCase);
        public static Analitics GA4;

        public static void Main(string[] args)
        {
            BuildApp(args).Run();
        }

        public static WebApplication BuildApp(string[] args)
        {
            settings = new ProgramSettings(args);
            // The cash register speaks code page 1251.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // Consts values are objects cast to string, so a value of another type throws
            // InvalidCastException at startup.
            var pathConfig = (string)settings.Consts[TypeConst.pathConfig];
            POSConfig = new ServerConfig(Path.Combine(pathConfig, "server.json"));
            // ServerConfig has to be loaded first, because log retention days and the logging
            // service come from it. Anything logged before this line goes to whatever logger was
            // set before.
            Log.Logger = Logs.loggerConfiguration(Path.Combine((string)settings.Consts[TypeConst.pathLogs], "posserver_.log"), (int)POSConfig.limitDaysLogs, SentryPointLog, POSConfig.loggingService).CreateLogger();
            Log.Information($"{settings.Consts[TypeConst.appName]} {settings.Consts[TypeConst.appVersion]} ({settings.Consts[TypeConst.appBuild]}) start");

            deviceConfig = new DevicesConfig(Path.Combine(pathConfig, "devices.json"));
            devices = new Dictionary<string, WebSocketConnection>(StringComparer.OrdinalIgnoreCase);
            // A later device whose id matches an earlier one, ignoring case, replaces that
            // device's connection.
            foreach (var device in deviceConfig.GetDevices())
                devices[device.id] = new WebSocketConnection();
            deviceObject = new Dictionary<string, POSInterfaceBase>(StringComparer.OrdinalIgnoreCase);
            GA4 = new Analitics(POSConfig.analytics, Environment.MachineName);

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            // The controller writes its answers to the response stream directly.
            builder.WebHost.ConfigureKestrel(options => options.AllowSynchronousIO = true);
            var host = POSConfig.server.Contains("localhost") ? "127.0.0.1" : POSConfig.server;
            builder.WebHost.UseUrls($"http://{host}:{POSConfig.port}");

            // Registers this assembly's controllers explicitly and makes Newtonsoft.Json do
            // request binding and response serialization.
            builder.Services.AddControllers().AddApplicationPart(typeof(Program).Assembly).AddNewtonsoftJson();
            builder.Services.AddSwaggerGen(options =>
            {
                options.EnableAnnotations();
                options.ExampleFilters();
                options.RequestBodyFilter<SwaggerRequestBodyWithModelFilter>();
            });
            builder.Services.AddSwaggerExamplesFromAssemblyOf<ExampleDeviceDTO>();

            var app = builder.Build();
            // Purchase reads its body again after model binding.
            app.Use((context, next) =>
            {
                context.Request.EnableBuffering();
                return next();
            });
            WebSocketHandler.Map(app);
            app.UseSwagger();
            app.UseSwaggerUI();
            app.MapControllers();
            return app;
        }
    }
}
