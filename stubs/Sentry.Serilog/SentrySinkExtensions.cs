// Stand-in for the Sentry.Serilog package (not served here). Only what the program calls:
// WriteTo.Sentry(options) adds a Serilog sink that initialises the served Sentry SDK with the
// options and sends each event at or above MinimumEventLevel to it.
using System;
using Sentry;
using Sentry.Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions : SentryOptions
    {
        public LogEventLevel MinimumEventLevel { get; set; } = LogEventLevel.Error;
    }

    public sealed class SentrySink : ILogEventSink, IDisposable
    {
        private readonly SentrySerilogOptions _options;
        private readonly IDisposable _sdk;

        public SentrySink(SentrySerilogOptions options)
        {
            _options = options;
            _sdk = SentrySdk.Init(options);
        }

        public void Emit(LogEvent logEvent)
        {
            if (logEvent.Level < _options.MinimumEventLevel) return;

            var sentryEvent = new SentryEvent(logEvent.Exception)
            {
                Message = new SentryMessage
                {
                    Message = logEvent.MessageTemplate.Text,
                    Formatted = logEvent.RenderMessage()
                },
                Level = _ToSentryLevel(logEvent.Level),
                Logger = "Serilog"
            };
            foreach (var property in logEvent.Properties)
            {
                sentryEvent.SetExtra(property.Key, property.Value is ScalarValue scalar ? scalar.Value : property.Value.ToString());
            }

            SentrySdk.CaptureEvent(sentryEvent);
        }

        private static SentryLevel _ToSentryLevel(LogEventLevel level) => level switch
        {
            LogEventLevel.Fatal => SentryLevel.Fatal,
            LogEventLevel.Error => SentryLevel.Error,
            LogEventLevel.Warning => SentryLevel.Warning,
            LogEventLevel.Information => SentryLevel.Info,
            _ => SentryLevel.Debug
        };

        public void Dispose() => _sdk.Dispose();
    }
}

namespace Serilog
{
    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration loggerConfiguration, Action<SentrySerilogOptions> configureOptions)
        {
            var options = new SentrySerilogOptions();
            configureOptions?.Invoke(options);
            return loggerConfiguration.Sink(new SentrySink(options), LogEventLevel.Verbose);
        }
    }
}
