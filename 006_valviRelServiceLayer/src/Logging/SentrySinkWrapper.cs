using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using Sentry;
using Serilog.Core;
using Serilog.Events;
using Serilog.Parsing;
using valviRel.ServiceLayer.Services;

namespace valviRel.ServiceLayer.Logging
{
    /// <summary>
    /// Rewrites events before Sentry so grouping depends on the template and exception type rather
    /// than changing message text, and tags each with an alert route.
    /// </summary>
    public class SentrySinkWrapper : ILogEventSink, IDisposable
    {
        private const string _sentryDesktopLogVersionKey = "DesktopLogVersion";
        private const string _sentryAlertRoute = "SentryAlertRoute";
        /// <summary>
        /// Sent both as a scope tag and as an event property; change them together.
        /// </summary>
        private const string _sentryDesktopLogVersionValue = "2.2";

        private readonly ILogEventSink _wrappedSink;
        private readonly ISystemCalls _systemCalls = new SystemCalls();

        public SentrySinkWrapper(ILogEventSink sink)
        {
            _wrappedSink = sink;
        }

        public void Dispose()
        {
            (_wrappedSink as IDisposable)?.Dispose();
        }

        public void Emit(LogEvent rawLogEvent)
        {
            // For Sentry, no point in sending anything lower than Warning
            if (rawLogEvent.Level < LogEventLevel.Warning)
            {
                return;
            }

            // Rewrite an exception to make our errors somewhat more stable; 
            var newExceptionLogEvent = PerformSafe.PerformNoLog(() => _GetModifiedLogEvent(rawLogEvent, _systemCalls));

            // Try to calculate a route separately
            var pair = LogOriginDetector.WithLogOrigin(newExceptionLogEvent ?? rawLogEvent);

            // Apply a push scope; once cached no overhead to add an extra layer
            using (SentrySdk.PushScope())
            {
                // Tags are set on a scope pushed for this event only, so they do not leak onto
                // later events.
                SentrySdk.ConfigureScope(scp =>
                {
                    scp.SetTag(_sentryDesktopLogVersionKey, _sentryDesktopLogVersionValue);

                    scp.SetTag(_sentryAlertRoute, pair.Item2.GetDescription());
                });

                _wrappedSink.Emit(pair.Item1);
            }
        }

        /// <summary>
        /// Returns an event with the exception removed and its text moved into properties; events
        /// without an exception are returned as they are.
        /// </summary>
        private static LogEvent  _GetModifiedLogEvent(LogEvent le, ISystemCalls systemCalls)
        {
            // First, translate OutOfMemory to include a report / paths where possible
            var e = le.Exception;

            // If no exception, won't be one 'fixed'.
            if (e == null)
            {
                return le;
            }

            // Mess around to find if there's an OOM somewhere in the chain;
            // if there is, make it apparent, and send information to developers
            var top = e.GetAllExceptionsDeep(true);

            // If nested, this will shortcut after the first find
            var oom = top.OfType<OutOfMemoryException>().FirstOrDefault();

            // If an OOM exception is found, log this fact 
            if (oom != null)
            {
                var report = LogRaiseHelpers.GetOutOfMemoryReportJsonForLog(systemCalls, oom);

                // Remove the exception message from the template and include our message
                var templateParts = ImmutableArray.Create(typeof(OutOfMemoryException).ToString(), report?.Item2 ?? "<unknown>");

                var newLogEvent = le;
                // The outer exception is passed, not the inner one, so the full chain still
                // appears in ExceptionToString.
                return _ToCollapsedException(newLogEvent,
                                               templateParts,
                                               e,
                                               report?.Item1 ?? "<error>");
            }

            // In the event of a SEHException, log if the caller can resume, as this is not included in the ExceptionDetails
            if (e is System.Runtime.InteropServices.SEHException sehException)
            {
                // CanResume is added as extra detail because it is not part of the exception's own
                // text.
                return _ToCollapsedException(le, e, $"CanResume: {sehException.CanResume()}");
            }

            // No special action; add a property that contains the exception to string, and a template mirroring it
            // If we don't include the exception message, when Seq groups it, it simply dumps the first exception message.
            return _ToCollapsedException(le, e);
        }

        private static LogEvent _ToCollapsedException(LogEvent le, Exception ex, params string[] extraDetails)
        {
            // Type name is added to the template so the same message with different exception
            // types forms separate groups.
            var templateParts = ImmutableArray.Create(le.MessageTemplate.Text, ex.GetType().ToString());

            return _ToCollapsedException(le, templateParts, ex, extraDetails);
        }

        private static LogEvent _ToCollapsedException(LogEvent le, ImmutableArray<string> templateParts, Exception ex, params string[] extraDetails)
        {
            const string msgTokenName = "ExceptionToString";

            var mt = TemplateHelper.CreateStableExceptionTemplate(templateParts, msgTokenName);
            // Rendered before the exception is dropped, so the original readable message is kept
            // in Log.RawMessage.
            var renderedLegacyMessage = le.MessageTemplate.Render(le.Properties);

            return _ToModifiedNoException(le, mt,
                // A valid message - it has our collapsed message. We don't use MessageTemplateTextKey as we can't override it easily!
                _ToProperty(msgTokenName, ex.ToString()), 
                
                // Invisible information to raise for debugging
                _ToProperty("Log.MessageTemplate", le.MessageTemplate.Text),
                _ToProperty("Log.ExceptionMessage", ex.Message),
                _ToProperty("Log.ExtraDetails", extraDetails.ToJoinedWithNewline()),
                _ToProperty("Log.RawMessage", renderedLegacyMessage),
                _ToProperty("Log.StackTrace", ex.StackTrace),
                _ToProperty("Log.DesktopLogVersion", _sentryDesktopLogVersionValue)
            );
        }
        
        private static LogEventProperty _ToProperty(string propertyName, string rawText)
        {
            return new LogEventProperty(propertyName, new ScalarValue(rawText));
        }

        /// <summary>
        /// Overwrite a value and drop an exception for us to inspect later
        /// </summary>
        private static LogEvent _ToModifiedNoException(LogEvent le, MessageTemplate mt, params LogEventProperty[] extraProperties)
        {
            var oldProperties =
                le.Properties.Select(x => LogRaiseHelpers.ToLogEventProperty(x)).
                Concat(extraProperties);

            var allProperties = oldProperties.ToImmutableArray();

            // The exception is set to null so Sentry groups on the rebuilt template rather than
            // the exception itself.
            return new LogEvent(le.Timestamp, le.Level, null, mt, allProperties);
        }
    }
}
