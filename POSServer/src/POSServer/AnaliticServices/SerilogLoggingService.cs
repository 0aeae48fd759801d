/*
 * Registers a Serilog sink that queues each Information-or-higher event as one JSON-formatted
 * string and posts the queue in batches from a timer. Emit and the timer thread share only the
 * concurrent queue. The sending flag keeps two flushes from running at once, since a post can take
 * longer than the timer period.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Json;

namespace POSServer.AnaliticServices
{
    /// <summary>
    /// Adds a sink that posts log events, as JSON lines, to the logging service; an empty address
    /// posts nothing.
    /// </summary>
    public static class SerilogLoggingService
    {
        /// <summary>
        /// A blank address becomes null. The sink then drops every event and starts no timer.
        /// </summary>
        public static LoggerConfiguration LoggingService(LoggerSinkConfiguration writeTo, string endpointUrl)
        {
            return writeTo.Sink(new LoggingServiceSink(string.IsNullOrWhiteSpace(endpointUrl) ? null : endpointUrl), LogEventLevel.Information);
        }
    }

    /// <summary>
    /// Collects events and posts them in batches every few seconds; a post that fails is dropped,
    /// so an unreachable service never slows or breaks logging.
    /// </summary>
    class LoggingServiceSink : ILogEventSink, IDisposable
    {
        /// <summary>
        /// This client is static, so every sink instance shares it. The 10-second timeout bounds
        /// how long one Flush can block.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly string endpointUrl;
        private readonly ConcurrentQueue<string> queue = new ConcurrentQueue<string>();
        private readonly Timer timer;
        /// <summary>
        /// 0 when idle and 1 while a Flush runs. It is read and written only through Interlocked.
        /// </summary>
        private int sending;

        public LoggingServiceSink(string endpointUrl)
        {
            this.endpointUrl = endpointUrl;
            // The first tick comes 5 seconds after construction, then one every 5 seconds.
            if (endpointUrl != null)
                timer = new Timer(_ => Flush(), null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
        }

        public void Emit(LogEvent logEvent)
        {
            // Once more than 10000 events are waiting, new events are dropped and the queued ones
            // are kept.
            if (endpointUrl == null || queue.Count > 10000)
                return;
            var writer = new StringWriter();
            new JsonFormatter().Format(logEvent, writer);
            queue.Enqueue(writer.ToString());
        }

        private void Flush()
        {
            // Exchange returns the previous value. A tick that arrives while an earlier post is
            // still waiting (up to 10 s against a 5 s period) returns at once.
            if (Interlocked.Exchange(ref sending, 1) == 1)
                return;
            try
            {
                var lines = new List<string>();
                // A tick takes at most 500 events. For example, 1200 queued events go out over
                // three ticks as 500, 500 and 200.
                while (lines.Count < 500 && queue.TryDequeue(out var line))
                    lines.Add(line);
                // Wait blocks the timer thread. A timeout or network error lands in the empty
                // catch, and that batch is lost.
                if (lines.Count > 0)
                    client.PostAsync(endpointUrl, new StringContent(string.Join("", lines), Encoding.UTF8, "application/json")).Wait();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Resetting in finally lets later ticks flush even after a failed post.
                Interlocked.Exchange(ref sending, 0);
            }
        }

        public void Dispose()
        {
            timer?.Dispose();
        }
    }
}
