/*
 * Builds the Serilog pipeline and cleans up old log files. Both loggerConfiguration overloads set
 * a Debug minimum level and route events to the coloured console sink, a daily rolling UTF-8 file
 * and Sentry, then enrich them from the log context and a ClientInfoBase property. They differ
 * only in the endpoint handed to SerilogLoggingService.LoggingService; the caller still has to
 * create the logger from the returned configuration. DeleteLogs removes files older than a cutoff,
 * DeleteLogsAsync runs it on the thread pool, and StartDeleteLogs starts that without waiting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using POSServer.AnaliticServices;
using Serilog;
using Serilog.Context;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;
using Serilog.Sinks.SystemConsole.Themes;

namespace CommonClasses
{
    public static class Logs
    {
        /// <summary>
        /// Uses a fixed logging endpoint; the other overload takes the endpoint from its caller.
        /// Because the minimum level is Debug, Verbose events are dropped before reaching any sink,
        /// even though every sink accepts Verbose.
        /// </summary>
        public static LoggerConfiguration loggerConfiguration(string logsFile, int daysFileCountLimit, string SentryPointLog)
        {
            // The console line shows seconds only, while the file line adds milliseconds and the
            // time-zone offset.
            var outputTemplateConsole = "{Timestamp:yyyy-MM-dd HH:mm:ss} | [{Level:u3}] | {Message:lj}{NewLine}{Exception}";
            var outputTemplateFile = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}";

            // Настройка цветов
            var customTheme = new AnsiConsoleTheme(new Dictionary<ConsoleThemeStyle, string>
            {
                [ConsoleThemeStyle.Text] = "\x1b[37m",   // Белый у обычного текста
				[ConsoleThemeStyle.SecondaryText] = "\x1b[37m", // Transition - белый
				[ConsoleThemeStyle.TertiaryText] = "\x1b[90m", // Серый для Timestamp реального
				[ConsoleThemeStyle.Invalid] = "\x1b[31m",    // Красный Invalid
				[ConsoleThemeStyle.Null] = "\x1b[1;30m",      // Черный Null
				[ConsoleThemeStyle.Name] = "\x1b[37m",      	// Белый Name
				[ConsoleThemeStyle.String] = "\x1b[36m",      // Ciano String
				[ConsoleThemeStyle.Number] = "\x1b[32m",      // Темно-зеленый Number
				[ConsoleThemeStyle.Boolean] = "\x1b[32m",      // Темно-зеленый Boolean
				[ConsoleThemeStyle.Scalar] = "\x1b[32m",      // Temno-zelyonyj Scalar
				[ConsoleThemeStyle.LevelVerbose] = "\x1b[37m",    // Белый LevelVerbose
				[ConsoleThemeStyle.LevelDebug] = "\x1b[37m",      // Белый LevelDebug
				[ConsoleThemeStyle.LevelInformation] = "\x1b[37m",// Белый LevelInformation
				[ConsoleThemeStyle.LevelWarning] = "\x1b[33m",    // Желтый LevelWarning
				[ConsoleThemeStyle.LevelError] = "\x1b[31m",      // Красный LevelError
				[ConsoleThemeStyle.LevelFatal] = "\x1b[1;31m",    // Ярко-красный LevelFatal
			});

            // конфигурация
            var configuration = new LoggerConfiguration()
             .MinimumLevel.Debug()
             // вывод журнала в консоль
             .WriteTo.Sink(new CustomConsoleSink(outputTemplateConsole, System.Globalization.CultureInfo.CurrentCulture), LogEventLevel.Verbose)
             // запись в файл
             .WriteTo.File(logsFile, LogEventLevel.Verbose, outputTemplateFile, encoding: Encoding.UTF8, fileSizeLimitBytes: 1024 * 1024 * 1024, shared: true, rollingInterval: RollingInterval.Day, retainedFileCountLimit: daysFileCountLimit)
             // выводим информацию из контекста в лог
             .WriteTo.Sentry(o =>
             {
                 // Sentry receives only Fatal events, and only Fatal events become breadcrumbs, so
                 // lower levels stay in the console and file.
                 o.MinimumBreadcrumbLevel = LogEventLevel.Fatal;
                 o.MinimumEventLevel = LogEventLevel.Fatal;
                 o.Dsn = new Sentry.Dsn(SentryPointLog);
                 o.AttachStacktrace = true;
                 o.SendDefaultPii = true;
             })
             .Enrich.FromLogContext()
             .Enrich.WithProperty("ClientInfoBase", new ClientInfoBaseDTO(), true);

            // The configuration's WriteTo is passed on so the logging service can add its own
            // sink, and its return value is what the caller receives. The ClientInfoBase
            // enrichment above is one object created here, attached to every event and
            // destructured into its properties.
            return SerilogLoggingService.LoggingService(configuration.WriteTo, "https://logging-service-test.pos-server.example");
        }

        /// <summary>
        /// Same pipeline as the three-argument overload; the console and file sinks, Sentry and
        /// enrichment are built the same way, and only the logging endpoint comes from
        /// LoggingPointLog.
        /// </summary>
        public static LoggerConfiguration loggerConfiguration(string logsFile, int daysFileCountLimit, string SentryPointLog, string LoggingPointLog)
        {
            var outputTemplateConsole = "{Timestamp:yyyy-MM-dd HH:mm:ss} | [{Level:u3}] | {Message:lj}{NewLine}{Exception}";
            var outputTemplateFile = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}";

            // Настройка цветов
            var customTheme = new AnsiConsoleTheme(new Dictionary<ConsoleThemeStyle, string>
            {
                [ConsoleThemeStyle.Text] = "\x1b[37m",   // Белый у обычного текста
				[ConsoleThemeStyle.SecondaryText] = "\x1b[37m", // Transition - белый
				[ConsoleThemeStyle.TertiaryText] = "\x1b[90m", // Серый для Timestamp реального
				[ConsoleThemeStyle.Invalid] = "\x1b[31m",    // Красный Invalid
				[ConsoleThemeStyle.Null] = "\x1b[1;30m",      // Черный Null
				[ConsoleThemeStyle.Name] = "\x1b[37m",      	// Белый Name
				[ConsoleThemeStyle.String] = "\x1b[36m",      // Ciano String
				[ConsoleThemeStyle.Number] = "\x1b[32m",      // Темно-зеленый Number
				[ConsoleThemeStyle.Boolean] = "\x1b[32m",      // Темно-зеленый Boolean
				[ConsoleThemeStyle.Scalar] = "\x1b[32m",      // Temno-zelyonyj Scalar
				[ConsoleThemeStyle.LevelVerbose] = "\x1b[37m",    // Белый LevelVerbose
				[ConsoleThemeStyle.LevelDebug] = "\x1b[37m",      // Белый LevelDebug
				[ConsoleThemeStyle.LevelInformation] = "\x1b[37m",// Белый LevelInformation
				[ConsoleThemeStyle.LevelWarning] = "\x1b[33m",    // Желтый LevelWarning
				[ConsoleThemeStyle.LevelError] = "\x1b[31m",      // Красный LevelError
				[ConsoleThemeStyle.LevelFatal] = "\x1b[1;31m",    // Ярко-красный LevelFatal
			});

            // конфигурация
            var configuration = new LoggerConfiguration()
             .MinimumLevel.Debug()
             // вывод журнала в консоль
             .WriteTo.Sink(new CustomConsoleSink(outputTemplateConsole, System.Globalization.CultureInfo.CurrentCulture), LogEventLevel.Verbose)
             // запись в файл
             .WriteTo.File(logsFile, LogEventLevel.Verbose, outputTemplateFile, encoding: Encoding.UTF8, fileSizeLimitBytes: 1024 * 1024 * 1024, shared: true, rollingInterval: RollingInterval.Day, retainedFileCountLimit: daysFileCountLimit)
             // выводим информацию из контекста в лог
             .WriteTo.Sentry(o =>
             {
                 o.MinimumBreadcrumbLevel = LogEventLevel.Fatal;
                 o.MinimumEventLevel = LogEventLevel.Fatal;
                 o.Dsn = new Sentry.Dsn(SentryPointLog);
                 o.AttachStacktrace = true;
                 o.SendDefaultPii = true;
             })
             .Enrich.FromLogContext()
             .Enrich.WithProperty("ClientInfoBase", new ClientInfoBaseDTO(), true);

            // The file sink above starts a new file each day with the date appended to logsFile's
            // name, caps each file at 1 GiB (1024 × 1024 × 1024 bytes), and keeps at most
            // daysFileCountLimit files.
            return SerilogLoggingService.LoggingService(configuration.WriteTo, LoggingPointLog);
        }

        /// <summary>
        /// Deletes files matching filePattern directly in directoryPath, without searching
        /// subfolders, whose last write time is earlier than deleteBeforeDate. A missing directory
        /// is reported on the console, and every exception is caught and printed rather than
        /// thrown.
        /// </summary>
        public static void DeleteLogs(string directoryPath, string filePattern, DateTime deleteBeforeDate)
        {
            try
            {
                DirectoryInfo directory = new DirectoryInfo(directoryPath);
                if (directory.Exists)
                {
                    // получаем массив файлов подходящих под условие
                    var oldFiles = directory.GetFiles(filePattern).Where(file => file.LastWriteTime < deleteBeforeDate).ToArray();
                    // The array is built before any deletion starts; if one delete throws, the
                    // loop ends there and the remaining old files are kept until the next call.
                    foreach (var file in oldFiles)
                    {
                        // удаление файла
                        file.Delete();
                        Console.WriteLine("Deleted file > " + file.Name);
                    }
                }
                else
                {
                    Console.WriteLine("Directory " + directoryPath + " not found.");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e.Message);
            }
        }
        /// <summary>
        /// Runs DeleteLogs on a thread pool thread so the caller can await it without blocking.
        /// </summary>
        public static async Task DeleteLogsAsync(string directoryPath, string filePattern, DateTime deleteBeforeDate)
        {
            try
            {
                await Task.Run(() =>
                {
                    DeleteLogs(directoryPath, filePattern, deleteBeforeDate);
                });
            }
            catch (ArgumentNullException e)
            {
                Log.Fatal("ArgumentNullException > " + e.Message);
            }
        }
        /// <summary>
        /// Fire and forget: the task is not returned or awaited, so this returns at once and any
        /// failure only shows up as a Fatal log entry.
        /// </summary>
        public static void StartDeleteLogs(string directoryPath, string filePattern, DateTime deleteBeforeDate)
        {
            Task.Run(async () =>
            {
                try
                {
                    await DeleteLogsAsync(directoryPath, filePattern, deleteBeforeDate);
                }
                catch (Exception e)
                {
                    Log.Fatal("Exception > " + e.Message);
                }
            });
        }
    }
}
