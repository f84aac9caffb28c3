/*
 * Builds the application's Serilog logger together with the level switch that controls it.
 * CreateLogger layers the enrichers and adds Application Insights and Sentry sinks only when their
 * settings are non-blank. Application Insights goes through ApplicationInsightsSinkWrapper, and
 * Sentry sits in a filtered sub-logger through SentrySinkWrapper. It always ends with a rolling
 * text file. The returned switch lets callers change the minimum level later without rebuilding
 * the logger.
 */
using System;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Logging;
using Sentry;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.Logging
{
    public class LoggingProvider : ILoggingProvider
    {
        private readonly IIdentityProvider _identityProvider;
        private readonly IApplicationContextProvider _applicationContextProvider;
        private readonly ISystemCalls _systemCalls;
        private readonly string _sentryDsn;
        private readonly string _sentryEnvironment;
        private readonly string _desktopLoggingInstrumentationKey;

        private const string _logFilePrefix = "log";
        private const string _logFileExtension = "txt";

        public LoggingProvider(IIdentityProvider identityProvider, IApplicationContextProvider applicationContextProvider, ISystemCalls systemCalls, IApiConstants apiConstants)
        {
            _identityProvider = identityProvider;
            _applicationContextProvider = applicationContextProvider;
            _systemCalls = systemCalls;
            _sentryDsn = apiConstants.SentryUrl;
            _sentryEnvironment = apiConstants.SentryEnvironment;
            _desktopLoggingInstrumentationKey = apiConstants.DesktopLoggingInstrumentationKey;
        }

        public (ILogger, LoggingLevelSwitch) CreateLogger(bool initialLogVerbose)
        {
            // Each log file is limited to 1 MiB (1024 × 1024 bytes).
            const int fileSizeLimitBytes = 1024 * 1024;
            // Gives "log{Date}.txt"; the rolling file sink fills {Date} with the current date,
            // which gives one file per day.
            const string logFileName = _logFilePrefix + "{Date}." + _logFileExtension;

            var logFilePath = _systemCalls.GetFullPathRelativeToExecuting(logFileName);
            // Null when the context has no ApplicationVersion; setting an environment variable to
            // null removes it.
            var version = _applicationContextProvider.GetContext().ApplicationVersion?.ToString();

            // true starts at Verbose, false at Information; every sink below is registered at
            // Verbose, so this switch alone sets the floor.
            var levelSwitch = new LoggingLevelSwitch(initialLogVerbose ? LogEventLevel.Verbose : LogEventLevel.Information);

            var loggerConfig = new LoggerConfiguration()
                .Enrich.FromLogContext()
                .Enrich.ApplyMasking(null)
                .Enrich.WithApplicationData(_applicationContextProvider)
                .Enrich.WithIdentity(_identityProvider)
                .Enrich.WithMachineData(_systemCalls, _applicationContextProvider)
                .MinimumLevel.ControlledBy(levelSwitch);

            // Application Insights is added only when an instrumentation key is configured.
            if (!_desktopLoggingInstrumentationKey.IsNullEmptyOrWhiteSpace())
            {
                var appInsightsConfig = AppInsightsHelper.CreateConfig(_systemCalls, _desktopLoggingInstrumentationKey);

                // Wrap hands the sink built by the inner configuration to
                // ApplicationInsightsSinkWrapper, so every event passes through the wrapper before
                // reaching Application Insights.
                loggerConfig.WriteTo.Sink(LoggerSinkConfiguration.Wrap(
                    s => new ApplicationInsightsSinkWrapper(s),
                    wt => PerformSafe.PerformNoLog(() => wt.ApplicationInsights(appInsightsConfig, TelemetryConverter.Traces, LogEventLevel.Verbose))),
                    LogEventLevel.Verbose);
            }

            if (!_sentryDsn.IsNullEmptyOrWhiteSpace())
            {
                // Sets the Sentry SDK's environment and release variables for the process before
                // the Sentry sink below is configured.
                PerformSafe.Action(() =>
                {
                    Environment.SetEnvironmentVariable("SENTRY_ENVIRONMENT", _sentryEnvironment);
                    Environment.SetEnvironmentVariable("SENTRY_RELEASE", version);
                }, "Could not set sentry environment variables", LogEventLevel.Error);

                // A sub-logger confines the single-raise filter to the Sentry path, so the file
                // and Application Insights still receive every event.
                loggerConfig = loggerConfig.WriteTo.Logger(lc => lc.Filter.WithSingleRaise()
                    .WriteTo.Sink(LoggerSinkConfiguration.Wrap(
                        s => new SentrySinkWrapper(s),
                        wt => PerformSafe.PerformNoLog(() => wt.Sentry(o =>
                        {
                            o.Dsn = _sentryDsn;
                            // Sentry records only Warning and above; SentrySinkWrapper also
                            // returns early for lower levels.
                            o.MinimumEventLevel = LogEventLevel.Warning;
                            o.AttachStacktrace = false;
                            // With automatic capture turned off, Sentry receives only what arrives
                            // through this logger.
                            o.DisableAppDomainUnhandledExceptionCapture();
                            o.DisableUnobservedTaskExceptionCapture();
                        }))),
                        LogEventLevel.Verbose),
                    LogEventLevel.Verbose);
            }

            // Writes the timestamp with milliseconds and UTC offset, then the level, message and
            // exception, each on its own line.
            const string outputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz}{NewLine}[{Level}]{NewLine}{Message}{NewLine}{Exception}";

            // At most 20 log files are kept; older ones are deleted by the rolling file sink.
            var logger = loggerConfig.WriteTo.RollingFile(
                logFilePath,
                LogEventLevel.Verbose,
                outputTemplate,
                fileSizeLimitBytes: fileSizeLimitBytes,
                retainedFileCountLimit: 20).CreateLogger();

            return (logger, levelSwitch);
        }
    }
}
