// Stand-in for the Sentry.Serilog package (not served by the package registry here): the
// `WriteTo.Sentry(options => ...)` sink that CommonClasses.Logs configures. Log events at or above
// MinimumEventLevel are handed to the Sentry 1.2.0 SDK client built from the same options; the SDK
// does the sending (and drops the event when its host cannot be reached).
using System;
using Sentry;
using Sentry.Protocol;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions : SentryOptions
    {
        public LogEventLevel MinimumBreadcrumbLevel { get; set; } = LogEventLevel.Information;
        public LogEventLevel MinimumEventLevel { get; set; } = LogEventLevel.Error;
    }

    public class SentrySink : ILogEventSink, IDisposable
    {
        private readonly SentrySerilogOptions _options;
        private SentryClient _client;

        public SentrySink(SentrySerilogOptions options)
        {
            _options = options;
        }

        public void Emit(LogEvent logEvent)
        {
            if (logEvent.Level < _options.MinimumEventLevel || _options.Dsn == null)
                return;
            try
            {
                _client ??= new SentryClient(_options);
                var sentryEvent = new SentryEvent(logEvent.Exception)
                {
                    Message = logEvent.RenderMessage(),
                    Level = ToSentryLevel(logEvent.Level)
                };
                _client.CaptureEvent(sentryEvent);
            }
            catch (Exception)
            {
                // A reporting failure must never break logging.
            }
        }

        private static SentryLevel ToSentryLevel(LogEventLevel level)
        {
            switch (level)
            {
                case LogEventLevel.Fatal: return SentryLevel.Fatal;
                case LogEventLevel.Error: return SentryLevel.Error;
                case LogEventLevel.Warning: return SentryLevel.Warning;
                case LogEventLevel.Information: return SentryLevel.Info;
                default: return SentryLevel.Debug;
            }
        }

        public void Dispose()
        {
            _client?.Dispose();
        }
    }
}

namespace Serilog
{
    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration loggerConfiguration, Action<global::Sentry.Serilog.SentrySerilogOptions> configureOptions)
        {
            var options = new global::Sentry.Serilog.SentrySerilogOptions();
            configureOptions?.Invoke(options);
            return loggerConfiguration.Sink(new global::Sentry.Serilog.SentrySink(options));
        }
    }
}
