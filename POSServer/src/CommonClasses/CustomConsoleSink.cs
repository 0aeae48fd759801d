/*
 * A Serilog sink that writes each log event to the console, coloured by its level. The event is
 * rendered through a MessageTemplateTextFormatter built from the output template and format
 * provider. The colour change, the write and the colour reset all run under one static lock shared
 * by every instance of the sink.
 */
using System;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;
using System.IO;
using Serilog.Sinks.SystemConsole.Themes;

namespace CommonClasses
{
    class CustomConsoleSink : ILogEventSink
    {
        private readonly IFormatProvider _formatProvider;
        private readonly ITextFormatter _textFormatter;
        private static readonly object ConsoleLock = new object();

        public CustomConsoleSink(string outputTemplate, IFormatProvider formatProvider)
        {
            _textFormatter = new MessageTemplateTextFormatter(outputTemplate, formatProvider);
        }
        public void Emit(LogEvent logEvent)
        {
            // Rendering into a StringWriter happens before the lock is taken, so formatting work
            // does not hold other threads off the console.
            var sw = new StringWriter();
            _textFormatter.Format(logEvent, sw);
            // Colour is changed, written and reset per event under one lock, so concurrent emits
            // from several threads do not mix colours.
            lock (ConsoleLock)
            {
                Console.ForegroundColor = GetColorForLevel(logEvent.Level);
                Console.Write(sw.ToString());
                Console.ResetColor();
            }
        }
        /// <summary>
        /// Verbose, Debug and Information share gray, Warning is yellow, and Error and Fatal are
        /// red.
        /// </summary>
        private ConsoleColor GetColorForLevel(LogEventLevel level)
        {
            switch (level)
            {
                case LogEventLevel.Verbose:
                case LogEventLevel.Debug:
                case LogEventLevel.Information:
                    return ConsoleColor.Gray;
                case LogEventLevel.Warning:
                    return ConsoleColor.Yellow;
                case LogEventLevel.Error:
                case LogEventLevel.Fatal:
                    return ConsoleColor.Red;
                default:
                    return ConsoleColor.Gray; // Или любой другой цвет по умолчанию
            }


        }
    }
}
